// Scene builders: the pieces every map scene holds (the Game object with its managers, the main camera,
// the game canvas, the chat, the game's car prefabs) and the race map built from them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zalritor;

public static class SharedScene {
	public const string raceMapName = "Map1";
	public const float trackRadius = 150f;
	public const int trackPoints = 16;

	public static void register() {
		Host.RegisterScene(raceMapName, delegate { raceMode(ArenaMode.None); buildRaceMap(); });
	}

	/// The mode a race-type map is played in (the game's statics, kept across scenes).
	public static void raceMode(ArenaMode arena) {
		Game.playMode = PlayMode.Race;
		Game.arenaMode = arena;
	}

	/// The game's race map: ground, the path points, start and finish, a stoplight, the bots' spawn points,
	/// GameManagerRace with four car prefabs. Its Start joins the client (startClient) and runs startGame.
	public static GameManagerRace buildRaceMap() {
		Game g = buildGame();
		buildGround();
		g.paths.points = trackPath();

		GameObject managers = new GameObject("GameManager");
		GameManagerRace gm = managers.AddComponent<GameManagerRace>();
		g.gameManager = gm;
		gm.carPrefabs = carPrefabs();
		gm.customSkin = skin();
		gm.bgResultsRace = new Texture2D(600, 400);
		gm.raceStartObj = Host.Prefab("RaceStart");
		gm.raceFinishObj = finishPrefab();
		gm.stoplight = stoplight();

		BotManager bm = managers.AddComponent<BotManager>();
		bm.totalBots = 3;
		bm.bots = new List<Player>();
		bm.redSpawnTF = spawnPoint("SpawnRed", new Vector3(-10, 1, -20));
		bm.blueSpawnTF = spawnPoint("SpawnBlue", new Vector3(10, 1, -20));
		gm.botManager = bm;
		return gm;
	}

	/// The Game object (Game, DebriManager), the main camera with its arrow and health bar, the game
	/// canvas (clock, info tags, car dash) and the chat.
	public static Game buildGame() {
		MenuScenes.connectingStatus();
		GameObject go = new GameObject("Game");
		Game g = go.AddComponent<Game>();
		g.debriManager = go.AddComponent<DebriManager>();
		buildCamera();
		buildCanvas(g);
		buildChat();
		return g;
	}

	public static Camera buildCamera() {
		GameObject camObj = new GameObject("Main Camera");
		camObj.tag = "MainCamera";
		camObj.transform.position = new Vector3(0, 6, -10);
		Camera cam = camObj.AddComponent<Camera>();
		camObj.AddComponent<AudioListener>();
		child("arrowPointer", camObj.transform, new Vector3(0, -1, 4));
		GameObject bar = child("HealthBar", camObj.transform, new Vector3(0, 2, 4));
		child("HealthGreen", bar.transform, Vector3.zero);
		return cam;
	}

	public static CanvasGame buildCanvas(Game g) {
		GameObject canvasObj = new GameObject("CanvasGame", typeof(RectTransform));
		canvasObj.AddComponent<Canvas>();
		CanvasGame canvas = canvasObj.AddComponent<CanvasGame>();
		canvas.txtClock = text("TxtClock", canvasObj.transform);
		canvas.infotags = uiChild("Infotags", canvasObj.transform).AddComponent<Infotags>();

		GameObject dash = uiChild("CarDash", canvasObj.transform);
		GameObject speedometer = uiChild("Speedometer", dash.transform);
		text("CurSpeedTxt", speedometer.transform);
		text("RecordSpeedTxt", speedometer.transform);
		RectTransform turbo = (RectTransform)uiChild("TurboBubbles", dash.transform).transform;
		turbo.offsetMin = new Vector2(0, 0);
		turbo.offsetMax = new Vector2(40, 200);
		dash.AddComponent<CarDash>();

		GameObject nameText = Host.Prefab("NameText");
		nameText.AddComponent<Text>();
		g.nameTextPrefab = nameText;
		g.canvasUI = canvasObj;
		g.canvasGame = canvas;
		return canvas;
	}

	public static mgChat buildChat() {
		GameObject chatObj = new GameObject("Chat", typeof(RectTransform));
		mgChat chat = chatObj.AddComponent<mgChat>();
		chat.chatText = text("ChatText", chatObj.transform);
		GameObject scroll = uiChild("Scroll", chatObj.transform);
		chat.scrollRect = scroll.AddComponent<ScrollRect>();
		chat.scrollRect.verticalScrollbar = uiChild("Scrollbar", scroll.transform).AddComponent<Scrollbar>();
		chat.inputField = uiChild("InputField", chatObj.transform).AddComponent<InputField>();
		chat.customSkin = skin();
		return chat;
	}

	/// The game's cars in Game.carLevelOrder: typeNum 1..4, heavier and stronger up the order.
	public static GameObject[] carPrefabs() {
		GameObject[] cars = new GameObject[4];
		for (int i = 0; i < cars.Length; i++) {
			cars[i] = carPrefab("Car" + (i + 1), i + 1, 1000 + 200 * i);
		}
		return cars;
	}

	/// A car as its prefab holds it: Rigidbody, body collider, mgCar, BotBrain, CarCam, CarSound, four wheels
	/// (SuperWheel + WheelCollider, front ones named FL/FR steer), a gun with its launcher, the ram zone,
	/// an antenna, a contrail and the driver's avatar.
	public static GameObject carPrefab(string name, int typeNum, float mass) {
		GameObject car = Host.Prefab(name);
		car.layer = LayerMask.NameToLayer("Player");
		Rigidbody rb = car.AddComponent<Rigidbody>();
		rb.mass = mass;
		BoxCollider body = car.AddComponent<BoxCollider>();
		body.size = new Vector3(2, 2, 4);
		body.center = new Vector3(0, 0.5f, 0);
		mgCar c = car.AddComponent<mgCar>();
		c.typeNum = typeNum;
		c.carType = CarType.Car;
		car.AddComponent<BotBrain>();
		car.AddComponent<CarCam>();
		car.AddComponent<AudioSource>();
		car.AddComponent<CarSound>();

		GameObject wheels = child("Wheels", car.transform, Vector3.zero);
		child("TiresPushPoint", wheels.transform, new Vector3(0, -0.5f, 0));
		string[] wheelNames = {"WheelFL", "WheelFR", "WheelRL", "WheelRR"};
		Vector3[] wheelPos = {new Vector3(-1, -0.5f, 1.5f), new Vector3(1, -0.5f, 1.5f), new Vector3(-1, -0.5f, -1.5f), new Vector3(1, -0.5f, -1.5f)};
		for (int i = 0; i < 4; i++) {
			GameObject wheel = child(wheelNames[i], wheels.transform, wheelPos[i]);
			wheel.AddComponent<WheelCollider>().radius = 0.5f;
			wheel.AddComponent<SuperWheel>();
			child("Tire", wheel.transform, Vector3.zero);
		}

		GameObject gunObj = child("Gun", car.transform, new Vector3(0, 1, 0));
		mgGun gun = gunObj.AddComponent<mgGun>();
		gun.firePoint = child("FirePoint", gunObj.transform, new Vector3(0, 0, 2.5f)).transform;
		WeaponLauncher launcher = gunObj.AddComponent<WeaponLauncher>();
		launcher.projectilePrefab = projectilePrefab();
		gun.weapons = new WeaponLauncher[] {launcher};

		GameObject dmgZone = child("DmgZone", car.transform, new Vector3(0, 0, 2));
		dmgZone.AddComponent<BoxCollider>().isTrigger = true;
		dmgZone.AddComponent(typeof(mgCar).Assembly.GetType("Zalritor.CarDmgZone"));

		GameObject antenna = child("Antenna", car.transform, new Vector3(0.8f, 0.5f, -1.8f));
		Antennae antennae = antenna.AddComponent<Antennae>();
		antennae.jointObjs = new GameObject[3];
		Transform parent = antenna.transform;
		for (int i = 0; i < 3; i++) {
			antennae.jointObjs[i] = child("Joint" + (i + 1), parent, new Vector3(0, 0.5f, 0));
			parent = antennae.jointObjs[i].transform;
		}

		GameObject contrail = child("Contrail", car.transform, new Vector3(0, 0, -2));
		contrail.AddComponent<TrailRenderer>();
		contrail.AddComponent<Contrail>();
		MTAvatar driver = child("Driver", car.transform, new Vector3(0, 0.5f, 0)).AddComponent<MTAvatar>();
		driver.isEditor = false;
		driver.isDataLocal = true;
		driver.allFabs = MenuScenes.avatarPack();
		GunsScenes.armCar(car);
		return car;
	}

	static GameObject projectilePrefab() {
		GameObject p = Host.Prefab("Projectile");
		p.layer = LayerMask.NameToLayer("Projectile");
		p.AddComponent<Rigidbody>().useGravity = false;
		p.AddComponent<SphereCollider>();
		p.AddComponent<mgProjectile>();
		return p;
	}

	/// Flat ground on the Ground layer, its top at y = -1 (a car at y = 0 stands on its wheels).
	public static GameObject buildGround() {
		GameObject ground = new GameObject("Ground");
		ground.layer = LayerMask.NameToLayer("Ground");
		ground.tag = "Ground";
		ground.transform.position = new Vector3(0, -6, 0);
		ground.AddComponent<BoxCollider>().size = new Vector3(4000, 10, 4000);
		return ground;
	}

	/// A loop of trackRadius: point 0 at the origin (the start and finish line), heading +z, turning right.
	public static List<Point> trackPath() {
		List<Point> points = new List<Point>();
		for (int i = 0; i < trackPoints; i++) {
			float a = i * 2 * Mathf.PI / trackPoints;
			Vector3 pos = new Vector3(trackRadius - trackRadius * Mathf.Cos(a), 0, trackRadius * Mathf.Sin(a));
			Vector3 dir = new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a));
			points.Add(new Point(pos, Quaternion.LookRotation(dir)));
		}
		return points;
	}

	static GameObject finishPrefab() {
		GameObject finish = Host.Prefab("RaceFinish");
		GameObject box = child("FinishBox", finish.transform, new Vector3(0, 8, 0));
		box.AddComponent<BoxCollider>();
		box.AddComponent<FinishBox>();
		return finish;
	}

	static Stoplight stoplight() {
		GameObject go = new GameObject("Stoplight");
		Stoplight s = go.AddComponent<Stoplight>();
		s.flagGirl = child("FlagGirl", go.transform, new Vector3(5, 0, 0));
		s.flagGirl.SetActive(false);
		s.lights = new GameObject[3];
		for (int i = 0; i < 3; i++) {
			s.lights[i] = child("Light" + (i + 1), go.transform, new Vector3(0, 5 + i, 0));
			s.lights[i].SetActive(false);
		}
		return s;
	}

	static Transform spawnPoint(string name, Vector3 pos) {
		GameObject go = new GameObject(name);
		go.transform.position = pos;
		return go.transform;
	}

	/// The GUI skin with the styles the game's OnGUI asks for.
	public static GUISkin skin() {
		GUISkin s = new GUISkin();
		string[] names = {"headerBig", "header", "huge"};
		GUIStyle[] styles = new GUIStyle[names.Length];
		for (int i = 0; i < names.Length; i++) {
			styles[i] = new GUIStyle();
			styles[i].name = names[i];
		}
		s.customStyles = styles;
		return s;
	}

	/// The map's scenery: a prop per name ("Rock1", ...), a row of them 20 apart from start.
	public static void props(string[] names, Vector3 start) {
		for (int i = 0; i < names.Length; i++) {
			GameObject prop = new GameObject(names[i] + "1");
			prop.transform.position = start + new Vector3(0, 0, 20 * i);
		}
	}

	static GameObject child(string name, Transform parent, Vector3 localPos) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = localPos;
		return go;
	}

	static GameObject uiChild(string name, Transform parent) {
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		return go;
	}

	static Text text(string name, Transform parent) {
		return uiChild(name, parent).AddComponent<Text>();
	}
}
