/*
 * Each test starts the arena map through startArena. It sets the static game, login and room
 * choices: single-player or online, phase and car 1, upgrades off, and the client as host of
 * Arena1. It then loads the map, runs one frame and sets how many bots the BotManager should fill.
 * runToBattle waits out the countdown, moveTo puts a car at rest at a point and runs two frames,
 * and spawnBot puts a blue bot at a temporary spawn with a given brain id. The tests then drive
 * the game through Host and check flags, scores, log lines, HUD text and the bots' intentions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zalritor;

// Capture the flag on the arena map (ArenaScenes.buildArenaMap) and the bots' brains there, run by the frame loop.
public class FlagTests : EngineTest, System.IDisposable {
	GameManagerRace gm;
	Game g;

	// The arena map sets the static mode; other maps' tests expect none.
	public void Dispose() {
		Game.arenaMode = ArenaMode.None;
	}

	void startArena(bool singlePlayer, int totalBots) {
		Game.isSinglePlayer = singlePlayer;
		phpLogin.formLogin = string.Empty;
		phpLogin.honorPoints = 0;
		Game.netOff = false;
		Game.chosenPhase = 1;
		Game.chosenCarNum = 1;
		Game.upgradesEnabled = false;
		MainMenu.pIsHost = true;
		MainMenu.chosenRoomName = "Arena1";
		ArenaScenes.register();
		SceneManager.LoadScene(ArenaScenes.arenaMapName);
		Host.Frame();
		g = Game.s;
		gm = (GameManagerRace)g.gameManager;
		gm.botManager.totalBots = totalBots;
	}

	void runToBattle() {
		// Waits up to 500 frames for the countdown to give way to the battle.
		Assert.True(Host.RunUntil(() => g.gameState == GameState.Battle, 500));
	}

	void moveTo(mgCar car, Vector3 pos) {
		car.tf.position = pos;
		// The velocity is zeroed so the car stays at pos while the two frames run.
		car.rb.velocity = Vector3.zero;
		Host.RunFrames(2);
	}

	Player spawnBot(Vector3 pos, Vector3 forward, int id) {
		Transform spawn = new GameObject("TestSpawn").transform;
		spawn.position = pos;
		spawn.rotation = Quaternion.LookRotation(forward);
		Player bot = gm.botManager.spawnBot(1, "blue", spawn);
		bot.curEntity.botBrain.id = id;
		return bot;
	}

	[Fact]
	public void BotTakesTheRedFlagToItsBaseAndCapturesItForBlue() {
		startArena(true, 3);
		runToBattle();
		BotManager bm = gm.botManager;
		// With totalBots at 3, the test waits until bots holds two entries and then follows
		// bots[1].
		Assert.True(Host.RunUntil(() => bm.bots.Count == 2, 600));
		Host.RunFrames(3);
		Player bot = bm.bots[1];
		Assert.Equal(BotBrain.Intention.CaptureFlag, bot.curEntity.botBrain.intent);

		// Waits up to 3000 frames for the bot to grab a flag, which must be red, the enemy flag
		// for blue.
		Host.RunUntil(() => bot.drivingCar.flagAttached, 3000);
		Assert.Equal(g.flagRed, bot.drivingCar.flagAttached);
		Assert.Contains("inform: Bot 2 grabbed red flag!", Host.log);
		Host.Frame();
		// While carrying, the bot heads for a point 100 above the blue base, and the flag rides 3
		// above its car.
		Assert.Equal(g.baseBlue.transform.position + Vector3.up * 100, bot.curEntity.botBrain.botTargetPos);
		Assert.True(Vector3.Distance(bot.drivingCar.tf.position + Vector3.up * 3, g.flagRed.tf.position) < 0.001f);

		Host.RunUntil(() => g.gameState != GameState.Battle, 3000);
		Assert.Equal(GameState.FlagCaptured, g.gameState);
		Assert.Contains("inform: Bot 2 captured the flag! +1 blue Team!", Host.log);
		Assert.Equal(1, g.teamBlueFlags);
		Assert.Equal(1, bot.flagsWon);
		// One defender (the client): 100 * 2, times 0.001 of the 1000 between the bases.
		Assert.Equal(200, bot.xpEarned);
		Assert.Null(bot.drivingCar.flagAttached);
		// After the capture the flag is back 2 above the red base, and the blue base is marked as
		// winning.
		Assert.Equal(ArenaScenes.redBasePos + Vector3.up * 2, g.flagRed.tf.position);
		Assert.Equal(g.baseBlue, g.winningBase);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ClientDrivesThroughTheBlueFlagIsTurnedBackByTheWallAndCapturesItAtHome() {
		startArena(true, 0);
		runToBattle();
		mgCar car = g.client.drivingCar;
		// Full throttle straight ahead carries the client through the blue flag, so the client
		// races for red.
		Input.SetAxis("Vertical", 1);
		Assert.True(Host.RunUntil(() => car.flagAttached, 1000));
		Assert.Equal(g.flagBlue, car.flagAttached);
		// The wall turns the car back: its speed along z drops below -100 while the car is still
		// within 10 of the wall distance.
		Assert.True(Host.RunUntil(() => car.rb.velocity.z < -100, 500));
		Assert.True(car.tf.position.z > ArenaScenes.wallDist - 10);
		Host.RunSeconds(1.1f);
		// A second later the client's HUD line ends with [FLAG], and the arrow points within 5
		// degrees of the red base trigger.
		Assert.Contains(GUI.drawn, s => s.StartsWith("You\nK: 0  F: 0") && s.EndsWith("[FLAG]"));
		Transform arrow = Camera.main.transform.Find("arrowPointer");
		Assert.True(Vector3.Angle(arrow.forward, g.baseTrigRedPos - arrow.position) < 5);

		Assert.True(Host.RunUntil(() => g.teamRedFlags > 0, 1000));
		Assert.Contains("inform: You captured the flag! +1 red Team!", Host.log);
		Assert.Equal(1, g.client.flagsWon);
		Assert.Equal(1, g.teamRedFlags);
		// The capture earns the client 100 XP, which is also published as the string 100 in the
		// Photon player's custom properties.
		Assert.Equal(100, g.client.xpEarned);
		Assert.Equal("100", (string)PhotonNetwork.player.CustomProperties["xpEarned"]);
		Assert.Contains("RED  K: 0  F: 1     BLUE  K: 0  F: 0", GUI.drawn);
		Assert.Equal(ArenaScenes.blueBasePos + Vector3.up * 2, g.flagBlue.tf.position);

		Host.RunSeconds(5.1f);
		// 5.1 seconds after the capture the game is in Results, and the camera looks at the point
		// a quarter of eventCamDist above the red base.
		Assert.Equal(GameState.Results, g.gameState);
		Vector3 lookAt = ArenaScenes.redBasePos + Vector3.up * GameData.s.settings.eventCamDist * 0.25f;
		Assert.True(Vector3.Angle(Camera.main.transform.forward, lookAt - Camera.main.transform.position) < 1);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void FlagsGoOnlyToTheEnemyAndOnlyDuringTheBattle() {
		startArena(true, 0);
		mgCar car = g.client.drivingCar;
		Assert.Equal(GameState.Countdown, g.gameState);
		// During the countdown even the enemy flag is not picked up.
		moveTo(car, g.flagBlue.tf.position);
		Assert.Null(car.flagAttached);

		runToBattle();
		// In battle the client's own red flag is not picked up, and nothing is scored.
		moveTo(car, g.flagRed.tf.position);
		Assert.Null(car.flagAttached);
		Assert.Equal(0, g.teamRedFlags);
		Assert.Equal(GameState.Battle, g.gameState);
	}

	[Fact]
	public void CarrierThatTheClientShootsDeadOrThatLeavesDropsTheFlagBackOnItsBase() {
		startArena(true, 0);
		runToBattle();
		Vector3 home = g.flagRed.tf.position;
		Player bot = spawnBot(home + Vector3.down, Vector3.forward, 1);
		// Kinematic keeps the bot one below the flag while the client shoots at it.
		bot.drivingCar.rb.isKinematic = true;
		Assert.True(Host.RunUntil(() => bot.drivingCar.flagAttached == g.flagRed, 5));
		Assert.Contains("inform: Bot 0 grabbed red flag!", Host.log);
		moveTo(g.client.drivingCar, home + Vector3.back * 20);
		Input.SetMouseButton(0, true);
		Assert.True(Host.RunUntil(() => {
			// On each frame the mouse is aimed at the bot with the button held, until the bot
			// dies, for up to 500 frames.
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(bot.drivingCar.tf.position));
			return !bot.isActive;
		}, 500));
		Input.SetMouseButton(0, false);
		Assert.Equal(1, g.client.killsWon);
		bot.drivingCar.rb.isKinematic = false;
		Assert.Null(bot.drivingCar.flagAttached);
		// The kill gives the client one kill and puts the flag back on its base.
		Assert.Equal(home, g.flagRed.tf.position);

		// After 2.5 seconds the bot drives away and back and picks the flag up again.
		Host.RunSeconds(2.5f);
		moveTo(bot.drivingCar, home + Vector3.forward * 40);
		moveTo(bot.drivingCar, home);
		Assert.Equal(g.flagRed, bot.drivingCar.flagAttached);
		moveTo(bot.drivingCar, home + Vector3.forward * 40);
		// Disabling the BotManager for a frame makes the carrier exit. The log line shows the flag
		// cleanup, which puts the flag back home without destroying it.
		gm.botManager.enabled = false;
		Host.Frame();
		Assert.Contains("EXITING player was carrying flag, so we must now cleanup the flag for him!", Host.log);
		Assert.Equal(home, g.flagRed.tf.position);
		Assert.True(g.flagRed);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void OnlineTheRaceRpcStartsTheBattleAndLapsFinishNoRace() {
		startArena(false, 0);
		runToBattle();
		// Online, the battle state is also published as an int in the room's curGameState.
		Assert.Equal((int)GameState.Battle, PhotonNetwork.room.CustomProperties["curGameState"]);
		mgCar car = g.client.drivingCar;
		car.curLap = g.totalLaps - 1;
		// The car is one path point short of its last lap. A frame completes the lap, but the
		// arena stays in battle and no rank is given.
		car.curPathNum = SharedScene.trackPoints - 1;
		Host.Frame();
		Assert.Equal(g.totalLaps, car.curLap);
		Assert.Equal(GameState.Battle, g.gameState);
		Assert.Equal(0, Game.rankCount);
	}

	[Fact]
	public void AttackerGetsInFrontOfTheClientThenShootsAtItUntilItFallsBehind() {
		startArena(true, 0);
		runToBattle();
		Player bot = spawnBot(new Vector3(0, 0, 1000), Vector3.back, 1);
		BotBrain brain = bot.curEntity.botBrain;
		Transform client = g.client.tf;
		Host.RunFrames(2);
		Assert.Equal(BotBrain.Intention.AttackClient, brain.intent);
		Assert.Equal(50f, brain.anger);
		Assert.Equal(BotBrain.IntentMode.GetInFront, brain.intentMode);
		// The in-front point lies getInFrontMinDist times (speed + 1) ahead of the client. The
		// target is that point raised to 20 above the client, within 3.
		Vector3 inFront = client.position + client.forward * brain.getInFrontMinDist * (g.client.curEntity.curVelocityMag + 1);
		Assert.True(Vector3.Distance(new Vector3(inFront.x, client.position.y + 20, inFront.z), brain.botTargetPos) < 3f);

		// At z 300 the bot switches to ShootAt, aiming 10 ahead of the client.
		bot.drivingCar.tf.position = new Vector3(0, 0, 300);
		Host.RunFrames(2);
		Assert.Equal(BotBrain.IntentMode.ShootAt, brain.intentMode);
		Assert.True(Vector3.Distance(client.position + client.forward * 10, brain.botTargetPos) < 0.1f);

		// Behind the client, at z -50, the bot goes back to GetInFront.
		bot.drivingCar.tf.position = new Vector3(0, 0, -50);
		Host.Frame();
		Assert.Equal(BotBrain.IntentMode.GetInFront, brain.intentMode);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void AttackerStrayingPastItsBaseRangeReturnsHomeThenAttacksAgain() {
		startArena(true, 0);
		runToBattle();
		// 2000 ahead puts the bot past its base range, so it returns toward a point 200 above the
		// blue base.
		Player bot = spawnBot(new Vector3(0, 0, 2000), Vector3.back, 1);
		BotBrain brain = bot.curEntity.botBrain;
		Host.RunFrames(3);
		Assert.Equal(BotBrain.IntentMode.ReturnToBase, brain.intentMode);
		Assert.Equal(g.baseBlue.transform.position + Vector3.up * 200, brain.botTargetPos);

		// Once the bot is placed 200 from the blue base, one frame restores AttackClient and
		// GetInFront.
		bot.drivingCar.tf.position = ArenaScenes.blueBasePos + new Vector3(0, 1, 200);
		Host.Frame();
		Assert.Equal(BotBrain.Intention.AttackClient, brain.intent);
		Assert.Equal(BotBrain.IntentMode.GetInFront, brain.intentMode);
		Assert.Empty(Host.exceptions);
	}

	// The jet's parts are on the Player layer, as its root, so its own scans pass them by.
	Player spawnJet(Vector3 pos) {
		GameObject[] cars = gm.carPrefabs;
		// carPrefabs is swapped for the jet only for this spawn and restored right after it.
		gm.carPrefabs = new GameObject[] {PlanetScenes.jetPrefab()};
		Player jet = spawnBot(pos, Vector3.back, 0);
		gm.carPrefabs = cars;
		foreach (Transform part in jet.GetComponentsInChildren<Transform>()) part.gameObject.layer = jet.gameObject.layer;
		jet.drivingCar.rb.velocity = Vector3.back * 30;
		return jet;
	}

	[Fact]
	public void JetBotFlyingLowRaisesItsGoalAndLiftsItsNose() {
		startArena(true, 0);
		runToBattle();
		Player high = spawnJet(new Vector3(0, 300, 400));
		// The low jet at 60 sets a goal above itself, and the high one at 300 sets a goal below
		// itself.
		Player low = spawnJet(new Vector3(100, 60, 400));
		Host.Frame();
		Assert.Equal(BotBrain.Intention.CaptureFlag, low.curEntity.botBrain.intent);
		Assert.True(high.curEntity.botBrain.botTargetPos.y < high.drivingCar.tf.position.y);
		Assert.True(low.curEntity.botBrain.botTargetPos.y > low.drivingCar.tf.position.y);
		Host.RunFrames(20);
		Assert.True(low.drivingCar.rb.velocity.y > 0 && high.drivingCar.rb.velocity.y < 0);
		// After 20 frames the low jet climbs and the high one sinks, with the low nose more than
		// 0.02 higher in forward.y.
		Assert.True(low.drivingCar.tf.forward.y > high.drivingCar.tf.forward.y + 0.02f);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void JetBotSteersAwayFromTheSideAWallBlocks() {
		startArena(true, 0);
		runToBattle();
		GameObject wall = new GameObject("Wall");
		wall.transform.position = new Vector3(-32.5f, 300, 200);
		// The box spans x -70 to 5, y 100 to 500 and z 195 to 205. It lies across the jet's path
		// at x 0 and extends toward negative x.
		wall.AddComponent<BoxCollider>().size = new Vector3(75, 400, 10);
		Player jet = spawnJet(new Vector3(0, 300, 400));
		BotBrain brain = jet.curEntity.botBrain;
		Host.Frame();
		Vector3 goal = jet.drivingCar.tf.InverseTransformPoint(brain.botTargetPos);
		// Facing back, the jet's local right is world -x, so a goal below local x -10 lies toward
		// world +x, the open side. The goal is also raised, and steer is negative.
		Assert.True(goal.x < -10);
		Assert.True(goal.y > 0);
		Assert.True(jet.drivingCar.steer < 0);
		Assert.Empty(Host.exceptions);
	}
}
