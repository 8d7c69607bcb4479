using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty engine: no objects, time 0, its own data folder.
public abstract class EngineTest {
	protected readonly string dataPath;

	protected EngineTest() {
		Host.Reset();
		PhotonNetwork.Reset();
		UnityEngine.Random.InitState(1);
		Zalritor.Game.playMode = Zalritor.PlayMode.Race;
		Zalritor.Game.arenaMode = Zalritor.ArenaMode.None;
		dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Application.SetPersistentDataPath(dataPath);
		PlayerPrefs.Reload();
	}

	// The lines the example prints after a command typed to it.
	protected static string[] shown(Session s, string line) {
		StringWriter w = new StringWriter();
		TextWriter was = Console.Out;
		Console.SetOut(w);
		s.command(line);
		Console.SetOut(was);
		return w.ToString().Split(Environment.NewLine);
	}

	protected static Camera mainCamera(Vector3 pos) {
		GameObject c = new GameObject("Main Camera");
		c.tag = "MainCamera";
		c.transform.position = pos;
		return c.AddComponent<Camera>();
	}
}
