/*
 * Builds a race map with a local client, and sometimes a bot, then steps the frame loop to check
 * how players drive, take damage, form teams and report themselves. join() resets the static game
 * settings and builds the map. The fields gm and g keep the map's race manager and the game
 * singleton for the test body. raceWithBot() adds a wait for the first bot. Settings that a test
 * changes by hand are set back at the end, because the class has no dispose step.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalritor;

// Players and their cars on the race map (SharedScene.buildRaceMap), run by the frame loop.
public class PlayersTests : EngineTest {
	GameManagerRace gm;
	Game g;

	/// <summary>
	/// Every static the race map reads is set before the build, so one test's choices do not leak
	/// into the next. A single frame then lets the client spawn in its car.
	/// </summary>
	void join(bool singlePlayer) {
		Game.isSinglePlayer = singlePlayer;
		phpLogin.formLogin = string.Empty;
		phpLogin.honorPoints = 0;
		Game.netOff = false;
		Game.playMode = PlayMode.Race;
		Game.arenaMode = ArenaMode.None;
		Game.chosenPhase = 1;
		Game.chosenCarNum = 1;
		MainMenu.pIsHost = true;
		MainMenu.chosenRoomName = "Room1";
		Host.Build(() => { gm = SharedScene.buildRaceMap(); });
		g = Game.s;
		Host.Frame();
	}

	/// <summary>
	/// Bots appear only after a while. Two more frames let the bot's car settle before it is
	/// returned.
	/// </summary>
	Player raceWithBot() {
		join(true);
		Assert.True(Host.RunUntil(() => gm.botManager.bots.Count == 1, 600));
		Host.RunFrames(2);
		return gm.botManager.bots[0];
	}

	[Fact]
	public void ClientJoinsInTheChosenCarWithItsStoredWeightAndTheBotsKeepTheirOwn() {
		// The car number is set again after the build, and weight 2 for car 2 is expected to scale
		// the stats. Mass becomes 1200 × 1.22 = 1464, friction 0.2 × 0.985 = 0.197, angular limit
		// 7 × 0.75 = 5.25, and the model scale 1.1. Bots keep the base scale of 1 and the angular
		// limit of 7.
		PlayerPrefs.SetInt(phpLogin.formLogin + ".2.weight", 2);
		Game.chosenCarNum = 2;
		Game.chosenPhase = 1;
		Game.isSinglePlayer = true;
		Host.Build(() => { gm = SharedScene.buildRaceMap(); });
		Game.chosenCarNum = 2;
		Host.Frame();
		Player client = Game.s.client;
		mgCar car = client.drivingCar;
		Assert.Equal(2, car.typeNum);
		Assert.Equal(1200 * 1.22f, car.rb.mass, 2);
		Assert.Equal(0.2f * 0.985f, car.groundFrict, 4);
		Assert.Equal(7 * 0.75f, car.rb.maxAngularVelocity, 4);
		Assert.Equal(1.1f, car.tf.localScale.x, 4);
		Assert.Equal("You", client.nickname);
		Assert.True(car.isController && client.isInCar);
		Assert.True(Host.RunUntil(() => gm.botManager.bots.Count == 1, 600));
		mgCar bot = gm.botManager.bots[0].drivingCar;
		Assert.Equal(1f, bot.tf.localScale.x);
		Assert.Equal(7f, bot.rb.maxAngularVelocity);
		Game.chosenCarNum = 1;
	}

	[Fact]
	public void OnlineClientIsNamedByItsLoginAndTellsTheMasterItsCar() {
		phpLogin.formNickname = "Ace";
		join(false);
		Assert.Equal("Ace", g.client.nickname);
		// The walking controller is off while the player drives. Ejecting turns it back on and
		// sets the announced car ID from "1" to "0".
		Assert.False(g.client.GetComponent<CharacterController>().enabled);
		Assert.Equal("1", (string)PhotonNetwork.player.CustomProperties["drivingCarID"]);
		g.client.drivingCar.ejectPlayer();
		Assert.True(g.client.GetComponent<CharacterController>().enabled);
		Assert.Equal("0", (string)PhotonNetwork.player.CustomProperties["drivingCarID"]);
		phpLogin.formNickname = string.Empty;
	}

	[Fact]
	public void WithNetOffTheClientTakesTheScenesEntity() {
		Game.netOff = true;
		Game.isSinglePlayer = true;
		mgCar sceneCar = null;
		Host.Build(() => {
			SharedScene.buildGame();
			sceneCar = ((GameObject)Object.Instantiate(SharedScene.carPrefab("Car", 1, 1000))).GetComponent<mgCar>();
			new GameObject("GameManager").AddComponent<GameManager>();
		});
		// With networking off, doStart is called by hand, and the client must take over the car
		// already in the scene instead of spawning one.
		Object.FindObjectOfType<GameManager>().doStart();
		Assert.True(Game.s.client.curEntity == sceneCar);
		Game.netOff = false;
	}

	[Fact]
	public void TeamsSetEnemiesFlagsBasesAndTheCarsTag() {
		Player bot = raceWithBot();
		g.flagRed = new GameObject("FlagRed").AddComponent<Flag>();
		g.baseBlue = new GameObject("BaseBlue");
		// The bot starts on Blue with red as its enemy team. It is tagged "Enemy" and gets the
		// blue nametag colour.
		Assert.Equal(TeamName.Blue, bot.teamNameEnum);
		Assert.Equal("red", bot.enemyTeamName);
		Assert.True(bot.isEnemy);
		Assert.Equal("Enemy", bot.drivingCar.gameObject.tag);
		Assert.Equal(new Color(0.3f, 0.3f, 1, 0.8f), bot.nametag.nameText.color);

		// A team change only updates isEnemy once assignIsEnemy is called again. On blue, the
		// client targets the red flag and defends the blue base.
		g.client.assignTeam("blue");
		bot.assignIsEnemy();
		Assert.False(bot.isEnemy);
		Assert.True(g.client.curEntity.targetFlag == g.flagRed && g.client.curEntity.homeBase == g.baseBlue);
		// "neutral" puts the client on Red, which makes the blue bot an enemy again.
		g.client.assignTeam("neutral");
		bot.assignIsEnemy();
		Assert.True(bot.isEnemy);
		Assert.Equal(TeamName.Red, g.client.teamNameEnum);
	}

	[Fact]
	public void XpRaisesTheLevelAndTheClientsProperties() {
		join(true);
		// 150 XP gives level 2 and 400 gives level 3. The XP total is also published as both
		// honorPoints and xpEarned.
		g.client.addXPearned(150);
		Assert.Equal(2, g.client.curLevel);
		Assert.Equal("150", (string)PhotonNetwork.player.CustomProperties["honorPoints"]);
		Assert.Equal("150", (string)PhotonNetwork.player.CustomProperties["xpEarned"]);
		g.client.assignLevel(400);
		Assert.Equal(3, g.client.curLevel);
	}

	[Fact]
	public void ClientHittingABotScalesByArmorAndAKillCreditsTheClient() {
		Player bot = raceWithBot();
		// With an armor coefficient of 0.5, a hit of -20 lands as -10: health drops from 100 to
		// 90, and both damage counters grow by 10. The bot's anger rises by 5.
		bot.curEntity.armorCoef = 0.5f;
		Assert.Equal(-10f, g.client.doDamage(bot, -20, Vector3.zero));
		Assert.Equal(90f, bot.curEntity.health);
		Assert.Equal(10f, g.client.totalDmgDealt);
		Assert.Equal(10f, bot.dmgLocalPlayerCaused);
		Assert.Equal(5f, bot.curEntity.botBrain.anger, 3);

		// The second hit kills the bot. The kill and at least 50 XP go to the client, and the bot
		// respawns at full health after about two seconds.
		g.client.doDamage(bot, -200, Vector3.zero);
		Assert.False(bot.isActive);
		Assert.Equal(1, g.client.killsWon);
		Assert.True(g.client.xpEarned >= 50 && gm.curInformKillTextureXP == g.client.xpEarned);
		Host.RunSeconds(2.1f);
		Assert.True(bot.isActive);
		Assert.Equal(100f, bot.curEntity.health);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void HumanHitsGoOutAsRpcAndTheGreatestDamagerGetsTheKill() {
		phpLogin.formNickname = "Ace";
		join(false);
		phpLogin.formNickname = string.Empty;
		GameObject r = new GameObject("Remote");
		r.AddComponent<PhotonView>();
		r.AddComponent<mgNetPlayer>();
		Player remote = r.AddComponent<Player>();
		// A hit on a human player goes out as an RPC and still lowers the local copy's health: 100
		// - 30 = 70.
		remote.init(false, 2, 2, 2);
		remote.nickname = "Rex";
		g.client.doDamage(remote, -30, Vector3.zero);
		Assert.Equal(70f, remote.curEntity.health);

		// Damage is summed for each attacker this life: attacker 2 totals -30 + 5 = -25 and
		// attacker 3 has -10. On self-destruct, the kill goes to Rex, the player made with
		// init(false, 2, 2, 2).
		g.client.recordDamageThisLife(2, -30);
		g.client.recordDamageThisLife(3, -10);
		g.client.recordDamageThisLife(2, 5);
		g.client.selfDestruct("");
		Assert.Equal(0f, g.client.curEntity.health);
		Assert.Equal(1, remote.killsWon);
		Assert.Contains("inform: Ace was killed by Rex!", Host.log);
	}

	[Fact]
	public void HoldingResetDrainsHealthThenSelfDestructsWithACooldown() {
		join(true);
		Input.SetKey(KeyCode.R, true);
		Assert.True(Host.RunUntil(() => g.gameState == GameState.Racing, 500));
		Assert.DoesNotContain(Host.log, l => l.Contains("Reset"));
		Host.Frame();
		// Holding R before ten seconds have passed only shows the cooldown, counted from the start
		// of the game.
		Assert.Contains("inform: [You cannot Reset for " + Mathf.CeilToInt(10 - Time.time) + " seconds]", Host.log);

		Assert.True(Host.RunUntil(() => Host.log.Contains("inform: ..RESETING.."), 400));
		float resetTime = Time.time;
		Input.SetKey(KeyCode.R, false);
		// Once the reset starts, releasing R does not stop it: health is 2 after 2.5 seconds and 0
		// after 0.6 more, which deactivates the client.
		Host.RunSeconds(2.5f);
		Assert.Equal(2f, g.client.curEntity.health);
		Host.RunSeconds(0.6f);
		Assert.Equal(0f, g.client.curEntity.health);
		Assert.False(g.client.isActive);
		Input.SetKey(KeyCode.X, true);
		Host.Frame();
		// The next reset request is blocked for ten seconds counted from the last reset.
		Assert.Contains("inform: [You cannot Reset for " + Mathf.CeilToInt(10 - (Time.time - resetTime)) + " seconds]", Host.log);
	}

	[Fact]
	public void PlayerFollowsItsCarCountsTheRoundAndReportsBoundsFogAndFps() {
		join(true);
		mgCar car = g.client.drivingCar;
		car.tf.position = new Vector3(0, 0, 10);
		// The car moves from z = 10 to z = 40 between frames, so the player follows it and the
		// round distance grows by 30.
		Host.Frame();
		car.tf.position = new Vector3(0, 0, 40);
		Host.Frame();
		Assert.Equal(car.tf.position, g.client.tf.position);
		Assert.Equal(30f, g.client.distanceThisRound, 2);

		g.client.isOutOfBounds = true;
		g.client.isOutOfBounds = true;
		Host.Frame();
		Assert.Contains("Get Back to Battle!", GUI.drawn);
		g.client.isOutOfBounds = false;
		Host.Frame();
		Assert.DoesNotContain("Get Back to Battle!", GUI.drawn);

		// While the client is racing, the fog colour is recomputed each frame and replaces the
		// black set here.
		RenderSettings.fog = true;
		RenderSettings.fogColor = Color.black;
		Host.Frame();
		Assert.NotEqual(Color.black, RenderSettings.fogColor);

		// After about five seconds the client publishes fps "50" and ping "0" in its network
		// properties.
		Host.RunSeconds(5.1f);
		Assert.Equal("50", (string)PhotonNetwork.player.CustomProperties["fps"]);
		Assert.Equal("0", (string)PhotonNetwork.player.CustomProperties["ping"]);
	}

	[Fact]
	public void StartRaceGivesTheClientItsUpgradesWhenEnabled() {
		// Stat 2 of car 1 at level 4 gives an armor coefficient of 0.8 once the race starts.
		PlayerPrefs.SetInt(phpLogin.formLogin + ".1.2", 4);
		Game.upgradesEnabled = true;
		join(true);
		Assert.True(Host.RunUntil(() => g.gameState == GameState.Racing, 500));
		Assert.Equal(0.8f, g.client.curEntity.armorCoef, 4);
		Game.upgradesEnabled = false;
	}

	[Fact]
	public void EnemyNametagShowsFiveSecondsOverTheCarAndGoesWithThePlayer() {
		Player bot = raceWithBot();
		Text name = bot.nametag.nameText;
		Camera cam = Camera.main;
		bot.drivingCar.rb.isKinematic = true;
		// The bot is frozen 50 units in front of the camera so the tag has a screen spot.
		bot.drivingCar.tf.position = cam.transform.position + cam.transform.forward * 50;
		Host.Frame();
		Assert.Equal("", name.text);
		bot.nametag.showEnemyTag();
		Host.Frame();
		Assert.Equal("Bot 1", name.text);
		// The tag is placed above the car by a base height plus a share of the camera distance,
		// and it is scaled down with distance.
		Vector3 expect = cam.WorldToScreenPoint(bot.tf.position + Vector3.up * (g.nametagYPos + Vector3.Distance(cam.transform.position, bot.tf.position) * g.nametagDistYcoef));
		Assert.True(Mathf.Abs(expect.x - name.rectTransform.position.x) < 1f);
		Assert.True(name.rectTransform.localScale.x < 0.8f);
		Host.RunSeconds(5.2f);
		Assert.Equal("", name.text);

		// With nicknames always on, the tag still hides while the car is behind the camera. The
		// GUI then draws its name, kills and level line.
		g.alwaysShowNicknames = true;
		Host.Frame();
		Assert.Equal("Bot 1", name.text);
		bot.drivingCar.tf.position = cam.transform.position - cam.transform.forward * 100;
		Host.Frame();
		Assert.Equal("", name.text);
		Assert.Contains("Bot 1\nKills: 0  Lvl: 0", GUI.drawn);

		// Destroying the player also destroys its nametag text and stops the GUI line.
		Object.Destroy(bot.gameObject);
		Host.Frame();
		Host.Frame();
		Assert.True(name == null);
		Assert.DoesNotContain("Bot 1\nKills: 0  Lvl: 0", GUI.drawn);
	}

	[Fact]
	public void CarDashShowsSpeedRecordAndTurbo() {
		join(true);
		Assert.True(Host.RunUntil(() => g.gameState == GameState.Racing, 500));
		Input.SetAxis("Vertical", 1);
		Host.RunSeconds(1);
		Transform dash = g.canvasGame.transform.Find("CarDash");
		mgCar car = g.client.drivingCar;
		// The dash shows the speed and the record speed rounded down. A full turbo of 50 puts the
		// bubbles' bottom offset at about -100.
		Assert.Equal("" + Mathf.FloorToInt(car.curSpeed), dash.Find("Speedometer").Find("CurSpeedTxt").GetComponent<Text>().text);
		Assert.Equal("" + Mathf.FloorToInt(car.recordSpeed), dash.Find("Speedometer").Find("RecordSpeedTxt").GetComponent<Text>().text);
		Assert.True(car.curSpeed > 50);
		car.turboJuice = 50;
		Host.Frame();
		Assert.InRange(((RectTransform)dash.Find("TurboBubbles")).offsetMin.y, -101f, -99f);
	}

	[Fact]
	public void RammingAnEnemyDealsSpeedDamageButNotRightAfterSpawn() {
		Player bot = raceWithBot();
		mgCar car = g.client.drivingCar, botCar = bot.drivingCar;
		botCar.rb.isKinematic = true;
		// Zero seconds since the last kill counts as spawn time: the ram is logged as "No Damage
		// during SPAWN!" and the bot's damage zone stays off.
		bot.secsSinceKilled = 0;
		botCar.tf.position = car.tf.position + car.tf.forward * 20;
		botCar.tf.rotation = Quaternion.LookRotation(-car.tf.forward);
		Collider botZone = botCar.transform.Find("DmgZone").GetComponent<Collider>();
		Input.SetAxis("Vertical", 1);
		Assert.True(Host.RunUntil(() => Host.log.Contains("No Damage during SPAWN!"), 200));
		Assert.Equal(100f, bot.curEntity.health);
		Assert.False(botZone.enabled);

		// With both players 20 seconds past spawn, a ram at speed does more than 3 damage and logs
		// a non-zero CRUSH amount.
		g.client.secsSinceKilled = 20;
		bot.secsSinceKilled = 20;
		botCar.tf.position = car.tf.position + car.tf.forward * 30;
		Assert.True(Host.RunUntil(() => bot.curEntity.health < 100, 200));
		Assert.Contains(Host.log, l => l.StartsWith("inform: CRUSH  ") && l != "inform: CRUSH  0 !");
		Assert.True(100 - bot.curEntity.health > 3);
	}

	[Fact]
	public void WallReverseTurnsAndPushesTheClientAntennaeAndContrailFollowTheCar() {
		Player bot = raceWithBot();
		// A large trigger around the client's car turns it to face the target 100 units to the
		// left and pushes it that way. The bot is also inside the trigger but is not pushed.
		WallReverse wall = new GameObject("Wall").AddComponent<WallReverse>();
		wall.pointAt = new GameObject("Target").transform;
		mgCar car = g.client.drivingCar;
		wall.pointAt.position = car.tf.position + Vector3.left * 100;
		BoxCollider zone = wall.gameObject.AddComponent<BoxCollider>();
		zone.size = new Vector3(200, 50, 200);
		zone.isTrigger = true;
		wall.transform.position = car.tf.position;
		Host.Frame();
		Assert.True(Vector3.Angle(Vector3.left, car.tf.forward) < 1f);
		Assert.True(car.rb.velocity.x < -100);
		Assert.True(bot.drivingCar.rb.velocity.x > -100);

		Transform joint = car.transform.Find("Antenna").GetChild(0);
		// An antenna joint that is moved off springs back to (0, 0.5, 0) on the next frame. The
		// bot's antenna stays inactive, and the contrail width is a tenth of the car's speed.
		joint.localPosition += Vector3.right;
		Host.Frame();
		Assert.Equal(new Vector3(0, 0.5f, 0), joint.localPosition);
		Assert.False(bot.drivingCar.transform.Find("Antenna").gameObject.activeSelf);
		Assert.Equal(car.curVelocityMag * 0.1f, car.transform.Find("Contrail").GetComponent<TrailRenderer>().widthMultiplier, 3);
	}
}
