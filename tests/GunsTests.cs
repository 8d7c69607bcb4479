/*
 * Checks guns, aiming, the chase camera, shooting bots and cheat reports by running the engine
 * frame by frame. startRace sets the game's static settings, builds the scene through Host.Build
 * and steps until the race is on, leaving the manager, the game and the client's car in fields.
 * shotsDuring and shotsOf find projectiles by scanning the scene, and the online tests read the
 * reports a game server received. Dispose runs after each test and writes back the settings the
 * tests change.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;
using Zalritor;

// The race map (SharedScene) with the cars armed (GunsScenes), run by the frame loop until the race is on.
public class GunsTests : EngineTest, IDisposable {
	/// <summary>
	/// Set by startRace; tests that build their own scene leave them null.
	/// </summary>
	GameManagerRace gm;
	Game g;
	mgCar car;
	/// <summary>
	/// Read when the test object is made, before the test changes them, so Dispose can restore the
	/// starting values.
	/// </summary>
	string serverURL = phpLogin.serverURL;
	bool pIsHost = MainMenu.pIsHost, isSinglePlayer = Game.isSinglePlayer;

	// No script threw; the game's settings these tests change go back as they were.
	public void Dispose() {
		// Checked before anything is restored: a script exception in any frame fails the test even
		// if its asserts passed.
		Assert.Empty(Host.exceptions);
		Game.isSinglePlayer = isSinglePlayer;
		Game.arenaMode = ArenaMode.None;
		Game.chosenPhase = 1;
		Game.optionsMenuVisible = false;
		CarCam.viewModeAimed = CarCam.viewModeCockpit = false;
		phpLogin.serverURL = serverURL;
		phpLogin.formLogin = phpLogin.formNickname = string.Empty;
		MainMenu.pIsHost = pIsHost;
	}

	/// <summary>
	/// Every setting the race reads is set before the build, an online start clearing
	/// isSinglePlayer. The callback runs after the race map exists, so prefab changes and extra
	/// objects are in place before the game starts; totalBots 0 leaves only bots a test spawns.
	/// </summary>
	void startRace(bool online = false, Action build = null) {
		Game.isSinglePlayer = !online;
		Game.playMode = PlayMode.Race;
		Game.arenaMode = ArenaMode.None;
		Game.chosenPhase = 1;
		Game.chosenCarNum = 1;
		Game.optionsMenuVisible = false;
		CarCam.viewModeAimed = false;
		CarCam.viewModeCockpit = false;
		MainMenu.pIsHost = true;
		MainMenu.chosenRoomName = "guns";
		// An 800 by 600 screen puts its centre at (400,300), the mouse position several tests aim
		// with.
		Screen.Set(800, 600);
		Host.Build(() => {
			gm = SharedScene.buildRaceMap();
			gm.botManager.totalBots = 0;
			if (build != null) build();
		});
		g = Game.s;
		Assert.True(Host.RunUntil(() => g.gameState == GameState.Racing, 1000));
		car = g.client.drivingCar;
	}

	/// <summary>
	/// One projectile as first seen; launch is its velocity minus its shooter's, so the shooter's
	/// own motion drops out and only the firing direction remains.
	/// </summary>
	class Shot {
		public float time;
		public Vector3 from;
		public Vector3 launch;
	}

	// Every shot fired while the frame loop runs for secs.
	List<Shot> shotsDuring(float secs) {
		// Projectiles already present start as seen, so only shots fired in this window count; the
		// frame count is secs over deltaTime, rounded.
		List<Shot> shots = new List<Shot>();
		HashSet<mgProjectile> seen = new HashSet<mgProjectile>(Host.AllComponents<mgProjectile>());
		for (int i = 0; i < Mathf.RoundToInt(secs / Host.deltaTime); i++) {
			Host.Frame();
			foreach (mgProjectile p in Host.AllComponents<mgProjectile>()) {
				if (seen.Add(p)) shots.Add(new Shot { time = Time.time, from = p.transform.position,
					launch = p.GetComponent<Rigidbody>().velocity - p.player.curEntity.rb.velocity });
			}
		}
		return shots;
	}

	/// <summary>
	/// The spawn faces -z; one frame lets the bot's components start before use.
	/// </summary>
	Player spawnBot(Vector3 pos) {
		GameObject spawn = new GameObject("BotSpawn");
		spawn.transform.position = pos;
		spawn.transform.rotation = Quaternion.LookRotation(Vector3.back);
		Player bot = gm.botManager.spawnBot(1, "blue", spawn.transform);
		Host.Frame();
		return bot;
	}

	// A shot leaves on the first frame its delay has passed.
	static void assertOneFrameFrom(float delay, float gap) {
		// The 0.001 slack covers float rounding: for a delay of 0.26 the gap must lie between
		// 0.259 and 0.261 plus one frame.
		Assert.InRange(gap, delay - 0.001f, delay + Host.deltaTime + 0.001f);
	}

	[Fact]
	public void ClientGunFiresAlongTheMouseRayAtTheRechargedRateWhileTheLeftButtonIsHeld() {
		startRace();
		car.rechargeUpgrade = 10;
		g.rechargeGunUpgradeInfluence = 2;
		Input.SetMousePosition(new Vector3(400, 200, 0));
		Input.SetMouseButton(0, true);
		List<Shot> shots = shotsDuring(1);
		Input.SetMouseButton(0, false);

		// With this upgrade and influence shots are 0.26 s apart; three such gaps fit in one
		// second, so four shots.
		Assert.Equal(4, shots.Count);
		assertOneFrameFrom(0.26f, shots[1].time - shots[0].time);
		mgGun gun = car.gun;
		Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		// A near-zero cross product puts aimPos on the mouse ray's line; the last shot leaves
		// towards it and the gun has turned to within 10°.
		Assert.True(Vector3.Cross(mouseRay.direction, gun.aimPos - mouseRay.origin).magnitude < 0.01f);
		Assert.True(Vector3.Angle(shots[3].launch, gun.aimPos - shots[3].from) < 0.1f);
		Assert.True(Vector3.Angle(gun.tf.forward, gun.aimPos - gun.tf.position) < 10);
		Assert.Empty(shotsDuring(1));
	}

	[Fact]
	public void GunWaitsAtLeastATenthOfASecondAndNotAtAllWhileTheClientIsFrozen() {
		startRace();
		// A base delay of 0.05 still spaces shots a tenth of a second apart.
		car.baseShootDelay = 0.05f;
		Input.SetMouseButton(0, true);
		List<Shot> shots = shotsDuring(0.5f);
		assertOneFrameFrom(0.1f, shots[2].time - shots[1].time);

		// Frozen, the held button fires nothing; unfrozen, shots return within 0.2 s without
		// pressing again.
		car.startFreezeMode();
		Assert.Empty(shotsDuring(0.5f));
		car.stopFreezeMode();
		Assert.NotEmpty(shotsDuring(0.2f));
	}

	[Fact]
	public void TankAimsAtItsForwardDistanceAlongTheMouseRayAndItsTurretRecoilsOnEachShot() {
		// The tank change is made to the car prefab inside the build callback, before the game
		// starts.
		startRace(false, () => GunsScenes.makeTank(gm.carPrefabs[0]));
		Transform barrel = car.gun.GetComponent<GunTurret>().recoilTF;
		Vector3 rest = barrel.localPosition;
		Input.SetMouseButton(0, true);
		Assert.Single(shotsDuring(0.1f));
		Input.SetMouseButton(0, false);
		Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		// For the tank the aim point lies exactly tankAimForwardDist along the mouse ray.
		Assert.True(Vector3.Distance(mouseRay.GetPoint(car.gun.tankAimForwardDist), car.gun.aimPos) < 0.01f);
		// The shot pushes the barrel back along local z by more than 0.01; within a second it is
		// back at rest to two decimals.
		Assert.True(barrel.localPosition.z < rest.z - 0.01f);
		Host.RunSeconds(1);
		Assert.Equal(rest.z, barrel.localPosition.z, 2);
		Assert.True(Vector3.Angle(car.gun.tf.forward, car.gun.aimPos - car.gun.tf.position) < 10);
	}

	[Fact]
	public void RightButtonPansTheAimAndTheAimedViewWhileHeld() {
		startRace();
		mgGun gun = car.gun;
		Camera cam = Camera.main;
		Input.SetMouseButton(1, true);
		Host.Frame();
		Assert.True(gun.isPanning && CarCam.viewModeAimed);
		Input.SetAxis("Mouse X", -1);
		// Ten frames at Mouse X -1 turn the aim, and twenty more at 0 show the turn holds: the aim
		// stays over 10° from the car's forward.
		Host.RunFrames(10);
		Input.SetAxis("Mouse X", 0);
		Host.RunFrames(20);
		Vector3 aimDir = (gun.aimPos - gun.tf.position).normalized;
		Assert.True(Vector3.Angle(car.tf.forward, aimDir) > 10);
		// The aimed view narrows the field to 40 and places the camera aimedModeHeight up and
		// aimedModeDist back along the gun's own axes.
		Assert.Equal(40, cam.fieldOfView);
		Assert.True(Vector3.Distance(gun.tf.position + gun.tf.up * car.carCam.aimedModeHeight - gun.tf.forward * car.carCam.aimedModeDist, cam.transform.position) < 0.01f);

		Input.SetMouseButton(1, false);
		Host.RunFrames(2);
		Assert.False(gun.isPanning || CarCam.viewModeAimed);
		Assert.NotEqual(40, cam.fieldOfView);
	}

	[Fact]
	public void OnlineTheAimIsSentAndTheOtherCopyReplaysTheShot() {
		startRace(true);
		Input.SetMousePosition(new Vector3(400, 250, 0));
		Input.SetMouseButton(0, true);
		List<Shot> shots = shotsDuring(0.1f);
		Input.SetMouseButton(0, false);
		Assert.Single(shots);
		// The aim point travels as the first argument of RPCshowFire, and it is where the local
		// shot flew.
		KeyValuePair<string, object[]> sent = PhotonView.sentToOthers.Find(r => r.Key == "RPCshowFire");
		Vector3 aim = (Vector3)sent.Value[0];
		Assert.True(Vector3.Angle(shots[0].launch, aim - shots[0].from) < 0.1f);

		GameObject remoteObj = new GameObject("Remote");
		remoteObj.transform.position = new Vector3(20, 0, 0);
		remoteObj.AddComponent<PhotonView>();
		remoteObj.AddComponent<mgNetPlayer>();
		Player remote = remoteObj.AddComponent<Player>();
		// A bare remote copy: a Player given init(false, 7, 7) beside PhotonView and mgNetPlayer,
		// with one frame to start.
		remote.init(false, 7, 7);
		Host.Frame();
		remoteObj.SendMessage("RPCshowFire", aim, SendMessageOptions.RequireReceiver);
		// Two calls in one frame give two projectiles, so replays are not held back by the fire
		// delay; each heads for the sent aim.
		remoteObj.SendMessage("RPCshowFire", aim, SendMessageOptions.RequireReceiver);
		List<mgProjectile> replayed = Host.AllComponents<mgProjectile>().FindAll(p => p.player == remote);
		Assert.Equal(2, replayed.Count);
		Vector3 dir = replayed[0].GetComponent<Rigidbody>().velocity - remote.curEntity.rb.velocity;
		Assert.True(Vector3.Angle(dir, aim - replayed[0].transform.position) < 0.1f);
	}

	[Fact]
	public void MenuButtonTogglesTheOptionsMenuAndTheGunRestsWhileItIsOpen() {
		startRace();
		// The left button stays held throughout; only the menu stops and restarts fire, each click
		// acting on the next frame.
		Input.SetMouseButton(0, true);
		GUI.Click("MENU");
		Host.Frame();
		Assert.True(Game.optionsMenuVisible);
		Assert.Empty(shotsDuring(0.5f));
		GUI.Click("MENU");
		Host.Frame();
		Assert.False(Game.optionsMenuVisible);
		Assert.NotEmpty(shotsDuring(0.5f));
	}

	List<mgProjectile> shotsOf(Player p) {
		return Host.AllComponents<mgProjectile>().FindAll(s => s.player == p);
	}

	[Fact]
	public void TrackingBotFiresAtTheClientLeadingItsMotionButNeverWhileItIsSpawnProtected() {
		startRace();
		// A second of driving gives the client a velocity for the bot to lead.
		Input.SetAxis("Vertical", 1);
		Host.RunSeconds(1);
		Player bot = spawnBot(car.tf.position + new Vector3(0, 0, 80));
		mgCar botCar = bot.drivingCar;
		// Frozen, the bot stays 80 ahead, and with badAim at 0 its aim point can be compared
		// exactly.
		botCar.isRaceBot = false;
		botCar.startFreezeMode();
		botCar.botBrain.badAim = 0;
		botCar.botBrain.intendTargetClient(50);
		Assert.True(Host.RunUntil(() => shotsOf(bot).Count > 0, 200));

		mgGun gun = botCar.gun;
		Transform client = g.client.tf;
		float dist = Vector3.Distance(gun.tf.position, client.position);
		// The lead adds a thousandth of velocity times distance plus forward times distance, one
		// unit up: at distance 80 and forward speed 10 it sits (800 + 80) × 0.001 = 0.88 ahead.
		Vector3 lead = client.position + (car.rb.velocity * dist + client.forward * dist) * 0.001f;
		lead.y = client.position.y + 1;
		Assert.True(Vector3.Distance(lead, gun.aimPos) < 0.01f);

		Input.SetAxis("Vertical", 0);
		// After the client dies and respawns, the bot fires nothing until 0.2 s before spawn
		// protection ends, then fires again.
		car.addHealth(-100, PlayerEntity.InjuryCause.None);
		Assert.True(Host.RunUntil(() => g.client.isActive, 500));
		Host.Frame();
		int shots = shotsOf(bot).Count;
		Host.RunSeconds(g.spawnProtectionSecs - 0.2f);
		Assert.Equal(shots, shotsOf(bot).Count);
		Assert.True(Host.RunUntil(() => shotsOf(bot).Count > shots, 200));
	}

	[Fact]
	public void RaceBotFiresWhenDamagedOrMoreThanFivePointsBehindButNotTenOrMore() {
		startRace();
		Player bot = spawnBot(car.tf.position + new Vector3(6, 0, 0));
		mgCar botCar = bot.drivingCar;
		botCar.botBrain.intendTargetClient();
		botCar.startFreezeMode();
		// A fixed seed makes any random choice the bot makes repeat from run to run.
		UnityEngine.Random.InitState(3);
		// Each case sets how many path points the client leads: 3 at full health holds fire, 3 at
		// 20 health fires, 7 at full health fires, 12 at 20 health holds fire despite the damage.
		int[] gaps = {3, 3, 7, 12};
		float[] healths = {100, 20, 100, 20};
		bool[] fires = {false, true, true, false};
		for (int i = 0; i < gaps.Length; i++) {
			car.curPathNum = botCar.curPathNum + gaps[i];
			botCar.health = healths[i];
			HashSet<mgProjectile> shots = new HashSet<mgProjectile>(shotsOf(bot));
			// Each case waits up to 100 steps for a projectile absent when it began.
			Assert.Equal(fires[i], Host.RunUntil(() => shotsOf(bot).Exists(s => !shots.Contains(s)), 100));
		}
	}

	[Fact]
	public void ChaseCameraFollowsFromBehindWidensWithSpeedAndPointsTheArrowAtTheNextGoal() {
		startRace();
		Transform cam = Camera.main.transform;
		Transform arrow = cam.Find("arrowPointer");
		Input.SetAxis("Vertical", 1);
		// After three seconds the camera is over one unit behind along the car's forward, over
		// three above, and within 30° of its heading.
		Host.RunSeconds(3);
		Vector3 back = cam.position - car.tf.position;
		Assert.True(Vector3.Dot(back, car.tf.forward) < -1 && back.y > 3);
		Assert.True(Vector3.Angle(cam.forward, car.tf.forward) < 30);
		Assert.True(car.relativeVelocity.z > 5);
		// The field widens linearly with forward speed: with fovSensitivity 0.5, speed 10 gives
		// 65.
		Assert.Equal(60 + car.relativeVelocity.z * car.carCam.fovSensitivity, Camera.main.fieldOfView, 3);
		Assert.True(arrow.gameObject.activeSelf);
		Assert.True(Vector3.Angle(arrow.forward, g.paths.points[car.goalPathNum].position - arrow.position) < 10);

		GameObject boss = new GameObject("Boss");
		boss.transform.position = new Vector3(-300, 0, 0);
		// In the kill-boss phase with bossT set, the arrow turns from the goal to the boss.
		Game.chosenPhase = Game.kPhaseKillBoss;
		car.carCam.bossT = boss.transform;
		Host.RunSeconds(1);
		Assert.True(Vector3.Angle(arrow.forward, boss.transform.position - arrow.position) < 5);
	}

	[Fact]
	public void AfterAFlagCaptureTheArrowSeeksTheFlagAndResultsHoldTheCameraOnTheWinningBase() {
		Flag flag = null;
		// The callback gives the game a red base at (100,0,100), both flags with the blue one at
		// (-200,0,50), and an eventCam camera under the main camera.
		startRace(false, () => {
			Game game = UnityEngine.Object.FindObjectOfType<Game>();
			new GameObject("GameData").AddComponent<GameData>();
			game.baseRed = new GameObject("BaseTeam-red");
			game.baseRed.transform.position = new Vector3(100, 0, 100);
			game.flagRed = new GameObject("FlagRed").AddComponent<Flag>();
			flag = game.flagBlue = new GameObject("FlagBlue").AddComponent<Flag>();
			flag.transform.position = new Vector3(-200, 0, 50);
			GameObject eventCam = new GameObject("eventCam");
			eventCam.transform.SetParent(GameObject.Find("Main Camera").transform, false);
			eventCam.AddComponent<Camera>();
		});
		Game.arenaMode = ArenaMode.CaptureTheFlag;
		g.winningTeam = "red";
		g.flagCaptured(car);
		Host.RunSeconds(2);
		Transform cam = Camera.main.transform, arrow = cam.Find("arrowPointer");
		// Two seconds after the capture the arrow seeks the blue flag and the event camera is on.
		Assert.True(Vector3.Angle(arrow.forward, flag.tf.position - arrow.position) < 5);
		Assert.True(cam.Find("eventCam").GetComponent<Camera>().enabled);
		// Results come 5.1 s after the capture; the camera then sits 300 from the base along
		// (-450,100,0), about (-292.9, 65.1, 0) off it, so near (-192.9, 65.1, 100), looking 75
		// above the base.
		Host.RunSeconds(3.1f);
		Assert.Equal(GameState.Results, g.gameState);
		Vector3 basePos = g.baseRed.transform.position;
		Assert.True(Vector3.Distance(basePos + new Vector3(-450, 100, 0).normalized * 300, cam.position) < 0.01f);
		Assert.True(Vector3.Angle(cam.forward, basePos + Vector3.up * 75 - cam.position) < 1);
	}

	[Fact]
	public void AFlagCaptureUnderACameraWithoutAnEventCameraStillEndsOnTheWinningBase() {
		// Without an event camera or red flag, and with the base at the origin, the camera still
		// ends about (-292.9, 65.1, 0) from it.
		startRace(false, () => {
			new GameObject("GameData").AddComponent<GameData>();
			Game game = UnityEngine.Object.FindObjectOfType<Game>();
			game.baseRed = new GameObject("BaseTeam-red");
			game.flagBlue = new GameObject("FlagBlue").AddComponent<Flag>();
		});
		Game.arenaMode = ArenaMode.CaptureTheFlag;
		g.winningTeam = "red";
		g.flagCaptured(car);
		Host.RunSeconds(5.1f);
		Assert.Equal(GameState.Results, g.gameState);
		Assert.True(Vector3.Distance(new Vector3(-450, 100, 0).normalized * 300, Camera.main.transform.position) < 0.01f);
	}

	// The client in a vehicle that is not a car, and a soldier of the client's: each gun fires where the mouse points.
	[Fact]
	public void GunsOfAVehicleThatIsNotACarAndOfASoldierFireAtTheMouse() {
		// The client drives a Turret holding a gun from a car prefab, with a VehicleEntity but no
		// car, so drivingCar stays null.
		Game.isSinglePlayer = true;
		Screen.Set(800, 600);
		GameObject gun = SharedScene.carPrefab("Car", 1, 1000).transform.Find("Gun").gameObject;
		Host.Build(() => {
			SharedScene.buildGame();
			GameObject turret = Host.Prefab("Turret");
			turret.AddComponent<Rigidbody>();
			UnityEngine.Object.Instantiate(gun, Vector3.up, Quaternion.identity).transform.SetParent(turret.transform);
			turret.AddComponent<VehicleEntity>();
			new GameObject("GameManager").AddComponent<GameManager>().carPrefabs = new GameObject[] {turret};
		});
		UnityEngine.Object.FindObjectOfType<GameManager>().doStart();
		Assert.Null(Game.s.client.drivingCar);
		GameObject soldier = new GameObject("Soldier");
		soldier.transform.position = new Vector3(20, 0, 0);
		soldier.AddComponent<Rigidbody>();
		// The soldier belongs to the client; its rifle, another copy of the gun added after the
		// start, is initialised directly.
		soldier.AddComponent<mgSoldier>().player = Game.s.client;
		GameObject rifle = UnityEngine.Object.Instantiate(gun, soldier.transform.position, Quaternion.identity);
		rifle.transform.SetParent(soldier.transform);
		rifle.GetComponent<mgGun>().init();
		Input.SetMousePosition(new Vector3(400, 300, 0));
		Input.SetMouseButton(0, true);
		List<Shot> shots = shotsDuring(1);
		Input.SetMouseButton(0, false);
		// Shots past x 10 come from the soldier at x 20: 5 to 11 in a second against 1 to 3 from
		// the turret, all within 5° of the point 1000 along the centre ray.
		int fromSoldier = shots.FindAll(s => s.from.x > 10).Count;
		Assert.InRange(fromSoldier, 5, 11);
		Assert.InRange(shots.Count - fromSoldier, 1, 3);
		Vector3 aim = Camera.main.ScreenPointToRay(new Vector3(400, 300, 0)).GetPoint(1000);
		foreach (Shot s in shots) Assert.True(Vector3.Angle(s.launch, aim - s.from) < 5);
		Input.SetMouseButton(1, true);
		Host.RunFrames(2);
		Assert.True(rifle.GetComponent<mgGun>().isPanning);
		Input.SetMouseButton(1, false);
	}

	[Fact]
	public void CameraPullsBackWhileDeadSwitchesToWaterFogBelowTheWaterAndShakesOnShakeCam() {
		startRace();
		CarCam cc = car.carCam;
		Transform cam = Camera.main.transform;
		// One second after death the camera has pulled back by the death curve at deathCamSpeed
		// times deathCamDist; two seconds after respawn it is back.
		float dist = cc.dist;
		car.addHealth(-100, PlayerEntity.InjuryCause.None);
		Host.RunSeconds(1);
		Assert.Equal(dist + cc.deathCam.Evaluate(1 * cc.deathCamSpeed) * cc.deathCamDist, cc.dist, 1);
		Assert.True(Host.RunUntil(() => g.client.isActive, 500));
		Host.RunSeconds(2);
		Assert.Equal(dist, cc.dist);

		g.worldHasWater = true;
		// Water above the camera gives the underwater fog colour and end on the next frame; below,
		// fog is grey 0.5 from 0 to 300.
		g.waterY = cam.position.y + 20;
		Host.Frame();
		Assert.Equal(cc.underwaterFogColor, RenderSettings.fogColor);
		Assert.Equal(cc.underwaterFogEnd, RenderSettings.fogEndDistance);
		g.waterY = -100;
		Host.Frame();
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), RenderSettings.fogColor);
		Assert.Equal(300, RenderSettings.fogEndDistance);
		Assert.Equal(0, RenderSettings.fogStartDistance);

		// shakeCam(1) moves the camera over 0.3 from rest within 25 frames; two seconds later x is
		// back to two decimals.
		Vector3 rest = cam.position;
		cc.shakeCam(1);
		float most = 0;
		for (int i = 0; i < 25; i++) {
			Host.Frame();
			most = Mathf.Max(most, Vector3.Distance(rest, cam.position));
		}
		Assert.True(most > 0.3f);
		Host.RunSeconds(2);
		Assert.Equal(rest.x, cam.position.x, 2);
	}

	[Fact]
	public void CKeyInAJetSwitchesToTheCockpitViewAndBack() {
		startRace(false, () => GunsScenes.makeCockpitJet(gm.carPrefabs[0]));
		Camera cam = Camera.main;
		// Each press of C acts within two frames: the cockpit view shows the cockpit, moves the
		// camera to cockpitCamPos with near clip 2, and the second press restores carCam.nearClip.
		Input.PressKey(KeyCode.C);
		Host.RunFrames(2);
		Assert.True(CarCam.viewModeCockpit && car.cockpit.gameObject.activeSelf);
		Assert.Equal(2, cam.nearClipPlane);
		Assert.Equal(car.cockpitCamPos.position, cam.transform.position);
		Input.PressKey(KeyCode.C);
		Host.RunFrames(2);
		Assert.False(CarCam.viewModeCockpit || car.cockpit.gameObject.activeSelf);
		Assert.Equal(car.carCam.nearClip, cam.nearClipPlane);
	}

	[Fact]
	public void NoChaseCameraInTheGarage() {
		Host.Build(() => {
			SharedScene.buildGame().isInGarage = true;
			GameObject.Instantiate(SharedScene.carPrefab("Car", 1, 1000));
		});
		Host.Frame();
		Assert.Empty(Host.AllComponents<CarCam>());
	}

	[Fact]
	public void ShotsExplodeOnTheBotTheyHitThrowingEffectsAndDebrisAndItsDeathIsTheClientsKill() {
		startRace();
		Player bot = spawnBot(car.tf.position + new Vector3(0, 0, 20));
		// Kinematic, the bot is not pushed out of the line of fire; aim puts the mouse on its
		// screen position each step and reports whether an explosion exists.
		bot.drivingCar.rb.isKinematic = true;
		Func<bool> aim = () => {
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(bot.drivingCar.tf.position));
			return Host.AllComponents<Explosion>().Count > 0;
		};
		Input.SetMouseButton(0, true);
		Assert.True(Host.RunUntil(aim, 50));
		Input.SetMouseButton(0, false);
		Explosion ex = Host.AllComponents<Explosion>()[0];
		// One hit takes 10 scaled by armorCoef, 95 at 0.5; the next frame adds no damage and the
		// client stays at 100.
		Assert.Equal(100 - 10 * bot.curEntity.armorCoef, bot.curEntity.health);
		Host.Frame();

		Assert.Equal(100 - 10 * bot.curEntity.armorCoef, bot.curEntity.health, 2);
		Assert.Equal(100, car.health);
		// Debris is floor(2 × debriScale) SkidChunk pieces: 3 for a debriScale of 1.6.
		Assert.Same(ex.Sounds[0], AudioSource.lastClipAtPoint);
		Transform fx = ex.transform.GetChild(0);
		Assert.Equal(Vector3.one * ex.scaleFX, fx.localScale);
		Assert.NotNull(fx.GetComponent<InheritVelocity>());
		Assert.Equal(ex.gravityModifier, fx.GetComponent<ParticleSystem>().gravityModifier);
		Assert.Equal(ex.gravityModifier, fx.GetChild(0).GetComponent<ParticleSystem>().gravityModifier);
		int chunks = 0;
		foreach (Transform t in g.debriManager.transform) if (t.name == "SkidChunk") chunks++;
		Assert.Equal(Mathf.FloorToInt(2 * ex.debriScale), chunks);

		Input.SetMouseButton(0, true);
		// The kill goes to the client with XP equal to the kill notice's value; a second later its
		// name tag shows one kill at level 1.
		Assert.True(Host.RunUntil(() => aim() && !bot.isActive, 1000));
		Input.SetMouseButton(0, false);
		Assert.Equal(1, g.client.killsWon);
		Assert.True(g.client.xpEarned > 0 && gm.curInformKillTextureXP == g.client.xpEarned);
		Host.RunSeconds(1);
		Assert.Contains(g.client.nickname + "\nKills: 1  Lvl: 1", GUI.drawn);
	}

	void startOnline(Action build = null) {
		// The server is reset before the race, and this login and nickname are what the reports
		// must carry.
		phpLogin.serverURL = GameServer.Start();
		GameServer.Reset();
		phpLogin.formLogin = "ann";
		phpLogin.formNickname = "Ann";
		startRace(true, build);
	}

	void drive(float stepPerFrame, Func<bool> until) {
		// The car is moved by hand each frame; the 2 ms sleep lets wall-clock time pass, and
		// Time.time 30 ends the loop if the condition never holds.
		while (!until() && Time.time < 30) {
			car.tf.position += Vector3.forward * stepPerFrame;
			Thread.Sleep(2);
			Host.Frame();
		}
	}

	List<Dictionary<string, string>> reports(string type) {
		// Read under GameServer.sync, the lock around the server's report list.
		lock (GameServer.sync) return GameServer.reports.FindAll(r => r["type"] == type);
	}

	[Fact]
	public void HackOffReportsSpeedingAtItsTenSecondCheckOncePerNewTopSpeed() {
		startOnline();
		HackOff hack = g.client.GetComponent<HackOff>();
		// HackOff times its samples by the wall clock; here the engine runs about ten times faster.
		drive(0.05f, () => Time.time > 10.6f);
		Assert.False(hack.reported);
		drive(12, () => hack.reported);
		Assert.True(Host.RunUntil(() => reports("Speeding").Count > 0, 500));
		Dictionary<string, string> r = reports("Speeding")[0];
		Assert.True(hack.topAvgSpeed > hack.maxSpeed && hack.reported && g.client.reported);
		Assert.Equal("" + hack.topAvgSpeed, r["reportSpeed"]);
		Assert.Equal("ann", r["reportLogin"]);
		Assert.Equal("Ann", r["reportNickname"]);
		Assert.Equal("guns", r["room"]);
		// Eleven more seconds bring another check but no new top speed, so no second report.
		Host.RunSeconds(11);
		Assert.Single(reports("Speeding"));
	}

	[Fact]
	public void CheatingReportCarriesTheChatAndThanksOrApologisesByTheServersAnswer() {
		startOnline();
		HackOff hack = g.client.GetComponent<HackOff>();
		// Chat comes out newest first: "one " then "two " give "two one ".
		mgChat.Instance.AddMessage("one ");
		mgChat.Instance.AddMessage("two ");
		hack.sendReport("cheating");
		Assert.True(Host.RunUntil(() => Host.log.Contains("inform: Thank You!"), 500));
		Assert.Equal("two one ", reports("cheating")[0]["chat"]);

		// With the URL on a wrong path the same report fails and the failure notice is logged.
		phpLogin.serverURL = GameServer.url + "gone/";
		hack.sendReport("cheating");
		Assert.True(Host.RunUntil(() => Host.log.Contains("inform: ** OOPS: Report Failed! **"), 500));

		Player bot = spawnBot(new Vector3(10, 0, 0));
		// A HackOff added to a bot is gone after one frame.
		bot.gameObject.AddComponent<HackOff>();
		Host.Frame();
		Assert.Null(bot.GetComponent<HackOff>());
	}

	[Fact]
	public void DetectedSpeedHackPostsOneReportWithThePreviousLoginAndKeepsThisOne() {
		// A login stored under PL before the start reaches the report as previousLogin and is then
		// replaced; the callback puts a chat line in first.
		PlayerPrefs.SetString("PL", "bob");
		startOnline(() => UnityEngine.Object.FindObjectOfType<mgChat>().messages.Add("hi "));
		// Without realTime the frame loop outpaces the wall clock and the speed check files a
		// report; the last test runs in real time and expects none.
		Assert.True(Host.RunUntil(() => reports("SpeedHack").Count > 0, 1000));
		Dictionary<string, string> r = reports("SpeedHack")[0];
		Assert.Equal("bob", r["previousLogin"]);
		Assert.Equal("ann", PlayerPrefs.GetString("PL"));
		Assert.Equal("ann", r["login"]);
		Assert.Equal("Ann", r["nickname"]);
		Assert.Equal(phpLogin.getUpgradesTxt(), r["reportUpgrades"]);
		Assert.Equal("guns", r["room"]);
		Assert.Equal("hi ", r["chat"]);
		Host.RunSeconds(10);
		Assert.Single(reports("SpeedHack"));
	}

	[Fact]
	public void TheExamplesMouseCommandsFireAtABotAndPanTheAim() {
		startRace();
		Player bot = spawnBot(car.tf.position + new Vector3(0, 0, 20));
		// mouse takes integer screen coordinates, hold and release press buttons, axis sets an
		// input axis and wait lets the loop run.
		Session s = new Session();
		Vector3 p = Camera.main.WorldToScreenPoint(bot.drivingCar.tf.position);
		s.command("mouse " + Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y));
		s.command("hold Mouse0");
		Assert.True(Host.RunUntil(() => Host.AllComponents<Explosion>().Count > 0, 50));
		s.command("release Mouse0");
		Assert.True(bot.curEntity.health < 100);
		s.command("hold Mouse1");
		s.command("axis Mouse X -1");
		s.command("wait 10");
		Assert.True(car.gun.isPanning && Vector3.Angle(car.tf.forward, car.gun.aimPos - car.gun.tf.position) > 10);
		s.command("release Mouse1");
		Assert.False(car.gun.isPanning);
	}

	[Fact]
	public void TheScreenShowsTheClientsHealthFallUnderARaceBotsShots() {
		startRace();
		Player bot = spawnBot(car.tf.position + new Vector3(6, 0, 0));
		bot.drivingCar.botBrain.intendTargetClient();
		// Seven path points behind at full health, the race bot fires, as in the case table; the
		// screen shows health rounded.
		bot.drivingCar.startFreezeMode();
		car.curPathNum = bot.drivingCar.curPathNum + 7;
		Session s = new Session();
		Assert.Contains("  health: 100", shown(s, "screen"));
		Assert.True(Host.RunUntil(() => car.health < 100, 500));
		Assert.Contains("  health: " + Mathf.RoundToInt(car.health), shown(s, "screen"));
	}

	[Fact]
	public void OnlineRaceInRealTimeFilesNoSpeedHackReport() {
		// In real-time mode half a second of racing files no SpeedHack report.
		Host.realTime = true;
		startOnline();
		Host.RunSeconds(0.5f);
		Assert.Empty(reports("SpeedHack"));
		Assert.False(g.client.GetComponent<HackOffSpeed>().reported);
	}
}
