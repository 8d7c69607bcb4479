/*
 * Runs a race round over Photon, from creating or joining a room to the results screen. On scene
 * start, the host or a single player builds the room's custom properties, and only in multiplayer
 * creates a room that exposes some of them to lobby listings; other clients join the chosen room
 * instead. startGame publishes the player's properties and agrees on one countdown start time
 * through the room property "startTimeRaceCountdown": the master writes it and the others read it.
 * It then places the start and finish markers at the first path point and runs the countdown
 * coroutine, which drives the stoplight and clock text and finally starts the car. When the player
 * finishes, sortThePlayerList rebuilds the CarInfo data from Photon player properties, sorts it by
 * rank and fills sortedPlayerListResults, which OnGUI draws as the results table.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
/// com.ootii.messages 2a2016
using Zalritor;

namespace Zalritor {
	public class GameManagerRace : GameManager {
		
		public GameObject raceFinishObj;
		public GameObject raceStartObj;
		/// <summary>
		/// Set in startGame from the instantiated finish object; finish() checks it for null before
		/// use.
		/// </summary>
		FinishBox finishBox;
		
		public GameObject carInfoPrefab;
		public Stoplight stoplight;

		public Texture bgResultsRace;
		public Texture lobbyBtnImg;

		/// <summary>
		/// Base column width on the results table: nickname gets three units, time two, and kills,
		/// xp and level one each, so the default 60 gives 180, 120, 60, 60 and 60 pixels.
		/// </summary>
		public int bgResultsRace_Xsep = 60; 
		public int bgResultsRace_Xpos = 20; // OLD: 120;
		/// <summary>
		/// Vertical space inserted above the first results row.
		/// </summary>
		public int bgResultsRace_Ypos; // OLD: 390;
		/// <summary>
		/// Added to the results background height to place the lobby-button area.
		/// </summary>
		public int returnToLobbyYPos = -100;
		/// <summary>
		/// Kept between calls to sortThePlayerList so later calls append newly found CarInfo
		/// objects to the earlier list.
		/// </summary>
		CarInfo[] sortedCarInfoList;

		/// <summary>
		/// Starts far above any real countdown so the first whole-second value is lower and gets
		/// recorded; OnGUI also treats any value above 9 as "Waiting For Players".
		/// </summary>
		int raceCountdownSecondsLeft = 999999;

		public GUIStyle activeStyle;
		/// <summary>
		/// Set once the race starts, which ends the countdown loop.
		/// </summary>
		bool raceStarted = false;
		Vector3 startPos;

		/// <summary>
		/// Spacing unit for the starting grid built by getStartPos.
		/// </summary>
		public int lineUpDistSep = 15;
		public float botDifficultyCoef = 0.2f;

		
		/// <summary>
		/// Calls base.doStart before anything else, then swaps in the race-specific results
		/// background.
		/// </summary>
		void Start () {
			base.doStart();
			bgResults = bgResultsRace;

			photon = GameObject.Find("Photon");
			sceneName = SceneManager.GetActiveScene().name;

			// Only the host or a single player builds room properties; every other client joins an
			// existing room by name.
			if (Game.isSinglePlayer || MainMenu.pIsHost) {
	            Hashtable customProps = new Hashtable();
	            // Create player properties
	            customProps.Add("levelName", sceneName);
	            customProps.Add("netVersion", Game.netVersion);
				// add ghost info
				customProps.Add("kills", 0);
				// Stored as a double because clients read it back with a (double) cast; the
				// countdown coroutine keeps polling while it is 0.
				customProps.Add("startTimeRaceCountdown", 0.0);
				// Stored as an int and cast back to GameState when a client checks whether the
				// room is still counting down.
				customProps.Add("curGameState", (int) GameState.Lobby);
				customProps.Add("countdownToRace", -1.0);
				// Game.totalTimeRaceCountdown is reassigned later in startRaceCountdown, so this
				// records the value held when the room is created.
				customProps.Add("totalTimeRaceCountdown", Game.totalTimeRaceCountdown);
				addRoomChoices(customProps);

				// These keys are the ones lobby listings can see before joining.
				string[] lobbyProperties = new string[] {"levelName", "countdownToRace", "netVersion", "curGameState", "curLevel", "roomNicknames"};

				int maxPlayers = Game.maxPlayers;
				if (!Game.isSinglePlayer)
				{
					RoomOptions roomOptions = new RoomOptions();
					roomOptions.CustomRoomProperties = customProps;
					roomOptions.CustomRoomPropertiesForLobby = lobbyProperties;
					// MaxPlayers is a byte, so this cast keeps only the low 8 bits of
					// Game.maxPlayers.
					roomOptions.MaxPlayers = (byte) maxPlayers;
					PhotonNetwork.CreateRoom(MainMenu.chosenRoomName, roomOptions, TypedLobby.Default);
				}
			} else {
				print("...PhotonNetwork.JoinRoom > MainMenu.pRoomName:"+MainMenu.chosenRoomName);
				PhotonNetwork.JoinRoom(MainMenu.chosenRoomName);
				// Started right after the join request, which completes asynchronously.
				StartCoroutine( checkConnection() );
			}
		} // Start
		
		
		/// <summary>
		/// Every value is stored as a string because readers parse them back with int.Parse or
		/// double.Parse on a string cast.
		/// </summary>
		public override void startGame () {
			print("GameManagerRace:StartGame()");
			
			// Create player properties
			myProps = new Hashtable();
			myProps.Add("xpEarned","0");
			myProps.Add("killsWon","0");
			// 999 marks "not ranked yet"; because sorting is by ascending rankWon, unranked cars
			// fall to the bottom.
			myProps.Add("rankWon","999");
			myProps.Add("rankWonElapsedTime","0");
			myProps.Add("honorPoints",""+phpLogin.honorPoints);
			myProps.Add("login","" + phpLogin.formLogin);
			myProps.Add("nickname","" + phpLogin.formNickname);
			myProps.Add("upgrades",phpLogin.getUpgradesTxt());
			myProps.Add("avatarConfig", PlayerPrefs.GetString(MTAvatar.prefName));



            PhotonNetwork.player.SetCustomProperties(myProps);

			// override if invalid
			if (Game.chosenCarNum-1 > carPrefabs.Length) {
				print (">>>>>>>>>>>>>>>>>>>>>>>> WARNING :  chosenCar does not exist!");
				Game.chosenCarNum = 1;
			}
			// Car numbers are 1-based, so 0 is replaced by the first car.
			if (Game.chosenCarNum == 0) {
				Game.chosenCarNum = 1;
			}
			
			// create my carInfo
			createCarInfoFor(g.client.drivingCar);


			if (Game.isSinglePlayer) {
				g.startTimeRaceCountdown = Time.time;
			} else {
				// The master stamps the shared start time from the Photon server clock so that
				// every client counts down from the same moment.
				if (PhotonNetwork.isMasterClient) { 
					g.startTimeRaceCountdown = PhotonNetwork.time;
					PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"] = g.startTimeRaceCountdown;
					PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
				} else {
					g.startTimeRaceCountdown = (double) PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"];
				
					// A joining client that finds the room past Countdown leaves instead of
					// entering a race already under way.
					if ((GameState) PhotonNetwork.room.CustomProperties["curGameState"] != GameState.Countdown) {
						print("PROBLEM:  Mode is NOT countdown .. assume Race Already Started - Go Back To Lobby");
						LeaveRoom();
					}
				}
			}

			// Both markers are placed at the first path point, facing the way the client car
			// faces.
			GameObject raceStart = Instantiate(raceStartObj, g.paths.points[0].position, g.client.tf.rotation);
			GameObject raceFinish = Instantiate(raceFinishObj, g.paths.points[0].position, g.client.tf.rotation);
			finishBox = raceFinish.GetComponentInChildren<FinishBox>();
			//searching for component is okay, because this happens once, at race Start
			
			if (Game.chosenPhase == Game.kPhaseFreeRoam) {

				// Free roam skips the countdown and starts the car at once.
				g.client.gameObject.GetComponent<NetCar>().startRace();

			}
			else
			{
				// START RACE COUNTDOWN	
				StartCoroutine(startRaceCountdown());	
				
			}
			
		}//startGame
		
		/// <summary>
		/// Builds a two-column starting grid: odd slots sit lineUpDistSep to the left of tf and
		/// even slots to the right, and each pair moves 2× the spacing further forward. For
		/// example, with a spacing of 15, slot 4 is 15 to the right and 30 forward. Slots outside
		/// 1–6 get tf.position itself.
		/// </summary>
		public Vector3 getStartPos(Transform tf, int posNum) {
			Vector3 pos = tf.position;
			
			switch (posNum) {
				case 1:
					pos -= tf.right * lineUpDistSep;
					break;
				case 2:
					pos += tf.right * lineUpDistSep;
					break;
				case 3:
					pos -= tf.right * lineUpDistSep;
					pos += tf.forward * lineUpDistSep * 2f;
					break;
				case 4:
					pos += tf.right * lineUpDistSep;
					pos += tf.forward * lineUpDistSep * 2f;
					break;
				case 5:
					pos -= tf.right * lineUpDistSep;
					pos += tf.forward * lineUpDistSep * 4f;
					break;
				case 6:
					pos += tf.right * lineUpDistSep;
					pos += tf.forward * lineUpDistSep * 4f;
					break;
			}


			return pos;
		}
		
		
		/// <summary>
		/// Forwards the finish to the finish box, then rebuilds and sorts the results list.
		/// </summary>
		public override void finish () {
			// player finishes
			if (finishBox) {
				finishBox.finish();
			}
			
			

			sortThePlayerList();
		}
		
		/// START COUNTDOWN
		
		IEnumerator startRaceCountdown() {
			// The car stays frozen until NetCar.startRace releases it at the end of the countdown.
			g.client.drivingCar.startFreezeMode();

			g.cam.startCam();

			// SP has faster countdown
			Game.totalTimeRaceCountdown = 40.0;
			if (Game.isSinglePlayer) {
				Game.totalTimeRaceCountdown = 6.0;
			}
			else if (PhotonNetwork.countOfPlayers <= 1)
			{
				Game.totalTimeRaceCountdown = 6.0;
			}

			StartCoroutine( g.setGameState(GameState.Countdown) );
			
			// wait until startTime is loaded
			while (g.startTimeRaceCountdown == 0) {
				
				// Polls every 0.1 s until a nonzero start time exists. Single player uses local
				// Time.time, the master stamps and publishes PhotonNetwork.time, and other clients
				// read the room property, treating a missing room as 0 so they keep waiting.
				if (Game.isSinglePlayer) {
					g.startTimeRaceCountdown = Time.time;
				} else {
					if (PhotonNetwork.isMasterClient) {
						g.startTimeRaceCountdown = PhotonNetwork.time;
						if (g.startTimeRaceCountdown > 0) {
							print("__NEW startTime:"+ g.startTimeRaceCountdown);
							PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"] = g.startTimeRaceCountdown;
							PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
							break;
						}
		        	} else {
	        			if (PhotonNetwork.room != null) {
	        				g.startTimeRaceCountdown = (double) PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"];
	        			} else {
	        				g.startTimeRaceCountdown = 0;
	        			}
			        	if (g.startTimeRaceCountdown > 0) {
			            	break;
			            }		        		
		        	}
				}
				
				
	        	yield return new WaitForSeconds(0.1f);
	        }
	        
	        /// RACE BEGIN countdown
	        while (!raceStarted && (Game.isSinglePlayer || PhotonNetwork.connected)) {

	        	
				// Runs roughly every 0.01 s; elapsed time is measured on the same clock that
				// produced the start time.
				double raceTime = Game.totalTimeRaceCountdown;
				
				
				if (Game.isSinglePlayer) {
					g.elapsedTime = Time.time - g.startTimeRaceCountdown;
				} else {
					g.elapsedTime = PhotonNetwork.time - g.startTimeRaceCountdown;
				}
				

				g.curTimeLeft = raceTime - g.elapsedTime;
				// For example, with 12.3 s elapsed of 40, curTimeLeft is 27.7 and secondsLeft is
				// 27.
				int secondsLeft = Mathf.FloorToInt( (float) g.curTimeLeft); 
				// raceCountdownSecondsLeft only decreases, so the master writes countdownToRace at
				// most once per whole second instead of every iteration.
				if (secondsLeft < raceCountdownSecondsLeft) {
					raceCountdownSecondsLeft = secondsLeft;
					if (!Game.isSinglePlayer && PhotonNetwork.isMasterClient) {
						setMyRoomProp("countdownToRace", (double) raceCountdownSecondsLeft);
					}
				}

				// The flag girl starts at 6 s left and the lights at 3 s; each is triggered only
				// while its own active flag is false.
				if (stoplight != null) {
					if (!stoplight.isFlagGirlActive) {
						if (g.curTimeLeft <= 6.0) {
							stoplight.startFlagGirl();
						}
					}
					if (!stoplight.isActive) {						
						if (g.curTimeLeft <= 3.0) {
							StartCoroutine(stoplight.startCountdown());
						}
					}
				} else {
					print("WARNING! stoplight is null!");
				}
				
				
				// The race begins when less than one second is left, so the clock of the master (or
				// single player) never shows zero; with 40 s total this fires once about 39 s have elapsed.
				if (g.curTimeLeft < 1.0 && (Game.isSinglePlayer || PhotonNetwork.isMasterClient || g.curTimeLeft < -1)) {
					print("----------------------------------------------------");
					print("Start Race!");
					raceStarted = true;
					// Non-master clients reach here only once curTimeLeft drops below -1, so they
					// start about 2 s after the master.
					if (Game.isSinglePlayer || PhotonNetwork.isMasterClient || g.curTimeLeft < -1) {
						g.client.gameObject.GetComponent<NetCar>().startRace();
					}
					// 4.   --------------------------    BEGIN RACE!	
					
					
					g.canvasGame.txtClock.text = "";
					// Zeroed so other readers of curTimeLeft don't see the negative leftover.
					g.curTimeLeft = 0;
					
					break;
			    }
			    // Redrawn on every iteration; in a race-starting iteration the break above skips
			    // this, leaving the clock blank.
			    g.canvasGame.txtClock.text = Game.getClockTxt((float)g.curTimeLeft, false);	
			    
				yield return new WaitForSeconds(0.01f);
			} // while
		} // CountdownRace
		
		
		
		/// <summary>
		/// Spawns the client car, resets its inactivity timer so the logout check in Update starts
		/// fresh, starts bots, then switches to Battle for Capture The Flag or Racing otherwise.
		/// </summary>
		public void StartRace() {
			// 1. SPAWN STUFF~!
			print("StartRace() > startClient()");
			startClient("red");
			g.client.timeOfLastActivity = Time.time;
			
			botManager.startSpawnBots();

			
			// 2.   --------------------------    START GAME!	
			StartCoroutine(g.setGameState(Game.arenaMode == ArenaMode.CaptureTheFlag ? GameState.Battle : GameState.Racing));
			
		}
		
		/// END COUNTDOWN
		
		public override int getMyRankPointsEarned(int rankWon) {

			print("getMyRankPointsEarned for RANK:"+rankWon);
			int rankPoints = 0;
			// Only phases ordered before kPhaseKillAll award rank points; later phases return 0 at
			// once.
			if (Game.chosenPhase < Game.kPhaseKillAll) {
				// Points = totalRacers - rank + 1, so with 6 racers first place earns 6 and sixth
				// earns 1; a rank of 0 or above maxPlayers earns nothing.
				if (rankWon > 0 && rankWon <= Game.maxPlayers) {
					rankPoints = Game.totalRacers - rankWon + 1;
					print("Game.totalRacers:"+Game.totalRacers);
					print("SO rankPoints="+rankPoints);
				} else {
					print("getMyRankPointsEarned:WARNING rankWon is either 0, or "+rankWon+" >=Game.maxPlayers:"+Game.maxPlayers);
				}
				
				// Happens when the rank exceeds totalRacers, for example rank 5 with 3 racers
				// gives -1, which is clamped to 0.
				if (rankPoints < 0) {
					print("WARNING: points<0 so defaulting to 0");
					rankPoints = 0;
				}
			} else {
				print("Game.chosenPhase="+Game.chosenPhase+", so No Rank Points Earned!");
				return 0;
			}
			print ("rankPoints="+rankPoints);
			return rankPoints;
		} // getMyRankPointsEarned
		
		 
		
		//////////////////  CarInfo 	
		
		private void createCarInfoFor(mgCar _car) {
			// Creates a bare scene object holding only the actor ID; all other CarInfo fields are
			// filled in by updateCarInfo.
			GameObject carInfoObj = new GameObject ("CarInfo"+_car.player.nickname);
			CarInfo carInfo = carInfoObj.AddComponent<CarInfo>();
			carInfo.actorID = _car.player.photonID;
			print("createCarInfoFor: photonID="+carInfo.GetComponent<CarInfo>().actorID);
		}//createCarInfo
		
		/// <summary>
		/// Looks up the CarInfo by actor ID, creating it if missing, then copies the car's and
		/// player's current results into it.
		/// </summary>
		public override void updateCarInfo(VehicleEntity _car) {

			print ("========= updateCarInfo ============"+_car.player.actorID);
			CarInfo cI = getCarByActorID( _car.player.actorID );
			if (cI == null) {
				createCarInfoFor((mgCar) _car);
				cI = getCarByActorID( _car.player.actorID );
			}

			cI.killsWon = _car.player.killsWon;
			cI.rankWon = _car.rankWon;
			cI.rankWonElapsedTime = _car.rankWonElapsedTime;
			cI.xpEarned = _car.player.xpEarned;
			cI.curXP = _car.player.curXP;
			cI.curLevel = _car.player.curLevel;
			cI.nickname = _car.player.nickname;
			cI.isBot = _car.player.isBot;
			cI.isClient = _car.player.isClient;


		} // updateCarInfo
		
		private CarInfo getCarByActorID(int actorID) {
			// Scans every CarInfo in the scene on each call and returns the first with a matching
			// ID, or null if none matches.
			CarInfo[] carInfos = FindObjectsOfType( typeof(CarInfo) ) as CarInfo[];
			foreach ( CarInfo c in carInfos) {
				if (actorID == c.actorID) {
					return c;
				}

			}
			return null;
		} // getCarByActorID
		

		
		// RAW DAT DATA FROM PHOTON ONLY
		private void updateCarInfoPhotonPlayers() {
			// In multiplayer, rebuilds each car's result fields from the properties every player
			// published, then copies them into that car's CarInfo.
			print ("--------------updateCarInfoPhotonPlayers()----------------");
			
			print ("PhotonNetwork.playerList.Count="+PhotonNetwork.playerList.Length);
			foreach (PhotonPlayer pl in PhotonNetwork.playerList) {
				// Properties are published as strings; a missing key defaults to 0 kills and rank
				// 999.
				int killsWon = pl.CustomProperties["killsWon"] != null ? int.Parse((string)pl.CustomProperties["killsWon"]) : 0;
				int rankWon = pl.CustomProperties["rankWon"] != null ? int.Parse((string)pl.CustomProperties["rankWon"]) : 999;
				
				mgCar _car = g.getPlayerWithActorID(pl.ID).drivingCar;
				if (_car != null) {
					if (getCarByActorID(pl.ID) == null) {
						createCarInfoFor(_car);
					} 
					
					// The local player's car already holds its own values, so only remote cars are
					// reset and refilled from properties.
					if (_car.player.isClient) { 
						updateCarInfo(_car);	
					} else {
						
						//OTHER PLAYER
						_car.player.killsWon = 0;
						// Reset first so a remote player who hasn't published kills or a rank
						// shows 0 and 999 rather than stale values.
						_car.rankWon = 999;
						if (pl.CustomProperties["killsWon"] != null) {
							_car.player.killsWon = killsWon;
						}
						if (pl.CustomProperties["rankWon"] != null) {
							_car.rankWon = rankWon;
						}
						if (pl.CustomProperties["rankWonElapsedTime"] != null) {
							_car.rankWonElapsedTime = double.Parse((string)pl.CustomProperties["rankWonElapsedTime"]);
						}
						if (pl.CustomProperties["xpEarned"] != null) {
							_car.player.xpEarned = int.Parse((string) pl.CustomProperties["xpEarned"]);
						}
						if (pl.CustomProperties["honorPoints"] != null) {
							// Total XP is honor points plus the XP earned this round, for example
							// 100 + 25 = 125, which assignLevel then turns into a level.
							_car.player.curXP = int.Parse((string)pl.CustomProperties["honorPoints"]) + _car.player.xpEarned;
						}
						_car.player.assignLevel(_car.player.curXP);


						
						// this updates carInfo with that updated data
						updateCarInfo(_car);
							
					} // other
				} // mgCar found
			} // PhotonPlayer
		} // updateCarInfoPhotonPlayers
		


		
		/// <summary>
		/// Fills sortedPlayerListResults with one Hashtable per CarInfo, in rank order, for the
		/// results screen in OnGUI.
		/// </summary>
		public override void sortThePlayerList() {
			
			if (!Game.isSinglePlayer) {
				updateCarInfoPhotonPlayers();
			}
			
			
			if (sortedCarInfoList != null && sortedCarInfoList.Length > 0) {
				print("APPENDING sortedPlayerList, count is now:"+ sortedCarInfoList.Length);
				// add new players that might have been added since last time
				sortedCarInfoList = sortedCarInfoList.Union( FindObjectsOfType( typeof(CarInfo) ) as CarInfo[] ).ToArray();
		    } else {
		 		print ("ALERT! sortedPlayerList has no information yet, so creating one based on typeof(CarInfo)'s in the room!");
		 		sortedCarInfoList = FindObjectsOfType( typeof(CarInfo) ) as CarInfo[];
			}
			
			
			// Sorts by ascending rankWon, so rank 1 comes first and 999 (unranked) comes last.
			Array.Sort(sortedCarInfoList, new CarInfoPlayerCompare());
			
			//prep for GUI  
			sortedPlayerListResults = new Hashtable[sortedCarInfoList.Length];
			int i = 0;
			foreach ( CarInfo carInfo in sortedCarInfoList) {
				

				// For example, 37 XP with a coefficient of 0.5 gives floor(18.5) = 18; the same
				// number is shown as both "xp" and "total".
				int rankPointsEarned = Mathf.FloorToInt(carInfo.xpEarned * Game.xpCoef);

				string nickname = carInfo.nickname;
				string killsWon = ""+carInfo.killsWon;
				string rankWonTime = ""+carInfo.rankWonElapsedTime;
				string xpEarned = "+" +rankPointsEarned;
				int totalXP = rankPointsEarned;

				string level = ""+carInfo.curLevel;


				
				sortedPlayerListResults[i] = new Hashtable();
				sortedPlayerListResults[i]["name"] = nickname;
				sortedPlayerListResults[i]["rankWonElapsedTime"] = rankWonTime;
				// Bot rows get no kills, xp, total or level entries, so those lookups come back
				// null when the table is drawn.
				if (!carInfo.isBot) {
					sortedPlayerListResults[i]["kills"] = killsWon ;
					sortedPlayerListResults[i]["xp"] = xpEarned;
					sortedPlayerListResults[i]["total"] = ""+totalXP;
					sortedPlayerListResults[i]["level"] = level;
				}
				sortedPlayerListResults[i]["isPlayer"] = carInfo.isClient;
				
				i++;
			} // foreach

			
        } //   sortPlayerList
		
		// HIGH LEVEL METHODS
		void Update () {

			
			// Inactivity is checked only while racing in a room with a client car present.
			if ( g.gameState == GameState.Racing && PhotonNetwork.room != null && g.client) {


				if (Time.time - g.client.timeOfLastActivity > inactivityLogout) {
					// After the idle limit there is a 10 s grace countdown. For example, with a
					// limit of 60 and 63.2 s idle, ceil(6.8) gives 7; a notice is shown each time
					// the number changes, and the room is left once it reaches 0 or less.
					logoutCountdown = Mathf.CeilToInt(inactivityLogout + 10 - (Time.time - g.client.timeOfLastActivity));

					if (logoutCountdown != prevLogoutCountdown) {
						if (logoutCountdown > 0) {
							g.inform("[INACTIVE] You will be logged out in:"+logoutCountdown);
						} else {
							LeaveRoom();
						}
						prevLogoutCountdown = logoutCountdown;
					}
				}

			}

			
		} //Update
		
		
		
		///////////////////// GUI ////////////////////////////
		
		void OnGUI() {
			

			// Drawn before any early return, so the menu button is available even while
			// connecting.
			if (GUI.Button(new Rect(0, 0, 50, 24), "MENU")) {
        		g.cam.gameObject.SendMessage("toggleVisibleOptionMenu");
		    }
			
			
			if (!Game.isSinglePlayer) {
				// Without a room in multiplayer, only the connection status is drawn; it switches
				// to "Room is Unavailable!" once the attempt is within 3 s of its timeout.
				if (PhotonNetwork.room == null) {
					if (attemptingRoomConnection) {
						Rect connectingRect = new Rect( Screen.width/2 - 60, Screen.height/2 - 25, 
													   150, 50);
						if (attemptingRoomConnectionSecs < attemptingRoomConnectionTimeout-3) {
							GUI.Label( connectingRect, " ... Connecting ... ");
						} else {
							GUI.Label( connectingRect, "Room is Unavailable!");
						}
					}
					return;
				}
			}
			if (Game.optionsMenuVisible) {
				return;
			}
			
			GUI.skin = customSkin;
			
			// Rebuilt on every GUI call from the current skin's button style.
			activeStyle = new GUIStyle(GUI.skin.button);
			GUIStyle headerBigStyle = GUI.skin.GetStyle("headerBig");
			GUIStyle headerStyle = GUI.skin.GetStyle("header");
			
			// These alignment changes go into the shared skin styles and stay in effect for later
			// GUI calls.
			GUI.skin.label.alignment = TextAnchor.MiddleCenter;
			headerBigStyle.alignment = TextAnchor.MiddleCenter;
			
			// Accumulated time used to make the client's own results row blink.
			cGUIframeTime += Time.deltaTime;
			
			if (g.gameState == GameState.Countdown) {
				
				GUILayout.FlexibleSpace();
				
				// Sits near the bottom of the screen during the final seconds, and moves to 15%
				// height while more than 9 s remain.
				Rect rectCountdown = new Rect(Screen.width/2 - 200, Screen.height*0.9f, 400, 800);
				if (raceCountdownSecondsLeft > 9) {
					rectCountdown.y = Screen.height*0.15f;
				}
				
				
				GUILayout.BeginArea ( rectCountdown );
				GUILayout.BeginVertical();
				GUILayout.BeginHorizontal();
				// More than 9 s shows "Waiting For Players", 4–9 s shows "GET READY!", and 3 s or
				// less shows nothing, leaving the stoplight in view.
				if (raceCountdownSecondsLeft > 9) {
					GUILayout.Label( "Waiting For Players", headerBigStyle, GUILayout.Width(400) );
				} else if (raceCountdownSecondsLeft > 3) {
					GUILayout.Label( "GET READY!", headerBigStyle, GUILayout.Width(400) );
				}
				GUILayout.EndHorizontal();
				GUILayout.EndVertical();
				GUILayout.EndArea();
			}


			if (cInformKillTexture > 0) {
				// Counts down the display time of the XP popup.
				cInformKillTexture -= Time.deltaTime;

				string xpTxt = "+"+curInformKillTextureXP;
				// A particular sponsor value shows the XP as a dollar amount instead of an "xp"
				// suffix.
				if (Game.sponsor == "beldatro") {
					xpTxt = "+ $"+curInformKillTextureXP;
				} else {
					xpTxt = "+" + curInformKillTextureXP + "xp";
				}

				GUIStyle yourStyle = GUI.skin.GetStyle("huge");

				float xPos = 0f;
				float yPos = Screen.height*0.6f;

				// The same text is drawn three times: a dark copy offset +4, a red copy offset -2,
				// then the green text on top, to give a glow.
				Rect innerGlowTextRect = new Rect(xPos+4, yPos+4, Screen.width, Screen.height);
				yourStyle.normal.textColor = new Color(0.1f, 0.15f, 0.1f);
				GUI.Label(innerGlowTextRect, xpTxt, yourStyle);

				Rect outerGlowTextRect = new Rect(xPos-2, yPos-2, Screen.width, Screen.height);
				yourStyle.normal.textColor = new Color(0.5f, 0, 0);
				GUI.Label(outerGlowTextRect, xpTxt, yourStyle);

				Rect textRect = new Rect(xPos, yPos, Screen.width, Screen.height);
				yourStyle.normal.textColor = new Color(.2f, 1f, 0.2f);
				GUI.Label(textRect, xpTxt, yourStyle);

			}



			
			/////////     PLAYER LIST 
			
			if ( (sortedPlayerListResults != null && sortedPlayerListResults.Length == 0) ) {
				print("WARNING: sortedPlayerListResults.Length==0");
			}
			
			if (g.gameState == GameState.FinishRace &&
				(sortedPlayerListResults != null && sortedPlayerListResults.Length > 0)) {
				g.canvasGame.txtClock.text= "";
				Rect targetRect = new Rect( Screen.width/2 - bgResults.width/2, -50,
											bgResults.width, bgResults.height);
				GUI.Label(targetRect, bgResults);
				// PLAYER LIST	
				GUILayout.BeginArea(targetRect);
				GUILayout.BeginVertical();
					
				GUILayout.BeginVertical();
					
					

					GUILayout.Space(bgResultsRace_Ypos);
					
					int k=0;
					for (int i=0; i < sortedPlayerListResults.Length; i++) {
						
						
						// Rows whose finish time is 0 are skipped, and k numbers only the rows
						// that are shown, so the displayed places run 1, 2, 3 without gaps.
						double rankWonTime = (double.Parse((string)sortedPlayerListResults[i]["rankWonElapsedTime"]));
						string time = Game.getClockTxt((float)rankWonTime, true);
						
						if (rankWonTime != 0) {
							k++;
							
							string nickname = "#"+k+". " + (string) sortedPlayerListResults[i]["name"] + ":"; 	
						    string killsWon = (string) sortedPlayerListResults[i]["kills"];
						    string xpEarned = (string) sortedPlayerListResults[i]["xp"];
						    string totalXP = (string) sortedPlayerListResults[i]["total"];
						    string level = (string) sortedPlayerListResults[i]["level"];
						
							bool _isClient = (bool)sortedPlayerListResults[i]["isPlayer"];
							GUI.skin.label.alignment = TextAnchor.MiddleLeft;
							headerStyle.normal.textColor = GameManager.clr_brightBlue2;
							if (Game.sponsor == "beldatro") {
								headerStyle.normal.textColor = GameManager.clr_brightBlue3;
							}
							// The client's row is blue while the timer is up to 0.3 s and white
							// above it; resetting past 0.6 s makes a blink cycle of about 0.6 s.
							if (_isClient && cGUIframeTime > 0.3) {
								headerStyle.normal.textColor = Color.white;

								if (cGUIframeTime > 0.6) {
									cGUIframeTime = 0;
								}
							}

					    	int extraWidth = bgResultsRace_Xsep;
					    	
					    	GUILayout.BeginVertical();
					    	GUILayout.BeginHorizontal();
					    	
					    	GUILayout.Space(bgResultsRace_Xpos); // OLD: 220 for heavy bodies? was 160
					    	
					    	GUILayout.Label( nickname , headerStyle, GUILayout.Width(extraWidth*3)  );
							GUILayout.Label( time , headerStyle, GUILayout.Width(extraWidth*2) );
						    GUILayout.Label( killsWon  , headerStyle, GUILayout.Width(extraWidth) );
						    GUILayout.Label(   xpEarned , headerStyle, GUILayout.Width(extraWidth) );
						   GUILayout.Label( level , headerStyle, GUILayout.Width(extraWidth) );
						
						    GUILayout.EndHorizontal();
						    GUILayout.EndVertical();
						} // rankWonTime != 0
					} // for k
					
					GUILayout.EndVertical();
					
				GUILayout.EndVertical();
				GUILayout.EndArea();

				// RETURN TO LOBBY
				GUILayout.BeginArea( new Rect (Screen.width/2 - bgResults.width/2, 
											   bgResults.height + returnToLobbyYPos, 
											   bgResults.width, bgResults.height ));
				GUILayout.BeginVertical();	

				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
					
				headerBigStyle.normal.textColor = Color.white;
				
				// The next-round countdown is shown here, and the room is left as soon as it
				// reaches 0 or less, checked on every GUI call.
				GUILayout.Label (""+g.countdownToNextRound, headerBigStyle);
				
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				if (g.countdownToNextRound <= 0) {
					LeaveRoom();
				}



				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUI.skin.label.alignment = TextAnchor.MiddleCenter;
				// Uses the image button when one is assigned, otherwise a text button; both leave
				// the room.
				if (lobbyBtnImg != null) {
	            	if (GUILayout.Button (lobbyBtnImg)) {
	                	LeaveRoom();
					}
				} else { 
	            	if (GUILayout.Button ("<< Lobby")) {
	                	LeaveRoom();
					}
				}
				// The external games button is offered from level 2 up, except under that same
				// sponsor value; it calls both a browser JavaScript open and Application.OpenURL.
				if (phpLogin.curLevel >= 2  && Game.sponsor != "beldatro") {
					GUILayout.Space(180);	
			    	if (GUILayout.Button ("Games >>")) {
					    Application.ExternalEval("window.open('http://games.example', '_top');");
					    Application.OpenURL ("http://games.example");
					}
				}



				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();


				GUILayout.EndVertical();
				GUILayout.EndArea();

				
			} else {
				// BETWEEN ROUNDS
				if (Game.sponsor != "beldatro") {
					// Outside the results screen, the player sidebar is drawn unless the sponsor
					// value matches.
					GUI_DrawPlayers();
				}

			}
			
		} // OnGUI
		
		/// <summary>
		/// Lists every Photon player in a narrow left-hand column with nickname, level from their
		/// CarInfo (0 if none exists yet) and kills when published.
		/// </summary>
		public void GUI_DrawPlayers() {
			
			// PLAYER LIST	
				GUILayout.BeginArea( new Rect(10,60,100,400));
				GUILayout.BeginVertical();

					GUI.skin.label.normal.textColor = Color.white;
					GUI.skin.label.alignment = TextAnchor.MiddleLeft;

						string result = "";
						foreach (PhotonPlayer player in PhotonNetwork.playerList )
						{
							CarInfo _car = getCarByActorID(player.ID);
							int lvl = 0;
							if (_car != null) {
								lvl = _car.curLevel;
							}
		
							GUILayout.BeginHorizontal();
							result = (string) player.CustomProperties["nickname"];
							result += "\nLvl: "+lvl;
							if (player.CustomProperties["killsWon"] != null) {
								result += "\nK: "+ (string) player.CustomProperties["killsWon"];
							}
							GUILayout.Label (result);

							GUILayout.EndHorizontal();
						}
					
				GUILayout.EndVertical();
				GUILayout.EndArea();
		}
		
		public class CarInfoPlayerCompare : Comparer<CarInfo> {
	
		    public override int Compare( CarInfo playerX, CarInfo playerY)
		    {
		        // Ascending by rankWon; for example, 2 against 999 gives a negative result, so
		        // rank 2 sorts first.
		        return playerX.rankWon - playerY.rankWon;
		    }
		}
		
		
	}
}
