// The start: plays the host's part. Registers the game's scenes, starts the game's server stand-in, loads the
// first scene, runs the frame loop and reads the user's commands from standard input, one a line.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
	public const string help = "commands: press KEY | hold KEY | release KEY | axis NAME VALUE | click NAME | gui LABEL | type FIELD TEXT | "
		+ "pick DROPDOWN OPTION | wait N | seconds S | load SCENE | screen | quit";

	public static int Main(string[] args) {
		Console.WriteLine(help);
		Session s = new Session();
		s.start(args.Length > 0 ? args[0] : null);
		string line;
		while ((line = Console.ReadLine()) != null) {
			if (!s.command(line)) break;
		}
		s.stop();
		return 0;
	}
}

public class Session {
	int logShown;

	public void start(string firstScene) {
		Host.Reset();
		Host.echoLog = false;
		AllScenes.startServer();
		AllScenes.register();
		SceneManager.LoadScene(firstScene ?? AllScenes.first);
		Host.RunFrames(2);
		show();
	}

	public void stop() { AllScenes.stopServer(); }

	// Runs one command; false to quit.
	public bool command(string line) {
		line = line.Trim();
		if (line == "" || line.StartsWith("#")) return true;
		string[] parts = line.Split(new char[] { ' ' }, 2);
		string verb = parts[0].ToLowerInvariant();
		string arg = parts.Length > 1 ? parts[1].Trim() : "";
		Console.WriteLine("> " + line);
		try {
			switch (verb) {
				case "quit": return false;
				case "press": press(arg); Host.RunFrames(2); break;
				case "hold": setKey(arg, true); Host.RunFrames(1); break;
				case "release": setKey(arg, false); Host.RunFrames(1); break;
				case "axis": axis(arg); Host.RunFrames(1); break;
				case "click": click(arg); break;
				case "gui": GUI.Click(arg); Host.RunFrames(2); break;
				case "type": type(arg); break;
				case "pick": pick(arg); break;
				case "wait": Host.RunFrames(int.Parse(arg)); break;
				case "seconds": Host.RunSeconds(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); break;
				case "load": SceneManager.LoadScene(arg); Host.RunFrames(2); break;
				case "screen": break;
				default: Console.WriteLine(Program.help); return true;
			}
		} catch (Exception e) {
			Console.WriteLine("! " + e.Message);
		}
		show();
		return true;
	}

	// A KeyCode name (UpArrow, Space, M) or Unity's key name ("up", "left shift", "1").
	static void press(string name) {
		KeyCode k;
		if (Enum.TryParse(name, true, out k)) Input.PressKey(k);
		else Input.PressKey(name.ToLowerInvariant());
	}

	static void setKey(string name, bool held) {
		KeyCode k;
		if (Enum.TryParse(name, true, out k)) Input.SetKey(k, held);
		else Input.SetKey(name.ToLowerInvariant(), held);
	}

	// A gamepad stick: "axis Horizontal -0.3".
	static void axis(string arg) {
		string[] p = arg.Split(' ');
		Input.SetAxis(p[0], float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture));
	}

	static T find<T>(string name) where T : Component {
		foreach (T c in Host.AllComponents<T>()) if (c.gameObject.name == name && c.gameObject.activeInHierarchy) return c;
		return null;
	}

	static void click(string name) {
		Button b = find<Button>(name);
		if (b != null) b.onClick.Invoke();
		else GUI.Click(name);
		Host.RunFrames(2);
	}

	static void type(string arg) {
		string[] p = arg.Split(new char[] { ' ' }, 2);
		InputField f = find<InputField>(p[0]);
		if (f != null) f.text = p.Length > 1 ? p[1] : "";
		else GUI.Type(arg);
		Host.RunFrames(1);
	}

	static void pick(string arg) {
		string[] p = arg.Split(new char[] { ' ' }, 2);
		Dropdown d = find<Dropdown>(p[0]);
		if (d == null) throw new ArgumentException("no dropdown " + p[0]);
		string option = p.Length > 1 ? p[1] : "";
		for (int i = 0; i < d.options.Count; i++) if (d.options[i].text == option) d.value = i;
		Host.RunFrames(1);
	}

	// What changed on screen: new log lines, the active panels, visible texts and the GUI labels drawn.
	public void show() {
		for (; logShown < Host.log.Count; logShown++) Console.WriteLine("  log: " + Host.log[logShown].Split('\n')[0]);
		Console.WriteLine("  scene: " + SceneManager.GetActiveScene().name);
		List<string> panels = new List<string>(), texts = new List<string>();
		foreach (Transform t in Host.AllComponents<Transform>()) {
			if (!t.gameObject.activeInHierarchy) continue;
			if (t.gameObject.name.EndsWith("Panel")) panels.Add(t.gameObject.name);
		}
		foreach (Text t in Host.AllComponents<Text>())
			if (t.gameObject.activeInHierarchy && t.enabled && !string.IsNullOrEmpty(t.text)) texts.Add(t.gameObject.name + ": " + t.text.Replace("\n", " / "));
		if (panels.Count > 0) Console.WriteLine("  panels: " + string.Join(", ", panels));
		GameObject arrow = GameObject.Find("arrowPointer");
		if (arrow != null && Camera.main != null) {
			Vector3 d = Camera.main.transform.InverseTransformDirection(arrow.transform.forward);
			int deg = Mathf.RoundToInt(Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg);
			Console.WriteLine("  arrow: " + Mathf.Abs(deg) + (deg < 0 ? " left" : " right"));
		}
		foreach (string t in texts) Console.WriteLine("  text " + t);
		if (GUI.drawn.Count > 0) Console.WriteLine("  gui: " + string.Join(" | ", GUI.drawn).Replace("\n", " / "));
	}
}
