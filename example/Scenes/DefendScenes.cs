// Scene builders: the defend map (the victims' homes with their victims, the escape vehicle's spawn,
// GameManagerDefend, BotManager spawning UFO bots) built on SharedScene's pieces, and the UFO prefab.
using UnityEngine;
using Zalritor;

public static class DefendScenes {
	public const string defendMapName = "Military";
	const int ufoCarNum = 5;
	const int escapeVehicleCarNum = 6;
	static readonly Vector3[] homePositions = {new Vector3(150, -1, 150), new Vector3(-150, -1, 150), new Vector3(0, -1, -200)};
	static readonly Vector3 victimOffset = new Vector3(40, 1, 0);

	public static void register() {
		Host.RegisterScene(defendMapName, delegate { buildDefendMap(); });
	}

	/// The game's defend map: Game in defend mode, ground, three victim homes each with a villager beside
	/// it, the escape vehicle's spawn, GameManagerDefend with the cars, the UFO and the escape vehicle as
	/// car prefabs, BotManager spawning two UFOs in the sky at the enemy (blue) spawn. Offline its Start joins
	/// the client (team red) at the origin and starts the game.
	public static GameManagerDefend buildDefendMap() {
		Game.playMode = PlayMode.Defend;
		Game g = SharedScene.buildGame();
		SharedScene.buildGround();

		GameObject managers = new GameObject("GameManager");
		GameManagerDefend gm = managers.AddComponent<GameManagerDefend>();
		g.gameManager = gm;
		GameObject[] cars = SharedScene.carPrefabs();
		GameObject escape = SharedScene.carPrefab("EscapeVehicle", escapeVehicleCarNum, 3000);
		escape.GetComponent<mgCar>().isPickUp = true;
		gm.carPrefabs = new GameObject[] {cars[0], cars[1], cars[2], cars[3], ufoPrefab(), escape};
		gm.customSkin = SharedScene.skin();
		gm.victimName = "Villager";
		gm.escapeVehicleCarNum = escapeVehicleCarNum;
		gm.escapeVehicleSpawnTF = point("EscapeVehicleSpawn", null, new Vector3(-40, 0, -40)).transform;

		BotManager bm = managers.AddComponent<BotManager>();
		bm.totalBots = 2;
		bm.forceCarChoiceNum = ufoCarNum;
		bm.blueSpawnTF = point("SpawnBlue", null, new Vector3(0, 80, 500)).transform;
		gm.botManager = bm;

		for (int i = 0; i < homePositions.Length; i++) {
			victimHome("Home" + (i + 1), homePositions[i]);
			victim("Villager" + (i + 1), homePositions[i] + victimOffset);
		}
		SharedScene.props(new string[] {"Big_building", "Chimney", "Gate", "LightTower", "WoodFence", "Container", "OilTank", "WoodCrate"}, new Vector3(-300, -1, 0));
		return gm;
	}

	/// A victim's home: its body (box collider and mesh), a health bar shown by its HealthManager, and the
	/// "Exploder" child whose hidden first child is the part blown up at zero health.
	public static Building victimHome(string name, Vector3 pos) {
		GameObject go = point(name, null, pos);
		BoxCollider body = go.AddComponent<BoxCollider>();
		body.center = new Vector3(0, 15, 0);
		body.size = new Vector3(20, 30, 20);
		go.AddComponent<MeshFilter>().sharedMesh = boxMesh(new Vector3(0, 15, 0), body.size);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		Building home = go.AddComponent<Building>();
		home.isVictimHome = true;
		home.size = 20;
		HealthManager health = go.AddComponent<HealthManager>();
		health.healthBar = point("HealthBar", go.transform, new Vector3(0, 35, 0)).transform;

		GameObject exploderObj = point("Exploder", go.transform, Vector3.zero);
		exploderObj.AddComponent<Exploder.ExploderObject>().Force = 30;
		GameObject debris = point("HomeDebris", exploderObj.transform, Vector3.zero);
		debris.AddComponent<Rigidbody>().mass = 2000;
		debris.AddComponent<MeshFilter>().sharedMesh = boxMesh(new Vector3(0, 15, 0), body.size);
		debris.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		debris.SetActive(false);
		return home;
	}

	/// A villager standing at rest: tagged "Victim", with its body and collider.
	static Victim victim(string name, Vector3 pos) {
		GameObject go = point(name, null, pos);
		go.tag = "Victim";
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.mass = 70;
		rb.Sleep();
		go.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
		return go.AddComponent<Victim>();
	}

	/// The UFO as its prefab holds it: a floating body (mgCar, BotBrain, UFO), its engine sound, the
	/// abduction beam and the headlight (each a light with its volumetric effect and a plain cone), the
	/// burst shown on an abduction, the beam's detector below it and a gun.
	static GameObject ufoPrefab() {
		GameObject ufo = Host.Prefab("UFO");
		ufo.layer = LayerMask.NameToLayer("Player");
		Rigidbody rb = ufo.AddComponent<Rigidbody>();
		rb.mass = 500;
		rb.useGravity = false;
		ufo.AddComponent<SphereCollider>().radius = 8;
		mgCar car = ufo.AddComponent<mgCar>();
		car.typeNum = ufoCarNum;
		car.throttleCoef = 30;
		ufo.AddComponent<BotBrain>();
		UFO u = ufo.AddComponent<UFO>();
		u.engineAudio = ufo.AddComponent<AudioSource>();
		u.trackPlayerDummyPrefab = Host.Prefab("TrackPlayerDummy");
		u.trackPlayerDummyPrefab.AddComponent<Rigidbody>();

		u.beamObj = point("Beam", ufo.transform, new Vector3(0, -20, 0));
		point("BeamLight", u.beamObj.transform, Vector3.zero).AddComponent<Light>().gameObject.AddComponent<VolumetricLight>();
		point("BeamCone", u.beamObj.transform, Vector3.zero).AddComponent<MeshRenderer>();

		u.headlightObj = point("Headlight", ufo.transform, new Vector3(0, -3, 4));
		u.headlightObj.AddComponent<Light>().spotAngle = 40;
		u.headlightObj.AddComponent<VolumetricLight>();
		u.headlightConeRenderer = point("BeamCone-Headlight", u.headlightObj.transform, Vector3.zero).AddComponent<MeshRenderer>();
		u.headlightMatPrefab = new Material();
		u.headlightMatPrefab.SetColor("_EmissionColor", Color.white);

		u.abductBeamBurst = point("AbductBeamBurst", ufo.transform, new Vector3(0, -5, 0));
		u.abductBeamBurst.AddComponent<ParticleSystem>();
		u.abductBeamBurst.SetActive(false);

		GameObject detector = point("BeamDetector", ufo.transform, new Vector3(0, -30, 0));
		detector.layer = LayerMask.NameToLayer("Ignore Raycast");
		BoxCollider beamBox = detector.AddComponent<BoxCollider>();
		beamBox.size = new Vector3(30, 60, 30);
		beamBox.isTrigger = true;
		detector.AddComponent<BeamDetector>();

		GameObject gunObj = point("Gun", ufo.transform, new Vector3(0, -4, 0));
		mgGun gun = gunObj.AddComponent<mgGun>();
		gun.firePoint = point("FirePoint", gunObj.transform, new Vector3(0, 0, 2)).transform;
		WeaponLauncher launcher = gunObj.AddComponent<WeaponLauncher>();
		launcher.projectilePrefab = Host.Prefab("UFOProjectile");
		launcher.projectilePrefab.layer = LayerMask.NameToLayer("Projectile");
		launcher.projectilePrefab.AddComponent<Rigidbody>().useGravity = false;
		launcher.projectilePrefab.AddComponent<SphereCollider>();
		launcher.projectilePrefab.AddComponent<mgProjectile>();
		gun.weapons = new WeaponLauncher[] {launcher};
		return ufo;
	}

	/// A closed box of the given size around center: 8 corners, 12 triangles.
	static Mesh boxMesh(Vector3 center, Vector3 size) {
		Vector3 e = size * 0.5f;
		Vector3[] v = new Vector3[8];
		for (int i = 0; i < 8; i++) {
			v[i] = center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
		}
		Mesh mesh = new Mesh();
		mesh.vertices = v;
		mesh.triangles = new int[] {0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5};
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	static GameObject point(string name, Transform parent, Vector3 localPos) {
		GameObject go = new GameObject(name);
		if (parent) go.transform.SetParent(parent, false);
		go.transform.localPosition = localPos;
		return go;
	}
}
