/*
 * Serializable terrain parameters: Perlin iterations, altitude and scale coefficients, and a zone.
 */
using System;
using Zalritor;

namespace Renvofen {
[Serializable]
public class TerrainProto {
	public int perlinIterations = 32;
	public float altitudeCoef = 4;
	public float perlinScale = 4;
	public Zone zone;
}
}
