/*
 * Creates, drives and removes AI-controlled players that fill the match while the client plays
 * alone. Awake publishes the instance as the static s and enables it when totalBots is above zero.
 * startSpawnBots runs the spawnBots coroutine, which spaces out calls to spawnBot. spawnBot
 * instantiates a car prefab, attaches a Player, picks a spawn point and records the bot in the
 * bots list. While enabled, FixedUpdate steps every bot's brain each physics tick. destroyAllBots,
 * triggered by another player joining or by the component being disabled, kills and destroys every
 * bot and resets the spawn counter.
 */
#pragma warning disable 618, 168, 414
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;


namespace Zalritor
{
public class BotManager : MonoBehaviour
{
	
	/// <summary>
	/// Also sets isEnabled in Awake; with zero, startSpawnBots never starts the coroutine.
	/// </summary>
	public int totalBots = 4;
	public float botSpawnDelay = 1;
	public bool dbMode;
	
	public Transform blueSpawnTF;
	public Transform redSpawnTF;


	/// <summary>
	/// A 1-based car number; any value above zero overrides the level-order choice for every bot
	/// the coroutine spawns.
	/// </summary>
	public int forceCarChoiceNum;

	/// <summary>
	/// Zero means unlimited; above zero, spawnBots stops once spawnCount reaches it, and
	/// countEnemySpawn stops counting.
	/// </summary>
	public int maxSpawnCount;
	[HideInInspector] public int spawnCount;
	
	
	[HideInInspector]public List<Player> bots;
	/// <summary>
	/// Number of bots begun in the current round, reset to 0 only by destroyAllBots; it feeds the
	/// spawn delay, the nickname, the negative player ids and the brain id.
	/// </summary>
	int cBotSpawn = 0;

	private bool isEnabled;
	private Game g;

	public static BotManager s;


	
	void Awake () {
		print("BotManager.Awake()");
		
		g = Game.s;

		s = this;

		print("totalBots="+totalBots);
		isEnabled = totalBots>0;
	}
	

	public void otherPlayerJoinedRoom() {
		print("otherPlayerJoinedRoom");
		destroyAllBots();
	}

	public void allPlayersLeftRoom() {
		// Bots are already active, so a second wave is not started on top of them.
		if (isEnabled) return;

		print("allPlayersLeftRoom");
		startSpawnBots();
	}

	bool wasDisabled;
	void OnDisable() {
		wasDisabled = true;
		destroyAllBots();
	}

	void OnEnable() {
		if (wasDisabled) {
			startSpawnBots();
		}

		wasDisabled = false;
	}



	public void startSpawnBots() {
		print("spawnBots");
		if (totalBots > 0) {
			isEnabled = true;
			// Started by name so destroyAllBots can stop it with StopCoroutine("spawnBots").
			StartCoroutine("spawnBots");
		}
	}


	IEnumerator spawnBots() {
		var carPrefabs = g.gameManager.carPrefabs;
		var totalBotsCapped = totalBots;
		var totalAvailableCars = Game.carLevelOrder.Length;
		
		if (totalBotsCapped > totalAvailableCars) {
			totalBotsCapped = totalAvailableCars;
		}

		int carChoiceNum = 1;

		// The post-increment makes cBotSpawn 1 inside the body for the first bot. The loop runs to
		// totalBots, not to the capped count.
		while (cBotSpawn++ < totalBots) {
			if (!isEnabled) yield break;

			if (maxSpawnCount > 0 && spawnCount>=maxSpawnCount) yield break;


			// Waits run one after another: with a delay of 1, bot 1 waits 1–2 s and bot 2 a
			// further 2–3 s.
			if (botSpawnDelay > 0) yield return new WaitForSeconds(botSpawnDelay*cBotSpawn + (botSpawnDelay * UnityEngine.Random.value));

			// Checked again because destroyAllBots may have run during the wait.
			if (!isEnabled) yield break;

			
			if (forceCarChoiceNum > 0) {
				carChoiceNum = forceCarChoiceNum;
			}
			else if (totalAvailableCars <= 1) {
				carChoiceNum = 1;
			}
			else {
				// Walks the level order backwards. With 4 capped bots, bots 1–4 read indexes 3, 2,
				// 1, 0, and any later bot is clamped to index 0.
				var posInArray = totalBotsCapped - cBotSpawn;
				if (posInArray < 0) posInArray = 0;
				
				carChoiceNum = Game.carLevelOrder[posInArray];




				//fail safe prevent car number duplication for client:
				if (g.client && totalAvailableCars > 2  &&  g.client.drivingCar!=null && carPrefabs[carChoiceNum-1].GetComponent<PlayerEntity>().typeNum == g.client.drivingCar.typeNum   ) {
					// Takes the next car and wraps past the end: with 5 prefabs, car 5 becomes 6
					// and then 1.
					carChoiceNum++;
					if (carChoiceNum > carPrefabs.Length) {
						carChoiceNum -= carPrefabs.Length;

					}
				}
			}


			
			
			// Without a client, bots go to the blue team.
			spawnBot(carChoiceNum, g.client ? g.client.enemyTeamName : "blue");
		}
	}


	public Player spawnBot(int carChoiceNum, string teamAssignment, Transform botSpawnTF = null) {
		isEnabled = true;
		
		// Car numbers are 1-based, so car 1 is prefab index 0.
		var playerGo = Instantiate(g.gameManager.carPrefabs[carChoiceNum-1]);
		Player playerBot = playerGo.AddComponent<Player>();

		// Bot ids are the negated spawn counter.
		playerBot.init(false, -cBotSpawn, -cBotSpawn, carChoiceNum, true);
		playerBot.nickname = "Bot " + cBotSpawn;




		playerBot.assignTeam(teamAssignment, true);
	

		
		if (botSpawnTF==null) {
			// With a client, the spawn point follows the client's enemy team rather than the bot's
			// own assignment.
			if (g.client) botSpawnTF = g.client.enemyTeamName == "blue" ? blueSpawnTF : redSpawnTF;
			else botSpawnTF = playerBot.teamName == "blue" ? blueSpawnTF : redSpawnTF;
		}
		
		var entity = playerBot.curEntity;
		entity.initPos(botSpawnTF);

		
		if (playerBot.drivingCar!=null && Game.playMode == PlayMode.Race) {
			// Later bots are slower in races: bot 1 gets 0.8 × throttleCoef and bot 2 gets 0.4 ×.
			entity.botBrain.speedCoef = playerBot.drivingCar.throttleCoef*(0.8f/cBotSpawn);
		}

		entity.botBrain.id = cBotSpawn;


		// Only the first bot in dbMode keeps a working car camera; every other bot's camera
		// component is destroyed.
		if (cBotSpawn == 1 && dbMode) {
			playerBot.curEntity.carCam.init();
		}
		else {
			Destroy(playerBot.curEntity.carCam);
		}
		

		bots.Add(playerBot);

		if (playerBot.isEnemy) {
			// The returned flag is ignored here, so the bot still spawns once the cap is reached.
			countEnemySpawn(playerBot);
		}


		return playerBot;
	}

	

	public bool countEnemySpawn(Player playerBot) {
		// With maxSpawnCount 3, counts 0–2 are accepted and the fourth call returns false.
		if (spawnCount < maxSpawnCount || maxSpawnCount==0) {
			spawnCount++;
			return true;
		}

		return false;
	}



	public void allAvailableBotsTargetVictims() {
		foreach(var playerBot in bots) {
			if (playerBot.isEnemy && playerBot.curEntity.botBrain.targetBuilding==null) {
				playerBot.curEntity.botBrain.intendTargetVictim();
			}
		}
	}
	
	public void allEnemyBotsTargetClient(float _permaAnger=0) {
		print("allBotsTargetPlayer()");
		foreach(var playerBot in bots) {
			if (playerBot.isEnemy) {
				playerBot.curEntity.botBrain.intendTargetClient(_permaAnger);
			}
		}
	}
	
	void destroyAllBots() {
		if (!isEnabled) return;

		print("destroyAllBots!");
		
		// Cleared first so a running coroutine exits at its next isEnabled check.
		isEnabled = false;
		
		StopCoroutine("spawnBots");
		
		foreach(var playerBot in bots) {

			if (playerBot.curEntity.flagAttached) {
				print("EXITING player was carrying flag, so we must now cleanup the flag for him!");
				// Hands the carried flag back through the client's network player before the bot
				// is destroyed.
				g.client.netPlayer.updateRoomPropFlagOwner(playerBot.enemyTeamName);
			}

			playerBot.curEntity.addHealth(-100, PlayerEntity.InjuryCause.Suicide);
			
			g.removeOtherPlayer(playerBot);
			
			
			if (playerBot.drivingCar != null) {
				if (playerBot.canExitCar)  playerBot.drivingCar.ejectPlayer();
				Destroy(playerBot.drivingCar.gameObject);
			}
			
			Destroy(playerBot.curEntity.gameObject);
		}
		
		bots = new List<Player>();
		
		// Restarts numbering, so the next wave's delays, names and ids begin at 1 again.
		cBotSpawn = 0;
	}
	
	
	
	//somebody won.... receive input
	public void botKillWon(Player playerKiller, Player playerKilled) {
		print("botKillWon!");
		
		PlayerEntity killerEntity = playerKiller.curEntity;
		PlayerEntity killedEntity = playerKilled.curEntity;

		killerEntity.player.killsWon++;
		print(killerEntity.player.nickname+" killsWon="+killerEntity.player.killsWon);
		
		//for bot killer: 
		int xp = killerEntity.getXPEarnedForKill(killedEntity);
		killerEntity.player.addXPearned(xp);
		
		g.addTeamKill(playerKiller.teamNameEnum);
		
		
		//prep the next victim
		killedEntity.player.dmgLocalPlayerCaused = 0;
		killedEntity.player.secsSinceKilled = 0;
		killedEntity.player.killedHoldingFlag = false;
		
		string informStr = playerKilled.nickname + " was killed by " + killerEntity.player.nickname+ "!  +1 " + killerEntity.player.teamName + " Team!";

		print(informStr);
		// The kill bookkeeping always runs; the on-screen message is shown only during Battle.
		if (g.gameState == GameState.Battle) {
			g.inform(informStr, 2);
		}

		
		// The game manager is told only when the client was the one killed.
		if (playerKilled == g.client) {
			g.gameManager.botKill(killerEntity.player, g.client);
		}
	}
	
	
	
	public void flagGrab(Flag flag, PlayerEntity botCurEntity) {
		if (g.gameState != GameState.Battle) {
			print("OOPS! flagGrab() called but we are not in Battle mode yet!");
			return;
		}
		
		string informStr = botCurEntity.player.nickname + " grabbed " + g.client.teamName + " flag!";
		g.inform(informStr, 1);
	}
	
	
	public void flagWon(PlayerEntity botCurEntity) {
		// Ignores captures once results are showing, so the score can't change afterwards.
		if (g.gameState == GameState.Results) return;
		
		var player = botCurEntity.player;
		
		string informStr = player.nickname + " captured the flag! +1 " + player.teamName + " Team!";
		g.inform(informStr, 5);

		
		g.winningTeam = player.teamName;
		g.flagCaptured(player.curEntity);

		if (g.winningTeam == "red") g.teamRedFlags++;
		else if (g.winningTeam == "blue") g.teamBlueFlags++;
		
		g.updateTeamStats();
		
		var totalEnemyTeamMembers = g.getTeamEnemies(player).Length;


		// Scales with the opposing team size, then with base distance. For example, a coefficient
		// of 10 and 3 enemies give 40; a distance factor of 0.01 × 200 then doubles it to 80.
		var bonusXP = Mathf.FloorToInt( Game.flagWinBonusCoef*(totalEnemyTeamMembers+1));
		bonusXP = Mathf.RoundToInt( bonusXP*Game.distBetweenBasesFlagWinBonusCoef*g.distBetweenBases );
		
		player.addXPearned( bonusXP );
		
		player.damageICausedSinceCapture = 0;
	}
	
	
	void FixedUpdate () {
		if (!isEnabled) return;
		
		foreach(var playerBot in bots) {
			// Each bot's brain advances once per physics step, and only while bots are enabled.
			playerBot.curEntity.botBrain.fixStepBot();
		}
	}
}
}
