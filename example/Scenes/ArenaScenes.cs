// Scene builders: the capture-the-flag arena (the race map's managers and track with the red and blue home
// bases, each holding its team's flag, the bots' spawn at the blue base, the event camera the capture shows, and the
// wall-reverse zones behind the bases).
using UnityEngine;
using Zalritor;

public static class ArenaScenes {
	public const string arenaMapName = "Island";
	public static readonly Vector3 redBasePos = new Vector3(0, -1, -500);
	public static readonly Vector3 blueBasePos = new Vector3(0, -1, 500);
	public const float wallDist = 700;

	public static void register() {
		Host.RegisterScene(arenaMapName, delegate { buildArenaMap(); });
	}

	/// The game's capture-the-flag map: Game in ArenaMode.CaptureTheFlag, the race map's GameManagerRace and
	/// BotManager (the client joins red at the start line, the bots blue at their base), the bases
	/// "BaseTeam-red" and "BaseTeam-blue" 1000 apart, each with its flag (a trigger) at its centre.
	public static GameManagerRace buildArenaMap() {
		Game.playMode = PlayMode.Race;
		Game.arenaMode = ArenaMode.CaptureTheFlag;
		GameManagerRace gm = SharedScene.buildRaceMap();
		Game g = Object.FindObjectOfType<Game>();
		new GameObject("GameData").AddComponent<GameData>();
		GameObject eventCam = new GameObject("eventCam");
		eventCam.transform.SetParent(GameObject.Find("Main Camera").transform, false);
		eventCam.AddComponent<Camera>();

		g.baseRed = homeBase("red", redBasePos);
		g.flagRed = g.baseRed.GetComponentInChildren<Flag>();
		g.baseBlue = homeBase("blue", blueBasePos);
		g.flagBlue = g.baseBlue.GetComponentInChildren<Flag>();
		gm.botManager.redSpawnTF.position = redBasePos + new Vector3(0, 2, 60);
		gm.botManager.blueSpawnTF.position = blueBasePos + new Vector3(0, 2, -60);
		gm.botManager.blueSpawnTF.rotation = Quaternion.LookRotation(Vector3.back);
		Transform centre = new GameObject("ArenaCentre").transform;
		wallReverse("WallReverse-north", new Vector3(0, 0, wallDist), centre);
		wallReverse("WallReverse-south", new Vector3(0, 0, -wallDist), centre);
		SharedScene.props(new string[] {"Fence1A", "House", "Mast", "Rock", "Tower", "Cliff"}, new Vector3(80, -1, 0));
		return gm;
	}

	/// A wall zone across an end of the arena, behind a base: a trigger that turns the client back to the centre.
	public static WallReverse wallReverse(string name, Vector3 pos, Transform pointAt) {
		GameObject wall = new GameObject(name);
		wall.layer = LayerMask.NameToLayer("Ignore Raycast");
		wall.transform.position = pos;
		BoxCollider box = wall.AddComponent<BoxCollider>();
		box.size = new Vector3(2000, 100, 10);
		box.isTrigger = true;
		WallReverse w = wall.AddComponent<WallReverse>();
		w.pointAt = pointAt;
		return w;
	}

	/// A team's home base with its flag: its trigger sphere 2 above the base's centre.
	public static GameObject homeBase(string teamName, Vector3 pos) {
		GameObject home = new GameObject("BaseTeam-" + teamName);
		home.transform.position = pos;
		GameObject flag = new GameObject("Flag-" + teamName);
		flag.layer = LayerMask.NameToLayer("Ignore Raycast");
		flag.transform.SetParent(home.transform, false);
		flag.transform.localPosition = new Vector3(0, 2, 0);
		SphereCollider trigger = flag.AddComponent<SphereCollider>();
		trigger.radius = 8;
		trigger.isTrigger = true;
		flag.AddComponent<Flag>();
		return home;
	}
}
