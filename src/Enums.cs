/*
 * Declares enumerations for authentication mode, Bezier control point mode, cloud regions as codes
 * and as bit flags, and connection state.
 */
using System;

public enum AuthModeOption {
    Auth = 0,
    AuthOnce = 1,
    AuthOnceWss = 2,
}

public enum BezierControlPointMode {
    Free = 0,
    Aligned = 1,
    Mirrored = 2,
}

public enum CloudRegionCode {
    eu = 0,
    us = 1,
    asia = 2,
    jp = 3,
    au = 5,
    usw = 6,
    sa = 7,
    cae = 8,
    kr = 9,
    @in = 10,
    none = 4,
}

/// <summary>
/// Each value is a single bit, so regions combine with OR; the bits do not follow the region codes,
/// since au is code 5 but bit 16.
/// </summary>
[Flags]
public enum CloudRegionFlag {
    eu = 1,
    us = 2,
    asia = 4,
    jp = 8,
    au = 16,
    usw = 32,
    sa = 64,
    cae = 128,
    kr = 256,
    @in = 512,
}

public enum ConnectionState {
    Disconnected = 0,
    Connecting = 1,
    Connected = 2,
    Disconnecting = 3,
    InitializingApplication = 4,
}
