// Scene builders for the wheels, jets, planets and minions: the planet map (free roam on the race map's ground
// with a planet under it, the teams' aircraft carriers and a net ball) and the parts these jobs add to the
// shared car prefab (skid marks and smoke on its wheels, the jet), the minion prefab.
using UnityEngine;
using Zalritor;

public static class PlanetScenes {
	public const string planetMapName = "Map4";
	public const int jetCarNum = 5;

	public static void register() {
		Host.RegisterScene(planetMapName, delegate { buildCarrierMap(); });
		Host.RegisterScene("Planet", delegate { buildPlanetMap(); });
	}

	/// The map of the carriers as the game plays it: defend mode, in which the client's jet starts on its team's
	/// carrier. The planet map's ground, carriers and net ball under the sky (no planet pulling the jets down), GameManagerDefend with the cars and the jet,
	/// BotManager sending two jets from the blue carrier, and minions behind the start line. Offline its Start
	/// joins the client (team red) and starts the game.
	public static GameManagerDefend buildCarrierMap() {
		Game.playMode = PlayMode.Defend;
		Game.arenaMode = ArenaMode.None;
		Game g = SharedScene.buildGame();
		SharedScene.buildGround();
		GameObject managers = new GameObject("GameManager");
		GameManagerDefend gm = managers.AddComponent<GameManagerDefend>();
		g.gameManager = gm;
		gm.carPrefabs = withJet(SharedScene.carPrefabs());
		gm.customSkin = SharedScene.skin();
		BotManager bm = managers.AddComponent<BotManager>();
		bm.totalBots = 2;
		bm.forceCarChoiceNum = jetCarNum;
		gm.botManager = bm;
		carriersAndBall();
		bm.blueSpawnTF = GameObject.Find("CarrierBlue").transform.Find("spawnPos");
		GameObject minion = minionPrefab();
		// behind the client's start: the origin for a car, the red carrier's spawnPos for the jet
		Vector3 start = Game.chosenCarNum == jetCarNum ? GameObject.Find("CarrierRed").transform.Find("spawnPos").position : Vector3.zero;
		for (int i = 0; i < 3; i++) {
			Object.Instantiate(minion, new Vector3(start.x - 6 + 6 * i, 0, start.z - 60), Quaternion.identity);
		}
		return gm;
	}

	/// The race map's pieces with no bots, the jet as car 5, a planet whose surface is the ground, a carrier
	/// for each team and a net ball resting on the ground. The client joins when GameManagerRace starts.
	public static GameManagerRace buildPlanetMap() {
		GameManagerRace gm = SharedScene.buildRaceMap();
		gm.botManager.totalBots = 0;
		gm.carPrefabs = withJet(gm.carPrefabs);
		Game g = Object.FindObjectOfType<Game>();
		g.hasPlanet = true;
		g.planet = planet(new Vector3(0, -20000, 0), 20000f);
		carriersAndBall();
		return gm;
	}

	/// The cars with their skid parts, then the jet as car jetCarNum.
	static GameObject[] withJet(GameObject[] carPrefabs) {
		GameObject[] cars = new GameObject[carPrefabs.Length + 1];
		for (int i = 0; i < carPrefabs.Length; i++) {
			addSkidParts(carPrefabs[i]);
			cars[i] = carPrefabs[i];
		}
		cars[jetCarNum - 1] = jetPrefab();
		return cars;
	}

	static void carriersAndBall() {
		carrier(TeamName.Red, new Vector3(-200, 0, 0));
		carrier(TeamName.Blue, new Vector3(200, 0, 0));
		netBall(new Vector3(0, 1, 30));
	}

	/// Skid marks and dust smoke on every wheel of a car prefab, and the skid clip of its sound.
	public static void addSkidParts(GameObject car) {
		GameObject smoke = Host.Prefab("SkidSmoke");
		smoke.AddComponent<ParticleSystem>();
		foreach (SuperWheel wheel in car.GetComponentsInChildren<SuperWheel>(true)) {
			wheel.skidThresh = 5f;
			Skidmarks marks = wheel.gameObject.AddComponent<Skidmarks>();
			marks.MarkMaterial = new Material();
			wheel.gameObject.AddComponent<Skidsmoke>().smokePrefab = smoke;
		}
		car.GetComponent<CarSound>().skidClip = new AudioClip();
	}

	/// The shared car turned jet: its JetParams with two wing trails, the cockpit and its camera point, the net sphere the carrier's trigger
	/// knows it by, and wheels that hurt it on hard landings off the runway.
	public static GameObject jetPrefab() {
		GameObject jet = SharedScene.carPrefab("Jet", jetCarNum, 1200);
		mgCar car = jet.GetComponent<mgCar>();
		car.carType = CarType.Jet;
		car.colliderDamageCoef = 300f;
		addSkidParts(jet);
		GameObject parts = new GameObject("JetParams");
		parts.transform.SetParent(jet.transform, false);
		JetParams jp = parts.AddComponent<JetParams>();
		jp.trailRenderers = new TrailRenderer[2];
		for (int i = 0; i < 2; i++) {
			GameObject wing = new GameObject("WingTrail" + i);
			wing.transform.SetParent(jet.transform, false);
			wing.transform.localPosition = new Vector3(i == 0 ? -3 : 3, 0, 0);
			jp.trailRenderers[i] = wing.AddComponent<TrailRenderer>();
		}
		car.cockpit = new GameObject("Cockpit").transform;
		car.cockpit.SetParent(jet.transform, false);
		car.cockpit.localPosition = new Vector3(0, 0.8f, 0.5f);
		car.cockpit.gameObject.SetActive(false);
		car.cockpitCamPos = new GameObject("CockpitCamPos").transform;
		car.cockpitCamPos.SetParent(jet.transform, false);
		car.cockpitCamPos.localPosition = new Vector3(0, 1.2f, 0.6f);
		GameObject sphere = new GameObject("NetSphere");
		sphere.transform.SetParent(jet.transform, false);
		SphereCollider col = sphere.AddComponent<SphereCollider>();
		col.radius = 3f;
		car.netSphereCol = col;
		return jet;
	}

	/// A carrier floating with its deck top at pos.y: a kinematic body, the deck, the runway trigger
	/// holding the AircraftCarrier, and spawnPos at the deck's stern facing the bow.
	public static AircraftCarrier carrier(TeamName team, Vector3 pos) {
		GameObject ship = new GameObject("Carrier" + team);
		ship.transform.position = pos;
		ship.AddComponent<Rigidbody>().isKinematic = true;
		GameObject deck = new GameObject("Deck");
		deck.transform.SetParent(ship.transform, false);
		deck.transform.localPosition = new Vector3(0, -5, 0);
		deck.AddComponent<BoxCollider>().size = new Vector3(40, 10, 300);
		GameObject spawn = new GameObject("spawnPos");
		spawn.transform.SetParent(ship.transform, false);
		spawn.transform.localPosition = new Vector3(0, 1, -120);
		GameObject runway = new GameObject("Runway");
		runway.layer = LayerMask.NameToLayer("Ignore Raycast");
		runway.transform.SetParent(ship.transform, false);
		runway.transform.localPosition = new Vector3(0, 5, 0);
		BoxCollider runwayBox = runway.AddComponent<BoxCollider>();
		runwayBox.size = new Vector3(40, 10, 300);
		runwayBox.isTrigger = true;
		AircraftCarrier c = runway.AddComponent<AircraftCarrier>();
		c.teamName = team;
		return c;
	}

	public static mgPlanet planet(Vector3 pos, float radius) {
		GameObject go = new GameObject("Planet");
		go.transform.position = pos;
		mgPlanet p = go.AddComponent<mgPlanet>();
		p.radius = radius;
		p.gravityEnabled = true;
		return p;
	}

	/// The net ball: a scene view, so the room's (owner 0) until a player takes it.
	public static mgNetBall netBall(Vector3 pos) {
		GameObject go = new GameObject("NetBall");
		go.transform.position = pos;
		go.AddComponent<PhotonView>().TransferOwnership(0);
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.mass = 10f;
		rb.Sleep();
		go.AddComponent<SphereCollider>().radius = 1f;
		return go.AddComponent<mgNetBall>();
	}

	/// A minion: its body (floating, pushed along the ground), the PlayerEntity and BotBrain of its bot player, a voice with three ouch clips.
	public static GameObject minionPrefab() {
		GameObject m = Host.Prefab("Minion");
		Rigidbody rb = m.AddComponent<Rigidbody>();
		rb.mass = 50f;
		rb.useGravity = false;
		m.AddComponent<SphereCollider>();
		m.AddComponent<PlayerEntity>();
		m.AddComponent<BotBrain>();
		m.AddComponent<AudioSource>();
		Minion minion = m.AddComponent<Minion>();
		minion.ouchClips = new AudioClip[] {new AudioClip(), new AudioClip(), new AudioClip()};
		return m;
	}
}
