namespace Zalritor {
	public enum TeamName {
		None,
		Blue,
		Red
	}

	// The game's mode, not UnityEngine.PlayMode (animation).
	public enum PlayMode {
		Race,
		Defend
	}

	public enum ArenaMode {
		None,
		CaptureTheFlag
	}

	// Stored in the room properties as an int.
	public enum GameState {
		Lobby,
		Countdown,
		Racing,
		Battle,
		FlagCaptured,
		Results,
		FinishRace,
		PostRace
	}

	public enum CarType {
		Car,
		Jet
	}

	public enum Axis {
		None,
		Forward,
		Right,
		Up
	}

	public enum RoadType {
		Infinite,
		Set,
		Generator
	}
}
