/*
 * Runs the race map through the engine test host and checks what the game does at each point.
 * startRace copies the per-test fields arena, phase and host into the game's static settings,
 * registers the race map and an empty Splash scene, loads the map and runs one frame, then caches
 * Game.s and its race game manager. Each test then steps time with Host.Frame, RunFrames,
 * RunSeconds or RunUntil. It checks game state, room properties, lines in Host.log, text in
 * GUI.drawn, and that Host.exceptions stays empty. drive and driveUntil steer the client's car
 * between frames so a race can actually be finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zalritor;

// Race mode and bots on the race map (SharedScene.buildRaceMap), run by the frame loop.
public class RaceTests : EngineTest {
	/// <summary>
	/// Cached by startRace after the first frame; they are null until a test calls it.
	/// </summary>
	GameManagerRace gm;
	Game g;
	/// <summary>
	/// Per-test choices read by startRace, so a test must change them before calling it; the
	/// defaults are no arena, phase 1 and hosting.
	/// </summary>
	ArenaMode arena = ArenaMode.None;
	int phase = 1;
	bool host = true;

	/// <summary>
	/// Every static setting is written before the scene load, so the map is built and run with this
	/// test's mode, phase, car and host role.
	/// </summary>
	void startRace(bool singlePlayer) {
		Game.isSinglePlayer = singlePlayer;
		phpLogin.formLogin = string.Empty;
		phpLogin.honorPoints = 0;
		Game.netOff = false;
		Game.playMode = PlayMode.Race;
		Game.arenaMode = arena;
		Game.chosenPhase = phase;
		Game.chosenCarNum = 1;
		Game.upgradesEnabled = false;
		MainMenu.pIsHost = host;
		MainMenu.chosenRoomName = "Room1";
		// The empty Splash scene gives the end-of-race and logout loads somewhere to go; tests
		// detect those loads by its name.
		Host.RegisterScene("Splash", () => {});
		// The race map's builder runs when the scene loads, not here.
		Host.RegisterScene(SharedScene.raceMapName, delegate { SharedScene.buildRaceMap(); });
		SceneManager.LoadScene(SharedScene.raceMapName);
		// One frame runs before Game.s is read; tests check the countdown state right after this
		// frame.
		Host.Frame();
		g = Game.s;
		// The cast assumes race play mode installs a GameManagerRace and throws
		// InvalidCastException if it doesn't.
		gm = (GameManagerRace)g.gameManager;
	}

	void runToRacing() {
		// Fails the test if racing hasn't begun within 500 frames.
		Assert.True(Host.RunUntil(() => g.gameState == GameState.Racing, 500));
	}

	// The client's driver: full throttle, steering for the car's goal path point.
	internal static void drive() {
		mgCar car = Game.s.client.drivingCar;
		// InverseTransformPoint puts the goal point in the car's own frame, where z is ahead and x
		// is to the right.
		Vector3 local = car.tf.InverseTransformPoint(Game.s.paths.points[car.goalPathNum].position);
		Input.SetAxis("Vertical", 1);
		// Atan2(x, z) is the bearing to the goal in radians, doubled and clamped to the axis
		// range. A goal at local (1, 0, 1) gives 0.785, then 1.57, clamped to full right lock; any
		// bearing past about 0.5 rad steers fully.
		Input.SetAxis("Horizontal", Mathf.Clamp(Mathf.Atan2(local.x, local.z) * 2, -1, 1));
	}

	/// <summary>
	/// The condition is tested before each frame and once more after the loop, so a condition met
	/// on the last frame still counts. Driving is skipped when there is no game or client, which
	/// covers runs without a car.
	/// </summary>
	bool driveUntil(System.Func<bool> cond, int maxFrames) {
		for (int i = 0; i < maxFrames; i++) {
			if (cond()) return true;
			if (g && g.client) drive();
			Host.Frame();
		}
		return cond();
	}

	/// <summary>
	/// Matches a whole drawn GUI string, not a substring.
	/// </summary>
	static bool drawn(string text) { return GUI.drawn.Contains(text); }

	[Fact]
	public void RaceStartCountsDownWithStoplightAndClockThenStartsTheClient() {
		startRace(true);
		Assert.Equal(GameState.Countdown, g.gameState);
		Assert.True(g.client.cFreezeMode > 0);
		// The player's rankWon property is checked before any result is set.
		Assert.Equal("999", (string)PhotonNetwork.player.CustomProperties["rankWon"]);
		Assert.Equal(1, Object.FindObjectOfType<CarInfo>().actorID);
		Assert.True(gm.stoplight.isFlagGirlActive);

		// Halfway through the countdown the clock text and the GET READY label are up, but the
		// first stoplight lamp is still off; two more seconds turn it on.
		Host.RunSeconds(1.5f);
		Assert.Equal("0:04", g.canvasGame.txtClock.text);
		Assert.True(drawn("GET READY!"));
		Assert.False(gm.stoplight.lights[0].activeSelf);
		Host.RunSeconds(2f);
		Assert.True(gm.stoplight.isActive && gm.stoplight.lights[0].activeSelf);

		runToRacing();
		// The client's freeze ends when racing starts, and the clock text is cleared.
		Assert.Equal(0, g.client.cFreezeMode);
		Assert.Equal("", g.canvasGame.txtClock.text);
		Assert.Contains("NetCar: startRace()", Host.log);
		// In single player, three bots appear after the race has started.
		Assert.True(Host.RunUntil(() => gm.botManager.bots.Count == 3, 500));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void OnlineHostCreatesTheRoomAndStartsTheRaceThroughTheRpc() {
		startRace(false);
		Room room = PhotonNetwork.room;
		Assert.Equal("Map1", room.CustomProperties["levelName"]);
		// The host writes the countdown start time into the room, and the client's timing is
		// measured from it.
		Assert.True((double)room.CustomProperties["startTimeRaceCountdown"] > 0);
		Assert.Equal(1, g.client.photonID);
		runToRacing();
		// The countdown value is stored as a double once racing begins, next to the numeric game
		// state.
		Assert.IsType<double>(room.CustomProperties["countdownToRace"]);
		Assert.Equal((int)GameState.Racing, room.CustomProperties["curGameState"]);
		Assert.Contains("StartRace() > startClient()", Host.log);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void OnlineTheClientsCarTakesNoBoughtUpgradesAndANonMasterStartsTwoSecondsAfterTheMaster() {
		PlayerPrefs.SetInt(".1.2", 2); // armor level 2 bought for car 1
		startRace(false);
		Host.RunSeconds(1);
		// A bought upgrade level is present in PlayerPrefs, yet the armor coefficient stays 1
		// because startRace turns upgrades off.
		Assert.Equal(1f, g.client.drivingCar.armorCoef);
		// A second local client joins as a non-master, and its unfreeze time is measured from the
		// room's countdown start.
		PhotonNetwork.NewLocalClient();
		Assert.True(Host.RunUntil(() => g.client.cFreezeMode == 0, 500));
		// The window is 7 to 7.1 seconds after the countdown started.
		Assert.InRange(Time.time - g.startTimeRaceCountdown, 7, 7.1);
		Assert.Contains("NetCar: startRace()", Host.log);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void BotsSpawnAndRaceWhileNoClientIsSet() {
		// As a non-host no client is created, so bots must be started by hand with startSpawnBots.
		host = false;
		startRace(false);
		Assert.False(g.client);
		gm.botManager.startSpawnBots();
		Assert.True(Host.RunUntil(() => gm.botManager.bots.Count == 1, 200));
		Assert.Equal("blue", gm.botManager.bots[0].teamName);
		Host.RunFrames(5);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void OnlineTheClientsHudTagShowsOnce() {
		startRace(false);
		runToRacing();
		Host.RunSeconds(1.1f);
		// Assert.Single fails if the client's nickname tag is drawn twice in the frame as well as
		// if it is missing.
		Assert.Single(GUI.drawn.FindAll(l => l.StartsWith(g.client.nickname + "\nKills")));
	}

	[Fact]
	public void OnlineMapShowsConnectingUntilInItsRoomAndCarsCarryTheirDriversAvatars() {
		// The avatar string names six parts (face, eyes, hair, top, pants, shoes), which gives the
		// six renderers checked below on both the client's and a bot's car.
		PlayerPrefs.SetString(MTAvatar.prefName, "Male|face|red_face|eyes|plain_eyes|hair|blue_hair|top|plain_top|pants|plain_pants|shoes|plain_shoes");
		startRace(false);
		Assert.Contains("Status: Joined", GUI.drawn);
		// Once the room is joined, the connecting-status component has turned itself off.
		Assert.False(Object.FindObjectOfType<ShowStatusWhenConnecting>().enabled);
		runToRacing();
		Assert.True(Host.RunUntil(() => gm.botManager.bots.Count > 0, 500));
		Host.RunSeconds(1);
		Assert.Equal(6, g.client.drivingCar.GetComponentInChildren<MTAvatar>().GetComponentsInChildren<Renderer>().Length);
		Assert.Equal(6, gm.botManager.bots[0].drivingCar.GetComponentInChildren<MTAvatar>().GetComponentsInChildren<Renderer>().Length);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void SinglePlayerRaceRunsToTheResultsBoardAndBackToTheLobby() {
		startRace(true);
		runToRacing();
		// The client drives until the race is finished; the lap count is 2 at that moment.
		Assert.True(driveUntil(() => g.gameState == GameState.FinishRace, 3000));
		Assert.Equal(2, g.client.drivingCar.curLap);
		Assert.Contains("inform: You finished 1st place!", Host.log);
		Assert.Equal(1, PlayerPrefs.GetInt("-playerRacesWon", 0));

		// A rank count of 4 means the client and all three bots have finished.
		Assert.True(driveUntil(() => Game.rankCount == 4, 3000));
		Assert.Contains("inform: Bot 1 finished 2nd place!", Host.log);
		Assert.Contains("inform: Bot 3 finished 4th place!", Host.log);
		// One extra frame lets the results board draw.
		Host.Frame();
		int you = GUI.drawn.IndexOf("#1. You:");
		Assert.True(you >= 0);
		// The string drawn just after the client's row is its finishing time, formatted by
		// Game.getClockTxt.
		Assert.Equal(Game.getClockTxt((float)g.client.drivingCar.rankWonElapsedTime, true), GUI.drawn[you + 1]);
		Assert.True(GUI.drawn.IndexOf("#2. Bot 1:") > you);
		Assert.True(GUI.drawn.IndexOf("#4. Bot 3:") > you);

		// After the results board, the game loads Splash on its own.
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Splash", 2000));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void InactiveRacerIsWarnedForTenSecondsFromItsStartThenLeavesTheRoom() {
		startRace(false);
		// Lowering the inactivity limit to 8 seconds puts the ten-second warning between 7 and 9
		// seconds after racing starts. The countdown then runs down to 1 before the room is left
		// and Splash loads.
		gm.inactivityLogout = 8;
		runToRacing();
		Host.RunSeconds(7f);
		Assert.DoesNotContain("inform: [INACTIVE] You will be logged out in:10", Host.log);
		Host.RunSeconds(2f);
		Assert.Contains("inform: [INACTIVE] You will be logged out in:10", Host.log);
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Splash", 600));
		Assert.Contains("inform: [INACTIVE] You will be logged out in:1", Host.log);
	}

	[Fact]
	public void BotsSpawnOneByOneOnTheEnemySpawnInCarsFromTheEndOfTheOrder() {
		startRace(true);
		runToRacing();
		BotManager bm = gm.botManager;
		float start = Time.time;
		List<float> spawnTimes = new List<float>();
		// Frames are stepped one at a time, and the elapsed time is recorded on each frame where
		// the bot count grows, for at most 600 frames.
		for (int i = 0; i < 600 && bm.bots.Count < 3; i++) {
			int before = bm.bots.Count;
			Host.Frame();
			if (bm.bots.Count > before) spawnTimes.Add(Time.time - start);
		}
		Assert.Equal(3, spawnTimes.Count);
		// The first bot appears 1 to 2.05 seconds after racing starts, and the second 2 to 3.05
		// seconds after the first.
		Assert.InRange(spawnTimes[0], 1f, 2.05f);
		Assert.InRange(spawnTimes[1] - spawnTimes[0], 2f, 3.05f);
		// Cars 3, 2, then 1 -- the client's type -- moved on to 2.
		Assert.Equal(3, bm.bots[0].drivingCar.typeNum);
		Assert.Equal(2, bm.bots[1].drivingCar.typeNum);
		Assert.Equal(2, bm.bots[2].drivingCar.typeNum);
		Assert.Equal("blue", bm.bots[0].teamName);
		Assert.True(bm.bots[0].isEnemy && bm.bots[0].drivingCar.isRaceBot);
		// The second bot's brain drives at 0.4 of full speed.
		Assert.Equal(0.4f, bm.bots[1].curEntity.botBrain.speedCoef, 4);
		Assert.Equal(3, bm.spawnCount);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void RaceBotsTrackTheClientAndFireAtItInASinglePlayerRace() {
		startRace(true);
		runToRacing();
		bool botFired = false;
		// Every projectile is scanned each frame; botFired stays true once any projectile belongs
		// to a bot.
		Assert.True(driveUntil(delegate {
			foreach (mgProjectile p in Object.FindObjectsOfType<mgProjectile>()) {
				if (p.player && p.player.isBot) botFired = true;
			}
			return botFired;
		}, 3000));
		Assert.True(gm.botManager.bots[0].drivingCar.isTrackingPlayer);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void DisablingTheBotManagerOrAnotherPlayerJoiningDestroysTheBotsAndReenablingRespawns() {
		startRace(true);
		runToRacing();
		BotManager bm = gm.botManager;
		Assert.True(Host.RunUntil(() => bm.bots.Count == 3, 600));
		mgCar first = bm.bots[0].drivingCar;
		// Disabling the manager removes the bots within a frame. The car compares equal to null
		// because Unity's == reports destroyed objects as null.
		bm.enabled = false;
		Host.Frame();
		Assert.Empty(bm.bots);
		Assert.True(first == null);
		bm.enabled = true;
		Assert.True(Host.RunUntil(() => bm.bots.Count == 1, 200));
		// When another player joins, the bots are removed, and no new ones spawn in the following
		// five seconds.
		bm.otherPlayerJoinedRoom();
		Host.Frame();
		Assert.Empty(bm.bots);
		Host.RunSeconds(5);
		Assert.Empty(bm.bots);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void MaxSpawnCountCapsTheEnemyBots() {
		startRace(true);
		// The cap is set before racing starts so it applies to the first spawns.
		gm.botManager.maxSpawnCount = 2;
		runToRacing();
		Host.RunSeconds(15);
		Assert.Equal(2, gm.botManager.bots.Count);
	}

	[Fact]
	public void StuckRaceBotIsPutBackOnItsLastPathPoint() {
		startRace(true);
		runToRacing();
		Assert.True(Host.RunUntil(() => gm.botManager.bots.Count == 1, 200));
		mgCar bot = gm.botManager.bots[0].drivingCar;
		Host.RunFrames(2);
		// A kinematic body with zero velocity can't move on its own, so only the stuck-bot reset
		// can change its position.
		bot.rb.isKinematic = true;
		bot.rb.velocity = Vector3.zero;
		bot.curPathNum = 5;
		bot.cPathsMetCurLap = 4;
		bot.tf.position = new Vector3(-500, 0, -500);
		Host.RunFrames(300);
		// The car is still where it was put after 300 frames and is reset within 2 more, which
		// pins the stuck timeout to that window. The reset puts it 2 units above path point 5.
		Assert.Equal(new Vector3(-500, 0, -500), bot.tf.position);
		Host.RunFrames(2);
		Assert.True(Vector3.Distance(g.paths.points[5].position + Vector3.up * 2, bot.tf.position) < 0.1f);
	}

	[Fact]
	public void RaceBotFarBehindTheClientOnItsLapJumpsToItsGoalPoint() {
		startRace(true);
		runToRacing();
		Assert.True(Host.RunUntil(() => gm.botManager.bots.Count == 1, 200));
		mgCar bot = gm.botManager.bots[0].drivingCar;
		// With the client at path point 14 and the bot at point 1, the bot jumps to its goal point
		// 3 in a single frame.
		g.client.drivingCar.curPathNum = 14;
		bot.curPathNum = 1;
		bot.goalPathNum = 3;
		Host.Frame();
		Assert.Equal(3, bot.curPathNum);
		Assert.True(Vector3.Distance(g.paths.points[3].position, bot.tf.position) < 2f);
	}

	[Fact]
	public void RankPointsGoToRaceFinishersOnlyBeforeTheKillAllPhase() {
		startRace(true);
		Game.totalRacers = 6;
		// With 6 racers, 1st earns 6 points and 6th earns 1, which matches totalRacers + 1 - rank.
		// Rank 0 earns nothing, and so does every rank in the kill-all phase.
		Assert.Equal(6, gm.getMyRankPointsEarned(1));
		Assert.Equal(1, gm.getMyRankPointsEarned(6));
		Assert.Equal(0, gm.getMyRankPointsEarned(0));
		Game.chosenPhase = Game.kPhaseKillAll;
		Assert.Equal(0, gm.getMyRankPointsEarned(1));
	}

	[Fact]
	public void BotKillingTheClientCreditsTheBotAndTellsTheGameManager() {
		startRace(true);
		runToRacing();
		Assert.True(Host.RunUntil(() => gm.botManager.bots.Count == 1, 200));
		Player bot = gm.botManager.bots[0];
		Host.RunFrames(2);
		// secsSinceKilled starts at 20 so the test can see the kill reset it to 0.
		g.client.secsSinceKilled = 20;
		// The XP for the kill is read before the damage, while the client is still alive.
		int xp = bot.curEntity.getXPEarnedForKill(g.client.curEntity);
		// The damage is passed as -150, which takes the client's health to 0.
		bot.doDamage(g.client, -150, Vector3.zero);
		Assert.Equal(0f, g.client.curEntity.health);
		Assert.Equal(1, bot.killsWon);
		Assert.Equal(xp, bot.xpEarned);
		Assert.Equal(0, g.client.secsSinceKilled, 3);
		Assert.Contains("inform: Bot 1 destroyed You!", Host.log);
		Assert.Equal(1, Object.FindObjectsOfType<CarInfo>().Length - 1);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void CaptureTheFlagBotsSplitBetweenTakingTheFlagAndAttackingTheClient() {
		arena = ArenaMode.CaptureTheFlag;
		startRace(true);
		// Capture the flag needs both flags and both bases present. The red flag is placed 500
		// units along z, which gives the flag taker a target to check.
		g.flagRed = new GameObject("FlagRed").AddComponent<Flag>();
		g.flagRed.transform.position = new Vector3(0, 0, 500);
		g.flagBlue = new GameObject("FlagBlue").AddComponent<Flag>();
		g.baseBlue = new GameObject("BaseBlue");
		g.baseRed = new GameObject("BaseRed");
		Assert.True(Host.RunUntil(() => g.gameState == GameState.Battle, 500));
		Assert.True(Host.RunUntil(() => gm.botManager.bots.Count == 2, 600));
		Host.RunFrames(3);
		BotBrain attacker = gm.botManager.bots[0].curEntity.botBrain;
		BotBrain flagTaker = gm.botManager.bots[1].curEntity.botBrain;
		Assert.False(gm.botManager.bots[0].drivingCar.isRaceBot);
		Assert.Equal(BotBrain.Intention.AttackClient, attacker.intent);
		Assert.Equal(50f, attacker.anger);
		Assert.True(gm.botManager.bots[0].drivingCar.isTrackingPlayer);
		Assert.Equal(BotBrain.Intention.CaptureFlag, flagTaker.intent);
		// The flag taker aims 10 units above the red flag.
		Assert.Equal(g.flagRed.transform.position + Vector3.up * 10, flagTaker.botTargetPos);
		mgCar car = gm.botManager.bots[1].drivingCar;
		// The flag taker's throttle stays between its turning minimum and full.
		Assert.InRange(car.throttle, flagTaker.minThrottleOnTurns, 1f);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void FreeRoamStartsAtOnceWithoutBots() {
		// Free roam skips the countdown: racing has begun after one more frame, and no bots appear
		// in the next five seconds.
		phase = Game.kPhaseFreeRoam;
		startRace(true);
		Host.Frame();
		Assert.Equal(GameState.Racing, g.gameState);
		Assert.Equal(0, g.client.cFreezeMode);
		Host.RunSeconds(5);
		Assert.Empty(gm.botManager.bots);
		Assert.Empty(Host.exceptions);
	}
}
