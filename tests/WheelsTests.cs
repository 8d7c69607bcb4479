/*
 * Drives the planet map and the carriers' map through the host's frame loop and checks what
 * wheels, skid marks, smoke, jets, the planet's pull and the minions produce. Each test first sets
 * the static Game choices, because the builders read them. It then builds a scene directly with
 * Host.Build, or loads it the way a user would, and runs two frames so the client's car exists
 * before it is fetched through Game.s.client. Input is faked through Input axes, keys and the
 * mouse, and most tests end by requiring Host.exceptions to be empty.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Zalritor;
using Renvofen;
using UnityEngine.SceneManagement;

// Wheels, skid marks, smoke, jets, planets and minions on the planet map, run by the frame loop.
public class WheelsTests : EngineTest {
	static GameManagerRace planetMap(int carNum, PlayMode mode) {
		// The single-player free-roam choices are set before the build reads them; the two frames
		// afterwards let the client's car spawn before callers look it up.
		Game.isSinglePlayer = true;
		Game.netOff = false;
		Game.playMode = mode;
		Game.chosenPhase = Game.kPhaseFreeRoam;
		Game.chosenCarNum = carNum;
		GameManagerRace gm = null;
		Host.Build(() => { gm = PlanetScenes.buildPlanetMap(); });
		Host.RunFrames(2);
		return gm;
	}

	static mgCar client() { return Game.s.client.drivingCar; }

	// The carriers' map as a user reaches it: the car picked by its garage button, then the map loaded.
	static mgCar carrierMap(string carButton) {
		Game.isSinglePlayer = true;
		Game.chosenCarNum = 1;
		MenuScenes.register();
		PlanetScenes.register();
		SceneManager.LoadScene("Garage");
		Host.RunFrames(2);
		// The button is clicked through its onClick event, so the garage records the choice as a
		// tap would, before the map is loaded.
		GameObject.Find(carButton).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		SceneManager.LoadScene(PlanetScenes.planetMapName);
		Host.RunFrames(2);
		return client();
	}

	/// <summary>
	/// The skid mesh lives on its own object named after the car plus Skid, so it is found by name
	/// rather than under the car.
	/// </summary>
	static Mesh skidMesh(mgCar car) { return GameObject.Find(car.name + "Skid").GetComponent<MeshFilter>().mesh; }

	// Drops the car from just above the ground at speed until cond holds.
	static bool landUntil(mgCar car, float speed, System.Func<bool> cond) {
		// At most 20 drops of ten frames each; every drop resets the height to 1.5 and the
		// velocity to the given downward speed with 4 forward, so the wheels hit hard each time.
		for (int i = 0; i < 20 && !cond(); i++) {
			car.tf.position = new Vector3(car.tf.position.x, 1.5f, car.tf.position.z);
			car.rb.velocity = new Vector3(0, -speed, 4);
			Host.RunFrames(10);
		}
		return cond();
	}

	[Fact]
	public void ClientCarDrivesOnItsWheelsAndSkidsInATurn() {
		planetMap(1, PlayMode.Race);
		mgCar car = client();
		SuperWheel[] wheels = car.GetComponentsInChildren<SuperWheel>();
		// Two seconds of full throttle must carry the car past z 20 at over 20 per second with
		// every wheel grounded and the first wheel's child spun more than a degree; driving
		// straight lays no skid triangles.
		Input.SetAxis("Vertical", 1);
		Host.RunSeconds(2);
		Assert.True(car.tf.position.z > 20 && car.rb.velocity.z > 20);
		foreach (SuperWheel w in wheels) Assert.True(w.isGrounded && w.onGround);
		Assert.True(Quaternion.Angle(wheels[0].transform.GetChild(0).localRotation, Quaternion.identity) > 1);
		Assert.Empty(skidMesh(car).triangles);

		// Full right steering turns only the front wheel at index 0, by 35 to 40 degrees, while
		// the rear wheel at index 2 stays straight; the slip lays skid triangles and the audio
		// pitch lands between 0.8 and 0.9.
		Input.SetAxis("Horizontal", 1);
		Host.RunSeconds(1);
		Assert.InRange(wheels[0].transform.localEulerAngles.y, 35f, 40f);
		Assert.Equal(0f, wheels[2].transform.localEulerAngles.y);
		Assert.NotEmpty(skidMesh(car).triangles);
		Assert.InRange(car.GetComponent<AudioSource>().pitch, 0.8f, 0.9f);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void WheelsPushTenPercentLessOffTheGroundLayer() {
		planetMap(1, PlayMode.Race);
		mgCar car = client();
		Input.SetAxis("Vertical", 1);
		// One frame of throttle from rest measures the push on the Ground layer; moving the ground
		// to Default and repeating from rest must give 0.9 of it, e.g. 0.5 becomes 0.45.
		Host.RunFrames(1);
		car.rb.velocity = Vector3.zero;
		Host.RunFrames(1);
		float onGround = car.rb.velocity.z;
		GameObject.Find("Ground").layer = LayerMask.NameToLayer("Default");
		car.rb.velocity = Vector3.zero;
		Host.RunFrames(1);
		Assert.True(onGround > 0.3f);
		Assert.Equal(0.9f, car.rb.velocity.z / onGround, 2);
	}

	[Fact]
	public void AHardLandingThrowsDirtDentsTheTerrainAndHurtsAJetOffItsRunway() {
		planetMap(PlanetScenes.jetCarNum, PlayMode.Race);
		TerraGen terra = new GameObject("TerraGen").AddComponent<TerraGen>();
		mgCar jet = client();
		// With pushTerrain on, the hard landings must leave TerraGen densities as well as debris
		// and damage.
		foreach (SuperWheel w in jet.GetComponentsInChildren<SuperWheel>()) w.pushTerrain = true;
		Host.RunFrames(1);
		// On the race map the jet spawns off its runway, which is the state in which the landing
		// is checked for harm.
		Assert.False(jet.jetParams.isOnRunway);
		Assert.True(landUntil(jet, 20, () => Game.s.debriManager.transform.childCount > 0));
		Assert.True(jet.health < 100);
		Assert.NotEmpty(terra.densities);

		// The landing's debris must all be gone 3.1 seconds later.
		Host.RunSeconds(3.1f);
		Assert.Equal(0, Game.s.debriManager.transform.childCount);
	}

	[Fact]
	public void SkidMarksAreOffWhenTheGameTurnsThemOffAndGoAwayWithTheCar() {
		planetMap(1, PlayMode.Race);
		mgCar car = client();
		Assert.NotNull(GameObject.Find(car.name + "Skid"));
		// Destroying the car removes its separately placed skid object within one frame.
		Object.Destroy(car.gameObject);
		Host.RunFrames(1);
		Assert.Null(GameObject.Find(car.name + "Skid"));

		// Host.Reset clears the first map; with skidmarksEnabled turned off inside the build, the
		// client's car gets no Skidmarks component.
		Host.Reset();
		Game.isSinglePlayer = true;
		Host.Build(() => { PlanetScenes.buildPlanetMap(); Object.FindObjectOfType<Game>().skidmarksEnabled = false; });
		Host.RunFrames(3);
		Assert.Empty(client().GetComponentsInChildren<Skidmarks>());
		Assert.Empty(Host.exceptions);
	}

	// A strip of six sections on a ring of four: only sections whose predecessor is still kept get a quad.
	[Fact]
	public void SkidMarkSectionsJoinIntoQuadsOnARingOfMaxMarks() {
		GameObject car = new GameObject("Car");
		Skidmarks marks = null;
		Host.Build(() => {
			car.AddComponent<Rigidbody>().useGravity = false;
			car.AddComponent<PlayerEntity>();
			GameObject wheel = new GameObject("Wheel");
			wheel.transform.SetParent(car.transform, false);
			marks = wheel.AddComponent<Skidmarks>();
			marks.maxMarks = 4;
		});
		Host.RunFrames(1);
		// A negative intensity is refused and returns -1 instead of a section index.
		Assert.Equal(-1, marks.AddSkidMark(Vector3.zero, Vector3.up, -0.5f, -1));
		int last = -1;
		// Each call chains to the previous index; sections 0 to 5 land in slots i % 4, so sections
		// 4 and 5 overwrite slots 0 and 1.
		for (int i = 0; i < 6; i++) {
			last = marks.AddSkidMark(new Vector3(0, 0, i), Vector3.up, i == 5 ? 3f : 0.5f, last);
		}
		Assert.Equal(5, last);
		Host.RunFrames(1);
		Mesh mesh = GameObject.Find("CarSkid").GetComponent<MeshFilter>().mesh;
		// Four marks give 8 vertices; of the kept sections 2 to 5, section 2 has lost its
		// predecessor, so only 3, 4 and 5 form quads: 3 × 6 indices = 18.
		Assert.Equal(8, mesh.vertexCount);
		Assert.Equal(18, mesh.triangles.Length);
		Vector3[] v = mesh.vertices;
		int newest = 5 % 4;
		// Section 5 in slot 1 has edges 0.9 either side of centre, 0.02 up the normal, and full
		// alpha from intensity 3; section 4 in slot 0, at intensity 0.5, has alpha 127.
		Assert.Equal(new Vector3(-0.9f, 0.02f, 5), v[newest * 2]);
		Assert.Equal(new Vector3(0.9f, 0.02f, 5), v[newest * 2 + 1]);
		Assert.Equal(255, mesh.colors32[newest * 2].a);
		Assert.Equal(127, mesh.colors32[0].a);

		// This unchained mark becomes section 6 in slot 2 and replaces section 2, so section 3
		// loses its predecessor; only sections 4 and 5 keep quads, giving 12 indices.
		marks.AddSkidMark(new Vector3(9, 0, 9), Vector3.up, 1f, -1);
		Host.RunFrames(1);
		Assert.Equal(12, mesh.triangles.Length);
	}

	[Fact]
	public void SmokeBuildsWithSlipAndSpeedAndPausesAcrossAJump() {
		planetMap(1, PlayMode.Race);
		mgCar car = client();
		ParticleSystem smoke = car.GetComponentInChildren<ParticleSystem>();
		Input.SetAxis("Vertical", 1);
		Input.SetAxis("Horizontal", 1);
		Host.RunSeconds(2);
		float rate = smoke.emission.rateOverTimeMultiplier;
		Assert.True(rate > 1);
		Assert.True(smoke.emission.enabled);
		// A 500 sideways jump stops emission within 0.3 s, and emission resumes within the next
		// 0.3 s.
		car.tf.position += new Vector3(500, 0, 0);
		Host.RunSeconds(0.3f);
		Assert.False(smoke.emission.enabled);
		Host.RunSeconds(0.3f);
		Assert.True(smoke.emission.enabled);

		rate = smoke.emission.rateOverTimeMultiplier;
		// Lifted 100 and made kinematic, the car's smoke rate over 3 s falls to between 1 and 30
		// percent of its earlier value.
		car.tf.position += new Vector3(0, 100, 0);
		car.rb.isKinematic = true;
		Host.RunSeconds(3);
		Assert.InRange(smoke.emission.rateOverTimeMultiplier, 0.01f * rate, 0.3f * rate);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheClientJetStartsOnItsCarrierPinnedUntilItLeavesTheRunway() {
		planetMap(PlanetScenes.jetCarNum, PlayMode.Defend);
		mgCar jet = client();
		AircraftCarrier carrier = jet.jetParams.aircraftCarrier;
		Transform spawn = carrier.transform.root.Find("spawnPos");
		Assert.Equal(TeamName.Red, carrier.teamName);
		// In Defend mode the jet spawns on the red carrier within 2 of its spawnPos, on the
		// runway, with 0.3 s trails.
		Assert.True(jet.jetParams.isOnRunway);
		Assert.Equal(0.3f, jet.jetParams.trailRenderers[0].time);
		Assert.True(Vector3.Distance(spawn.position, jet.tf.position) < 2);
		ParticleSystem smoke = jet.GetComponentInChildren<ParticleSystem>();

		// On the runway, throttle moves the jet forward but steering leaves its rotation at the
		// spawn's, and the smoke rate is held at 0.0001.
		Input.SetAxis("Vertical", 1);
		Input.SetAxis("Horizontal", 1);
		Host.RunSeconds(1);
		Assert.True(jet.tf.position.z > spawn.position.z + 5);
		Assert.Equal(spawn.rotation, jet.tf.rotation);
		Assert.Equal(0.0001f, smoke.emission.rateOverTimeMultiplier);

		// Leaving the runway may take up to 1500 frames; after that, steering changes the
		// rotation.
		Assert.True(Host.RunUntil(() => !jet.jetParams.isOnRunway, 1500));
		Host.RunSeconds(0.5f);
		Assert.False(jet.jetParams.isOnRunway);
		Assert.NotEqual(spawn.rotation, jet.tf.rotation);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheChosenJetStartsPinnedOnItsCarrierTakesOffAndClimbsWithTheCockpitViewOnC() {
		mgCar jet = carrierMap("Jet");
		Transform spawn = GameObject.Find("CarrierRed").transform.Find("spawnPos");
		Assert.Equal(CarType.Jet, jet.carType);
		Assert.True(jet.jetParams.isOnRunway);
		Assert.True(Vector3.Distance(spawn.position, jet.tf.position) < 2);
		Input.SetAxis("Vertical", 1);
		Input.SetAxis("Horizontal", 1);
		Host.RunSeconds(1);
		Assert.Equal(spawn.rotation, jet.tf.rotation);
		// With steering released, the jet must leave the runway within 1000 frames and then gain
		// more than 10 height in 5 s.
		Input.SetAxis("Horizontal", 0);
		Assert.True(Host.RunUntil(() => !jet.jetParams.isOnRunway, 1000));
		float y = jet.tf.position.y;
		Host.RunSeconds(5);
		Assert.True(jet.tf.position.y > y + 10);
		// the bots' jets, from the blue carrier, dodge the ground their rays meet ahead by climbing
		Assert.Equal(2, BotManager.s.bots.Count);
		foreach (Player bot in BotManager.s.bots) {
			Assert.Equal(CarType.Jet, bot.drivingCar.carType);
			Assert.True(bot.drivingCar.tf.position.y > 50);
		}

		// C switches to the cockpit view, placing the main camera exactly at cockpitCamPos; the
		// static flag is reset afterwards so later tests start in the normal view.
		Input.PressKey(KeyCode.C);
		Host.Frame();
		Assert.True(CarCam.viewModeCockpit);
		Assert.Equal(jet.cockpitCamPos.position, Camera.main.transform.position);
		CarCam.viewModeCockpit = false;
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheScreenShowsTheJetsHeightRiseAfterTakeOffAndItsCockpitViewOnC() {
		mgCar jet = carrierMap("Jet");
		Session s = new Session();
		// Before take-off the screen's jet line reads height 2 m with the cockpit view off.
		Assert.Contains("  jet: height 2 m, cockpit view off", shown(s, "axis Vertical 1"));
		Assert.True(Host.RunUntil(() => !jet.jetParams.isOnRunway, 1000));
		string[] lines = shown(s, "seconds 5");
		Assert.True(jet.altitude > 12);
		Assert.Contains(line(jet, "off"), lines);
		lines = shown(s, "press C");
		Assert.Contains(line(jet, "on"), lines);
		lines = shown(s, "press C");
		Assert.Contains(line(jet, "off"), lines);
	}

	/// <summary>
	/// Altitude is rounded to a whole metre as the screen line shows it, e.g. 12.6 becomes 13.
	/// </summary>
	static string line(mgCar jet, string view) { return "  jet: height " + Mathf.RoundToInt(jet.altitude) + " m, cockpit view " + view; }

	[Fact]
	public void AJetChosenForAMapWithoutJetsGivesWayToTheFirstCar() {
		Game.isSinglePlayer = true;
		Game.chosenCarNum = PlanetScenes.jetCarNum;
		Host.Build(() => SharedScene.buildRaceMap());
		Host.RunFrames(2);
		// The race map has no jet, so the first car, typeNum 1, is spawned, while the stored
		// choice keeps the jet's number.
		Assert.Equal(1, client().typeNum);
		Assert.Equal(PlanetScenes.jetCarNum, Game.chosenCarNum);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void MinionsOnTheCarriersMapChaseTheClientAndSayOuchWhenTheyBumpIntoItsCar() {
		// Static state left by earlier tests is reset: the minion counter and, through reflection,
		// the private ouch time, so an earlier value can't mute this test.
		Minion.cID = 1;
		typeof(Minion).GetField("lastOuchClipTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0f);
		mgCar car = carrierMap("Car1");
		Minion[] minions = Object.FindObjectsOfType<Minion>();
		Assert.Equal(3, minions.Length);
		Minion ahead = null;
		// The minion within 1 of the car on x is lined up with it and must target the client
		// player's transform.
		foreach (Minion m in minions) if (Mathf.Abs(m.tf.position.x - car.tf.position.x) < 1) ahead = m;
		Assert.Equal(car.player.tf, ahead.GetComponent<PlayerEntity>().targetTF);
		float start = Vector3.Distance(ahead.tf.position, car.tf.position);
		// Its first one-shot sound marks the bump and must come within 500 frames, by which time
		// it is closer than both 5 and its start distance.
		Assert.True(Host.RunUntil(() => ahead.GetComponent<AudioSource>().lastOneShot != null, 500));
		Assert.True(Vector3.Distance(ahead.tf.position, car.tf.position) < Mathf.Min(5, start));
		Host.RunSeconds(2);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void MinionsStillComeOnTheThirdLoadOfTheCarriersMap() {
		Minion.cID = 1;
		carrierMap("Car1");
		// The map is loaded twice more, with two frames each, so the minions found come from the
		// third load.
		for (int i = 0; i < 2; i++) {
			SceneManager.LoadScene(PlanetScenes.planetMapName);
			Host.RunFrames(2);
		}
		Minion[] minions = Object.FindObjectsOfType<Minion>();
		Assert.Equal(3, minions.Length);
		float[] z = System.Array.ConvertAll(minions, m => m.tf.position.z);
		Host.RunSeconds(2);
		// Every minion must move more than 1 forward in z within two seconds.
		for (int i = 0; i < minions.Length; i++) Assert.True(minions[i].tf.position.z > z[i] + 1);
	}

	[Fact]
	public void MinionsComeToTheJetOnItsCarrierAndItsShotsHurtThem() {
		mgCar jet = carrierMap("Jet");
		Minion m = System.Array.Find(Object.FindObjectsOfType<Minion>(), x => Mathf.Abs(x.tf.position.x - jet.tf.position.x) < 1);
		// Once the lined-up minion is within 5, the fire button is held and the mouse is re-aimed
		// each frame at a point 0.4 above it until its health drops.
		Assert.True(Host.RunUntil(() => Vector3.Distance(m.tf.position, jet.tf.position) < 5, 500));
		Input.SetMouseButton(0, true);
		Assert.True(Host.RunUntil(() => {
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(m.tf.position + Vector3.up * 0.4f));
			return m.GetComponent<PlayerEntity>().health < 100;
		}, 500));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void PlanetPullsRegisteredBodiesAndTheAtmosphereSlowsThem() {
		planetMap(1, PlayMode.Race);
		mgCar car = client();
		mgPlanet planet = Game.s.planet;
		car.tf.position = new Vector3(0, 500, 0);
		car.rb.velocity = Vector3.zero;
		Host.RunFrames(10);
		// Surface pull is 6.67408 × mass / radius²; a body at rest gains (pull + 9.81) × 0.2
		// downward over 10 frames of 0.02 s, within 0.05 above that value.
		float surfaceAccel = 6.67408f * planet.mass / planet.radius / planet.radius;
		Assert.InRange(car.rb.velocity.y, -(surfaceAccel + 9.81f) * 0.2f, -(surfaceAccel + 9.81f) * 0.2f + 0.05f);
		// At height 500 the atmosphere friction is 0; at height 100 it is 0.5.
		Assert.Equal(0f, planet.playerFrict);

		car.tf.position = new Vector3(0, 100, 0);
		Host.RunFrames(2);
		Assert.Equal(0.5f, planet.playerFrict, 2);

		Rigidbody ball = Object.FindObjectOfType<mgNetBall>().GetComponent<Rigidbody>();
		ball.position = planet.transform.position + new Vector3(0, planet.radius / 2, 0);
		ball.velocity = Vector3.zero;
		// A ball registered twice must still be pulled once: at half the radius it gets half the
		// surface pull for one 0.02 s step, scaled by 0.99, plus 9.81 × 0.02 from Unity's gravity.
		planet.addRigidbody(ball);
		planet.addRigidbody(ball);
		Host.RunFrames(1);
		Assert.Equal(-surfaceAccel / 2 * 0.02f * 0.99f - 9.81f * 0.02f, ball.velocity.y, 3);

		GameObject zone = new GameObject("GravZone");
		// A grav zone rotated −90° about z turns the pull from −y to −x, and the expected range no
		// longer includes the 9.81 term.
		zone.transform.rotation = Quaternion.Euler(0, 0, -90);
		car.inGravZone = zone.transform;
		car.tf.position = new Vector3(0, 500, 0);
		car.rb.velocity = Vector3.zero;
		Host.RunFrames(10);
		Assert.InRange(car.rb.velocity.x, -surfaceAccel * 0.2f, -surfaceAccel * 0.2f + 0.05f);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ThePlanetRollsUnderThePlayer() {
		planetMap(1, PlayMode.Race);
		mgPlanet planet = Game.s.planet;
		planet.rotateUnderPlayer = true;
		Host.RunFrames(2);
		Vector3 start = planet.transform.position;
		// After the car moves 2000 along x, the planet follows by 2000 and turns by 2000 / 20000
		// rad, about 5.73 degrees.
		client().tf.position += new Vector3(2000, 0, 0);
		Host.RunFrames(3);
		Assert.Equal(2000f, planet.transform.position.x - start.x, 1);
		Assert.Equal(2000f / 20000f * Mathf.Rad2Deg, Quaternion.Angle(Quaternion.identity, planet.transform.rotation), 1);
	}

	[Fact]
	public void MinionsChaseTheClientAsEnemyBotsAndSayOuch() {
		planetMap(1, PlayMode.Race);
		Minion.cID = 1;
		typeof(Minion).GetField("lastOuchClipTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0f);
		GameObject prefab = PlanetScenes.minionPrefab();
		Vector3 far = client().tf.position + new Vector3(0, 0, -50);
		Minion first = Object.Instantiate(prefab, far, Quaternion.identity).GetComponent<Minion>();
		Minion second = Object.Instantiate(prefab, far + Vector3.right * 5, Quaternion.identity).GetComponent<Minion>();
		// The third minion, 3 behind the client with gravity off, must keep a zero z velocity,
		// while the far first one gains 2 × 8 × 2.5 × 0.02 = 0.8 over four frames.
		Minion near = Object.Instantiate(prefab, client().tf.position + new Vector3(0, 0, -3), Quaternion.identity).GetComponent<Minion>();
		near.rb.useGravity = false;
		Host.RunFrames(1);
		Player bot = first.GetComponent<Player>();
		// With cID reset to 1, the first spawned minion is a blue bot named Minion 2 that targets
		// the client with speed 8; the second gets speed 7.
		Assert.True(bot.isBot);
		Assert.Equal("blue", bot.teamName);
		Assert.Equal("Minion 2", bot.nickname);
		Assert.Equal(Game.s.client.transform, first.GetComponent<PlayerEntity>().targetTF);
		Assert.Equal(8f, first.speed);
		Assert.Equal(7f, second.speed);

		float v = first.rb.velocity.z;
		Host.RunFrames(4);
		Assert.Equal(v + 2 * 8f * 2.5f * 0.02f, first.rb.velocity.z, 2);
		Assert.Equal(0f, near.rb.velocity.z);

		AudioSource voice = first.GetComponent<AudioSource>();
		HashSet<AudioClip> said = new HashSet<AudioClip>();
		Host.RunSeconds(0.2f);
		// Forty ouches 0.22 s apart from the first minion must use exactly three distinct clips at
		// pitches from 0.8 to 1.6, while the second minion, asked right after each one, plays
		// nothing.
		for (int i = 0; i < 40; i++) {
			first.gameObject.SendMessage("sayOuch");
			said.Add(voice.lastOneShot);
			float pitch = voice.pitch;
			Assert.InRange(pitch, 0.8f, 1.6f);
			second.gameObject.SendMessage("sayOuch");
			Assert.Null(second.GetComponent<AudioSource>().lastOneShot);
			Host.RunSeconds(0.22f);
		}
		Assert.Equal(3, said.Count);
		Assert.Empty(Host.exceptions);
	}

	// The planet map online, hosted by the client, run for some frames; its net ball.
	static mgNetBall onlinePlanetBall(int frames) {
		// Online, with the client hosting a named room; the remaining choices mirror planetMap.
		Game.isSinglePlayer = false;
		MainMenu.pIsHost = true;
		MainMenu.chosenRoomName = "Planet room";
		Game.playMode = PlayMode.Race;
		Game.chosenPhase = Game.kPhaseFreeRoam;
		Game.chosenCarNum = 1;
		Host.Build(() => { PlanetScenes.buildPlanetMap(); });
		Host.RunFrames(frames);
		return Object.FindObjectOfType<mgNetBall>();
	}

	[Fact]
	public void ANetBallGoesToWhoeverTouchesOrShootsItAtMostEveryTenSteps() {
		mgNetBall ball = onlinePlanetBall(2);
		PhotonView view = ball.GetComponent<PhotonView>();
		Rigidbody rb = ball.GetComponent<Rigidbody>();
		int me = PhotonNetwork.player.ID;
		// Ownership is handed to another id, me + 1; throttle runs until the ball wakes, and three
		// frames later the ball still belongs to that id.
		view.TransferOwnership(me + 1);
		Input.SetAxis("Vertical", 1);
		Assert.True(Host.RunUntil(() => !rb.IsSleeping(), 300));
		Host.RunFrames(3);
		Assert.Equal(me + 1, view.ownerId);

		// On foot the client's own capsule touches it.
		mgCar car = Game.s.client.drivingCar;
		// Ejected and placed 1.2 behind the ball, the player's capsule must take ownership within
		// 3 frames.
		car.ejectPlayer();
		car.tf.position = ball.transform.position + Vector3.back * 1.2f;
		Assert.True(Host.RunUntil(() => view.ownerId == me, 3));

		view.TransferOwnership(me + 1);
		mgProjectile shot = new GameObject("Shot").AddComponent<mgProjectile>();
		shot.player = Game.s.client;
		// A shot right after a transfer leaves the owner unchanged; after 10 frames the same shot
		// takes the ball.
		ball.hit(shot);
		Assert.Equal(me + 1, view.ownerId);
		Host.RunFrames(10);
		ball.hit(shot);
		Assert.Equal(me, view.ownerId);

		// In single-player mode a shot after 11 frames no longer takes ownership; exceptions may
		// occur, but none from mgNetBall.
		Game.isSinglePlayer = true;
		view.TransferOwnership(me + 1);
		Host.RunFrames(11);
		ball.hit(shot);
		Assert.Equal(me + 1, view.ownerId);
		foreach (System.Exception e in Host.exceptions) Assert.DoesNotContain("mgNetBall", e.StackTrace);
	}

	[Fact]
	public void TheRoomsNetBallIsTakenByTheClientsShot() {
		mgNetBall ball = onlinePlanetBall(20);
		PhotonView view = ball.GetComponent<PhotonView>();
		// After 20 frames the room's ball has owner 0; aiming the mouse at it with the button held
		// must hand it to the local player within 100 frames.
		Assert.Equal(0, view.ownerId);
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(ball.transform.position));
		Input.SetMouseButton(0, true);
		Assert.True(Host.RunUntil(() => view.ownerId == PhotonNetwork.player.ID, 100));
		Input.SetMouseButton(0, false);
	}
}
