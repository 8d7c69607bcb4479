// The start: plays the host's part. Registers the game's scenes, starts the game's server stand-in, loads the
// first scene, runs the frame loop and reads the user's commands from standard input, one a line.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zalritor;

public static class Program {
	/// <summary>
	/// Printed once at start-up and again whenever Session.command meets a verb it does not know.
	/// </summary>
	public const string help = "commands: press KEY | hold KEY | release KEY | mouse X Y | axis NAME VALUE | click NAME | gui LABEL [@N] | "
		+ "type FIELD TEXT | pick DROPDOWN OPTION | wait N | seconds S | load SCENE | screen | quit";

	/// <summary>
	/// GameServer.accountsFile is set before Session.start, because start calls
	/// AllScenes.startServer. The seed, Host.realTime and GameServer.latency are assigned only
	/// after start has loaded the first scene and run its first two frames.
	/// </summary>
	public static int Main(string[] args) {
		Console.WriteLine(help);
		Session s = new Session();
		GameServer.accountsFile = System.IO.Path.Combine(Application.persistentDataPath, "server-accounts.txt");
		// The first command-line argument names the first scene; with no arguments, start falls
		// back to AllScenes.first.
		s.start(args.Length > 0 ? args[0] : null);
		// Unity seeds Random anew at each start; a fixed seed lets a recorded run (example/race.txt) replay as it was typed.
		string seed = Environment.GetEnvironmentVariable("GAME_RANDOM_SEED");
		// int.Parse throws on a value that is not a whole number, and nothing here catches it, so
		// Main ends with that exception.
		if (seed != null) UnityEngine.Random.InitState(int.Parse(seed));
		Host.realTime = true;
		GameServer.latency = 150;
		string line;
		// Reading ends at end of input, where ReadLine returns null, or when command returns false
		// for "quit". In both cases stop runs next.
		while ((line = Console.ReadLine()) != null) {
			if (!s.command(line)) break;
		}
		s.stop();
		return 0;
	}
}

public class Session {
	/// <summary>
	/// These count the Host.log lines and GameServer.reports already printed. They persist across
	/// commands, so each show prints only what is new since the last one.
	/// </summary>
	int logShown, reportsShown;

	/// <summary>
	/// Host.Reset comes first so nothing from an earlier run is left. The server is started and the
	/// scenes registered before LoadScene asks for a scene by name, and two frames run before the
	/// first show.
	/// </summary>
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
		// Only " #" with a space before it starts a trailing comment, so "press Space # jump"
		// becomes "press Space" while "a#b" is kept. A line that begins with "#" is caught after
		// Trim.
		int comment = line.IndexOf(" #");
		if (comment >= 0) line = line.Substring(0, comment);
		line = line.Trim();
		if (line == "" || line.StartsWith("#")) return true;
		// The line splits at its first space only, so "type NickField Big Joe" gives the verb
		// "type" and the argument "NickField Big Joe".
		string[] parts = line.Split(new char[] { ' ' }, 2);
		string verb = parts[0].ToLowerInvariant();
		string arg = parts.Length > 1 ? parts[1].Trim() : "";
		// Blank and comment-only lines have already returned, so they are not echoed.
		Console.WriteLine("> " + line);
		// A bad number, a missing part or a thrown ArgumentException is printed after "! ", and
		// show still runs. The session goes on.
		try {
			switch (verb) {
				case "quit": return false;
				// For a mouse button, press runs one frame of its own between down and up, so that
				// case runs three frames in all.
				case "press": press(arg); Host.RunFrames(2); break;
				case "hold": setKey(arg, true); Host.RunFrames(1); break;
				case "release": setKey(arg, false); Host.RunFrames(1); break;
				case "mouse": mouse(arg); Host.RunFrames(1); break;
				case "axis": axis(arg); Host.RunFrames(1); break;
				// click, type and pick run their frames inside their own methods.
				case "click": click(arg); break;
				case "gui": guiClick(arg); Host.RunFrames(2); break;
				case "type": type(arg); break;
				case "pick": pick(arg); break;
				case "wait": Host.RunFrames(int.Parse(arg)); break;
				case "seconds": Host.RunSeconds(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); break;
				case "load": SceneManager.LoadScene(arg); Host.RunFrames(2); break;
				// screen runs no frames and only falls through to show.
				case "screen": break;
				// An unknown verb returns before show, so nothing on screen is printed.
				default: Console.WriteLine(Program.help); return true;
			}
		} catch (Exception e) {
			Console.WriteLine("! " + e.Message);
		}
		show();
		return true;
	}

	// A mouse button by Unity's KeyCode name: Mouse0 (left), Mouse1 (right), Mouse2 (middle); -1 for a key.
	static int mouseButton(string name) {
		name = name.ToLowerInvariant();
		// For example, "Mouse1" becomes "mouse1", which is 6 long with '1' at index 5, giving 1.
		// "Mouse3" and "mouse" give -1.
		return name.Length == 6 && name.StartsWith("mouse") && name[5] >= '0' && name[5] <= '2' ? name[5] - '0' : -1;
	}

	// A KeyCode name (UpArrow, Space, M) or Unity's key name ("up", "left shift", "1").
	static void press(string name) {
		// Mouse buttons are checked before KeyCode parsing, so "Mouse0" clicks the button.
		int b = mouseButton(name);
		if (b >= 0) {
			Input.SetMouseButton(b, true);
			Host.RunFrames(1);
			Input.SetMouseButton(b, false);
			return;
		}
		KeyCode k;
		// Parsing ignores case, so "space" resolves to KeyCode.Space. A name with a space, such as
		// "left shift", fails to parse and goes to the string overload.
		if (Enum.TryParse(name, true, out k)) Input.PressKey(k);
		else Input.PressKey(name.ToLowerInvariant());
	}

	/// <summary>
	/// setKey resolves names as press does, but it leaves the key or button in the given state
	/// until the opposite command.
	/// </summary>
	static void setKey(string name, bool held) {
		int b = mouseButton(name);
		if (b >= 0) {
			Input.SetMouseButton(b, held);
			return;
		}
		KeyCode k;
		if (Enum.TryParse(name, true, out k)) Input.SetKey(k, held);
		else Input.SetKey(name.ToLowerInvariant(), held);
	}

	// A gamepad stick or the mouse's motion: "axis Horizontal -0.3", "axis Mouse X -1".
	static void axis(string arg) {
		// The split is at the last space, so axis names may contain spaces: "Mouse X -1" gives
		// "Mouse X" and -1. With no space, i is -1, so Substring throws and command prints the
		// error.
		int i = arg.LastIndexOf(' ');
		Input.SetAxis(arg.Substring(0, i), float.Parse(arg.Substring(i + 1), System.Globalization.CultureInfo.InvariantCulture));
	}

	// The mouse position in screen pixels, from the bottom left: "mouse 400 300".
	static void mouse(string arg) {
		// Fewer than two numbers throws, and command prints the error. Any values after the second
		// are ignored.
		string[] p = arg.Split(' ');
		Input.SetMousePosition(new Vector3(float.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture),
			float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture), 0));
	}

	// "LABEL" clicks the first GUI button with that label, "LABEL @N" the Nth of them in the order drawn.
	static void guiClick(string arg) {
		// "Start @2" gives the label "Start" and n = 2, and GUI.Click gets the zero-based 1. A
		// label may itself contain spaces or "@", as only the last " @" splits.
		int at = arg.LastIndexOf(" @");
		string label = at < 0 ? arg : arg.Substring(0, at);
		int n = at < 0 ? 1 : int.Parse(arg.Substring(at + 2));
		if (GUI.drawn.FindAll(l => l == label).Count < n) Console.WriteLine("! " + arg + " is not on screen");
		else GUI.Click(label, n - 1);
	}

	/// <summary>
	/// Only an object active in the hierarchy counts, so a button on a hidden panel is never found.
	/// The first name that matches exactly wins.
	/// </summary>
	static T find<T>(string name) where T : Component {
		foreach (T c in Host.AllComponents<T>()) if (c.gameObject.name == name && c.gameObject.activeInHierarchy) return c;
		return null;
	}

	/// <summary>
	/// A Unity UI Button with that object name is tried first. A non-interactable one is reported
	/// and not invoked. With no such Button, the name is tried as a GUI label. Each path gets the
	/// same two frames after it.
	/// </summary>
	static void click(string name) {
		Button b = find<Button>(name);
		if (b != null && !b.interactable) Console.WriteLine("! " + name + " is locked: not interactable");
		else if (b != null) b.onClick.Invoke();
		else guiClick(name);
		Host.RunFrames(2);
	}

	/// <summary>
	/// The first word names an InputField, whose text is set directly. When no active field has
	/// that name, the text goes to GUI.Type whatever the first word was.
	/// </summary>
	static void type(string arg) {
		string[] p = arg.Split(new char[] { ' ' }, 2);
		InputField f = find<InputField>(p[0]);
		if (f != null) f.text = p.Length > 1 ? p[1] : "";
		else GUI.Type(p.Length > 1 ? p[1] : "");
		Host.RunFrames(1);
		// a GUI text field shows the text it took
		if (f == null && p.Length > 1 && !GUI.drawn.Exists(l => p[1].StartsWith(l))) Console.WriteLine("! " + p[0] + " is not on screen");
	}

	/// <summary>
	/// The option must match an option's text exactly. Setting Dropdown.value fires onValueChanged
	/// when the index changes, which is how the reticle preference gets set.
	/// </summary>
	static void pick(string arg) {
		string[] p = arg.Split(new char[] { ' ' }, 2);
		Dropdown d = find<Dropdown>(p[0]);
		if (d == null) throw new ArgumentException(p[0] + " is not on screen");
		string option = p.Length > 1 ? p[1] : "";
		int picked = d.options.FindIndex(o => o.text == option);
		if (picked < 0) throw new ArgumentException(option + " is not on screen: not an option of " + p[0]);
		d.value = picked;
		Host.RunFrames(1);
	}

	// What changed on screen: new log lines and server reports, the active panels and buttons, the cars in view, your health,
	// a jet's height and cockpit view, explosions,
	// " at X Y, D m" where the main camera sees a point on screen, else "".
	static string inView(Vector3 world) {
		// WorldToScreenPoint gives pixels from the bottom left, with z as the depth in front of
		// the camera. For example, (400.4, 299.6, 12.7) gives " at 400 300, 13 m". A z of 0 or
		// less means behind the camera.
		if (Camera.main == null) return "";
		Vector3 p = Camera.main.WorldToScreenPoint(world);
		if (p.z <= 0 || p.x < 0 || p.y < 0 || p.x > Screen.width || p.y > Screen.height) return "";
		return " at " + Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y) + ", " + Mathf.RoundToInt(p.z) + " m";
	}

	// visible texts and the GUI labels drawn.
	public void show() {
		// Only the first line of each new log entry is printed.
		for (; logShown < Host.log.Count; logShown++) Console.WriteLine("  log: " + Host.log[logShown].Split('\n')[0]);
		// The reports list is read under GameServer.sync, the lock it is guarded with.
		lock (GameServer.sync)
			for (; reportsShown < GameServer.reports.Count; reportsShown++) {
				Dictionary<string, string> r = GameServer.reports[reportsShown];
				Console.WriteLine("  server got a report: " + r["type"] + " on " + r["reportNickname"]);
			}
		Console.WriteLine("  scene: " + SceneManager.GetActiveScene().name);
		List<string> panels = new List<string>(), texts = new List<string>();
		// Any active object whose name contains "Panel" is listed, nested ones such as
		// "LoginPanel" included.
		foreach (Transform t in Host.AllComponents<Transform>()) {
			if (!t.gameObject.activeInHierarchy) continue;
			if (t.gameObject.name.Contains("Panel")) panels.Add(t.gameObject.name);
		}
		List<string> buttons = new List<string>();
		foreach (Button b in Host.AllComponents<Button>())
			if (b.gameObject.activeInHierarchy) buttons.Add(b.gameObject.name + (b.interactable ? "" : " (locked)"));
		foreach (Text t in Host.AllComponents<Text>())
			if (t.gameObject.activeInHierarchy && t.enabled && !string.IsNullOrEmpty(t.text)) texts.Add(t.gameObject.name + ": " + t.text.Replace("\n", " / "));
		if (panels.Count > 0) Console.WriteLine("  panels: " + string.Join(", ", panels));
		if (buttons.Count > 0) Console.WriteLine("  buttons: " + string.Join(", ", buttons));
		GameObject arrow = GameObject.Find("arrowPointer");
		if (arrow != null && Camera.main != null) {
			// This puts the arrow's forward direction into camera space. Atan2(x, z) is its angle
			// from straight ahead, positive to the right: (1, 0, 1) gives "45 right", and straight
			// ahead prints "0 right".
			Vector3 d = Camera.main.transform.InverseTransformDirection(arrow.transform.forward);
			int deg = Mathf.RoundToInt(Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg);
			Console.WriteLine("  arrow: " + Mathf.Abs(deg) + (deg < 0 ? " left" : " right"));
		}
		foreach (PlayerEntity e in Host.AllComponents<PlayerEntity>()) {
			// Entities without a player, and the one whose player isClient, are skipped.
			if (!e.gameObject.activeInHierarchy || e.player == null || e.player.isClient) continue;
			string at = inView(e.transform.position);
			if (at != "") Console.WriteLine("  in view: " + e.player.nickname + at + ", health " + Mathf.RoundToInt(e.health));
		}
		// The bar's x scale, from 0 to 1, is shown as a percentage: 0.456 prints 46.
		if (CarCam.camHealthBarGreenTF != null) Console.WriteLine("  health: " + Mathf.RoundToInt(CarCam.camHealthBarGreenTF.localScale.x * 100));
		// The jet line appears only while Game.s.client is in a car whose carType is Jet.
		mgCar jet = Game.s != null && Game.s.client != null && Game.s.client.isInCar ? Game.s.client.drivingCar : null;
		if (jet != null && jet.carType == CarType.Jet)
			Console.WriteLine("  jet: height " + Mathf.RoundToInt(jet.altitude) + " m, cockpit view " + (CarCam.viewModeCockpit ? "on" : "off"));
		foreach (UFO u in Host.AllComponents<UFO>())
			if (u.car && u.car.isTrackingPlayer && u.car.player) Console.WriteLine("  tracking you: " + u.car.player.nickname);
		foreach (mgNetBall b in Host.AllComponents<mgNetBall>())
			Console.WriteLine("  ball held by " + (b.photonView.ownerId == PhotonNetwork.player.ID ? "you" : b.photonView.ownerId == 0 ? "nobody" : "player " + b.photonView.ownerId)
				+ inView(b.transform.position).Replace(" at ", ", at "));
		string propAhead = "";
		int knocked = 0;
		float propDist = 0;
		// Every prop whose Rigidbody is no longer FreezeAll counts as knocked loose, inactive ones
		// included. Of those on screen, the one with the least camera depth is named, without
		// "(Clone)". Camera.main is non-null whenever at is not empty.
		foreach (SleepRBuntilHit s in Host.AllComponents<SleepRBuntilHit>()) {
			if (s.GetComponent<Rigidbody>().constraints != RigidbodyConstraints.FreezeAll) knocked++;
			string at = s.gameObject.activeInHierarchy ? inView(s.transform.position) : "";
			float dist = at != "" ? Camera.main.WorldToScreenPoint(s.transform.position).z : 0;
			if (at != "" && (propAhead == "" || dist < propDist)) {
				propDist = dist;
				propAhead = s.gameObject.name.Replace("(Clone)", "") + at;
			}
		}
		if (propAhead != "" || knocked > 0) Console.WriteLine("  prop ahead: " + (propAhead == "" ? "none" : propAhead) + "; knocked loose: " + knocked);
		int explosions = Host.AllComponents<Explosion>().Count;
		if (explosions > 0) Console.WriteLine("  explosions: " + explosions);
		foreach (string t in texts) Console.WriteLine("  text " + t);
		// The GUI labels are joined with " | ", and their newlines are flattened to " / ".
		if (GUI.drawn.Count > 0) Console.WriteLine("  gui: " + string.Join(" | ", GUI.drawn).Replace("\n", " / "));
	}
}
