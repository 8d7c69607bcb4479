using System;
using UnityEngine;
using System.Collections.Generic;


namespace Zalritor
{
		public class Player : MonoBehaviour, IComparable<Player>
		{
				public GameObject startCarPrefab;
				public bool isClient;
				public bool canExitCar;
		
				[HideInInspector]
				public mgNetPlayer netPlayer;
				[HideInInspector]
				public mgCar drivingCar;
				[HideInInspector]
				public PlayerEntity curEntity;
				
				[HideInInspector]
				public Transform tf;
				[HideInInspector]
				public bool isActive = true;
				[HideInInspector]
				public float secsSinceKilled = 100;
				[HideInInspector]
				public float fallDamageProtection = 100;
				[HideInInspector]
				public Vector3 prevDeathPos = Vector3.zero;
				[HideInInspector]
				public bool isAdmin;
				[HideInInspector]
				public bool reported;
		
				[HideInInspector]
				public bool isInCar;
				[HideInInspector]
				public int netID;
				[HideInInspector]
				public bool isBot;
				[HideInInspector]
				public bool isRaceBot;
				[HideInInspector]
				public bool isEnemy;
				private bool _isOutOfBounds;
				[HideInInspector]
				public float timeOfLastActivity;
				public int xpEarned;
				[HideInInspector]
				public int flagsWon;
				[HideInInspector]
				public int killsWon;
				[HideInInspector]
				public bool addedMyHonorPoints;
				[HideInInspector]
				public int cFreezeMode;
				[HideInInspector]
				public int curXP;
				[HideInInspector]
				public int curLevel;
				[HideInInspector]
				public float dmgLocalPlayerCaused;
				[HideInInspector]
				public float damageICausedSinceCapture;
				
				[HideInInspector]
				public Nametag nametag;
				public string teamName = string.Empty;
				public string enemyTeamName = string.Empty;
				
				public TeamName teamNameEnum;
				public TeamName enemyTeamNameEnum;
				
				public string nickname = "Unnamed";
				[HideInInspector]
				public bool killedHoldingFlag;
				public int photonID;
				public int actorID;
		
				[HideInInspector]
				public int rankWon;
				[HideInInspector]
				public double rankWonElapsedTime;
				[HideInInspector]
				public bool countdownFreeroamActive;
		
				//ZOMBIE
				[HideInInspector]
				public Transform startposT;
				[HideInInspector]
				public bool botIsFinished;
		
				private float prevSuicideTime;
				private float cCommitingSuicide;
		
				private Game g;

				public Dictionary<int, float> damageRecord;
				
				#region timing
				[HideInInspector]
				private float _monWindowStart;     // when we last reset the frame counter
				[HideInInspector]
				private int   _monFrameCount;      // frames since _monWindowStart

				private const float MONITORING_INTERVAL_SEC = 5f; // how often to refresh FPS
				#endregion

				[HideInInspector]
				public float distanceThisRound;
				[HideInInspector]
				public float maxSpeedThisRound;
				[HideInInspector]
				public int deathsThisRound;
				[HideInInspector]
				public float dmgTakenThisRound;
				[HideInInspector]
				public Vector3 _prevTrackPos;
		
				public float totalDmgDealt;
				public float totalDmgTaken;
		
		        [HideInInspector]
				public bool isOutOfBounds
				{
						get { return _isOutOfBounds; }
						set
						{
								// The message is only shown or cleared when the value changes.
								// Setting the same value every frame does not repeat it.
								if (!_isOutOfBounds && value) // TRUE and previous FALSE
								{
										Game.s.informBottom("Get Back to Battle!", 2);
								}
								else if (_isOutOfBounds && !value) // FALSE and previous TRUE
								{
										Game.s.informBottom(string.Empty, 2);
								}
								_isOutOfBounds = value;

						}
				}

				private void Awake()
				{
						g = Game.s;
						tf = transform;
						netPlayer = GetComponent<mgNetPlayer>();          
				}
				/// <summary>
				/// Anything derived from UnityEngine.Object is checked against null to see
				/// if it's destroyed.  In this case we want our dictionary keys to be equal.
				/// If they are UnityEngine.Object subclasses like our Team.cs, then they
				/// check if its destroyed instead of if they are equal.  We don't want that.
				/// </summary>
				public override bool Equals(object p)
				{
						//p will be null if the other one is destroyed
						Player other = p as Player;
						if (other == null)
								return false;
					// Two Player objects count as equal when their actorID values match, even if
					// they are different instances. This keeps dictionary keys stable across
					// instances for the same actor.
					return GetHashCode() == other.GetHashCode();
				} 
				public override int GetHashCode()
				{
					return actorID;
				}

				public int CompareTo(Player other)
				{
						// A null argument compares as equal (0) rather than ordering first.
						// Sorting with null entries will not push them to either end.
						if (other == null)
								return 0;
						return GetHashCode().CompareTo(other.GetHashCode());
				}
				public int CompareTo(int other)
				{
						return GetHashCode().CompareTo(other);
				}

				void OnDestroy()
				{
					// The nametag lives on its own object, so it is removed here to avoid leaving
					// it behind.
					if (nametag)
					{
						Destroy(nametag.gameObject);
					}
				}
        
				public void init(bool _isPlayer, int _photonID,
						int _actorID, int _chosenEntityNum = 1, bool _isBot = false)
				{
						g = Game.s;
						
						isClient = _isPlayer;
						if (isClient)
						{
								g.client = this;
								print("ASSIGN g.client="+this);
						}
				
						isBot = _isBot;
						   
						photonID = _photonID;
						actorID = _actorID;

						//If we hide bot nametags, then don't add a nametag component
						if (!isBot || !g.hideBotNames)
						{
								nametag = GetComponent<Nametag>();
								if (nametag == null)
								{
										nametag = this.gameObject.AddComponent<Nametag>();
								}
						}
						
						if (!isBot)
						{
								if (Game.netOff)
								{
										curEntity = FindObjectOfType(typeof(PlayerEntity)) as PlayerEntity;
										print ("Game.netOff!");
								}
								else
								{
										// carPrefabs is zero-based while the chosen number starts
										// at 1. The default of 1 picks the first prefab.
										GameObject carGO = GameObject.Instantiate(
												g.gameManager.carPrefabs[_chosenEntityNum - 1],
												tf.position, tf.rotation);
										curEntity = carGO.GetComponent<PlayerEntity>();
								}		
						}
						else
						{
								curEntity = gameObject.GetComponent<PlayerEntity>();
						}
						
						curEntity.init();
						
						// The weight choice is stored per login and car, and defaults to 1 when
						// unset. Index 0 gives the light variant, 1 leaves the stats unchanged and
						// 2 gives the heavy variant. Any stored value outside 0..2 throws when the
						// arrays below are indexed. It is the local player's choice, so bots and
						// remote players keep 1.
						int weightIndex = isClient ? PlayerPrefs.GetInt(phpLogin.formLogin + "." + Game.chosenCarNum + ".weight", 1) : 1;
						
						// These multipliers are applied on top of the prefab values. For example,
						// weight 2 turns a mass of 1000 into 1220, scales friction by 0.985, cuts
						// max angular velocity to 0.75 of its value and grows the car to 1.1 times
						// its size.
						float[] mass = new float[]{0.82f,1,1.22f};
						float[] friction = new float[]{1.004f,1,0.985f};
						float[] maxAngVel = new float[]{1.3f, 1, 0.75f};
						float[] scale = new float[]{0.9f, 1, 1.1f};

						mgCar car = curEntity as mgCar;
						if (car != null)
						{
								car.rb.mass *= mass[weightIndex];
								car.groundFrict *= friction[weightIndex];
								car.maxAngVel *= maxAngVel[weightIndex];  
								// The rigidbody limit has to be copied after maxAngVel is scaled,
								// or physics would keep the unscaled cap.
								car.rb.maxAngularVelocity = car.maxAngVel;

								car.tf.localScale *= scale[weightIndex];
								Logger.Log("WEIGHT=" + weightIndex + " mass=" + 
									car.rb.mass + " maxAngVel=" + car.maxAngVel +
									" rbMaxAng=" + car.rb.maxAngularVelocity + 
									" groundFrict=" + car.groundFrict + 
									" chosenCarNum="+Game.chosenCarNum);
						}
						else
						{
								Logger.Log("WEIGHT=" + weightIndex + "  mgCar not found on curEntity");
						}
						
						curEntity.insertPlayer(this);
						
						if (isClient)
						{
								if (Game.isSinglePlayer)
								{
									this.nickname = "You";
								}
								else
								{
									this.nickname = phpLogin.formNickname;
								}
						}	
				}

				public void die(PlayerEntity.InjuryCause injuryCause)
				{
						if (tf == null)
						{
								print("OOPS! transform is null on Player.cs");
								return;
						}
				
						prevDeathPos = tf.position;

						// Dying cancels any reset that is still counting down, so FixedUpdate will
						// not self-destruct again after the death.
						cCommitingSuicide = 0;
						deathsThisRound++;

						// If we die, but the Player Entity health doesn't report a death, make it die
                        if (curEntity.health > 0)	
						{
						    curEntity.updateHealth(0, injuryCause);
						}

				}
				
				public void revive() //This is done by the Server
				{
						curEntity.health = 100;
						killedHoldingFlag = false;
						secsSinceKilled = 0;
						// Clearing the record means kill credit only counts damage taken during
						// the current life.
						damageRecord = null;
				}


				//Convert TeamName.Blue to 'blue'
				public void assignTeam(TeamName newTeamNameEnum, bool showTeammateProtected=true)
				{
						assignTeam(newTeamNameEnum.ToString().ToLower(), showTeammateProtected);
				}

				public void assignTeam(string newTeamName, bool showTeammateProtected=true)
				{
						curEntity.showTeammateProtected = showTeammateProtected;

						this.teamName = newTeamName;

						// Any name other than "blue" gets the red enum, flag and base, including
						// "neutral". teamName itself keeps the passed string.
						if (newTeamName == "blue")
						{
								teamNameEnum = TeamName.Blue;
								enemyTeamName = "red";
								enemyTeamNameEnum = TeamName.Red;
								curEntity.targetFlag = g.flagRed;
								curEntity.homeBase = g.baseBlue;
						}
						else // Assign it red, by default
						{
								teamNameEnum = TeamName.Red;
								enemyTeamName = "blue";
								enemyTeamNameEnum = TeamName.Blue;
								curEntity.targetFlag = g.flagBlue;
								curEntity.homeBase = g.baseRed;
						}

						// assignIsEnemy reads g.client, so it only runs once the local player has
						// been assigned.
						if (g.client) 
								assignIsEnemy();

						if (drivingCar)
								drivingCar.assignTeam(this.teamName);
						if (nametag)
								nametag.assignTeam(this.teamName);
				}

				public void resetXPearned()
				{
						xpEarned = 0;
				}
		
				public int getXPearned()
				{
						return xpEarned;
				}
		
				public void addXPearned(int amount)
				{	
						xpEarned += amount;
					
						curXP += amount;
						print("addXPearned: " + amount + "  curXP=" + curXP);

						curLevel = Game.calcLevel(curXP);
						
						if (isClient)
						{
								g.gameManager.setMyCustomProp("honorPoints", "" + curXP);
								g.gameManager.setMyCustomProp("xpEarned", "" + xpEarned);
						}
				}
		
				public void assignLevel(int xp)
				{
						curXP = xp;
						curLevel = Game.calcLevel(curXP);
				}

				public void assignXPearned(int curXPearned)  //used for OTHER players that receive their XP through a CustomProperty
				{	
					xpEarned = curXPearned;
				}
				
				public void assignIsEnemy()
				{
					// Neutral counts as an enemy on either side, so two neutral players treat each
					// other as enemies.
					if (teamName != g.client.teamName || teamName == "neutral" || g.client.teamName == "neutral")
					{
						isEnemy = true;
					} 
					else
					{
						isEnemy = false;
					}
				}

				public void selfDestruct(string msg)
				{
						if (curEntity.health > 0)
						{
						    curEntity.addHealth(-100, PlayerEntity.InjuryCause.None);
						}

						if (drivingCar)
						{
								if (isClient && !Game.isSinglePlayer)
								{
										int topEnemyID = getGreatestEnemyID();

										//Find the highest damage causing enemy on the *Killed Client*
										if (g.client != null)
										{
												//Send the highest damage causing enemy if it apply's to the killed client
												if (topEnemyID != -1)
												{
														// The kill credit is broadcast before the
														// self-destruct notice, so peers see who gets the
														// kill first.
														netPlayer.photonView.RPC("RPCnewKill", PhotonTargets.All,
																topEnemyID, g.client.photonID);
												}

												// Send the kill to the server
												netPlayer.photonView.RPC("RPCselfDestruct", PhotonTargets.Others, 
														g.client.photonID, msg);
										}
								}
						}
				}

				public void recordDamageThisLife(int enemyPhotonID, float dmg)
				{
						// Damage is stored as a positive amount whatever sign the caller passes.
						// Repeat hits from the same enemy add up.
						dmg = Mathf.Abs(dmg);

						if (this.damageRecord == null)
						{
								damageRecord = new Dictionary<int, float>();
						}

						if (!damageRecord.ContainsKey(enemyPhotonID))
						{
								damageRecord.Add(enemyPhotonID, dmg);
						}
						else
						{
								damageRecord[enemyPhotonID] += dmg;
						}
				}
		
				private int getGreatestEnemyID()
				{
						// greatest starts at 0, so an enemy with only zero damage is never chosen.
						// -1 means there is no one to credit.
						int id = -1;
						float greatest = 0;
						if (this.damageRecord == null)
						{
								return -1;
						}

						foreach (KeyValuePair<int, float> kvp in damageRecord)
						{
								if (kvp.Value > greatest)
								{
										greatest = kvp.Value;
										id = kvp.Key;
								}
						}

						return id;
				}


				//Used only by the local host (the client), used to calc the damage, and send RPC to others, and also send
				//RPC to the host that we killed the player
				//   return the actual amount of damage applied (for Rammer Bonus Damage)
				public float doDamage(Player damagedPlayer, float dmg, Vector3 relativePos)
				{
						if ( damagedPlayer.curEntity.health <= 0.0f)
						{
								//..Do no damage, player is dead already
								return 0.0f; // Return the damage for Rammerbonus
						}

						// Incoming dmg is negative, meaning health to remove, so armorCoef shrinks
						// its magnitude. For example, -20 with an armorCoef of 0.5 becomes -10.
						dmg = dmg * damagedPlayer.curEntity.armorCoef; // If bonus armor, take less damage
						
						if (isClient)
						{
								// These totals are negated so they grow positive. A hit of -10
								// adds 10 to each.
								g.client.damageICausedSinceCapture += -dmg;
								damagedPlayer.dmgLocalPlayerCaused += -dmg;
								g.client.totalDmgDealt += -dmg; // Dmg done is a negative number.  We want it to be a positive #
						}

						// Hits involving a bot are applied locally. Hits between two humans go out
						// as an RPC to all peers instead.
						if (isBot || damagedPlayer.isBot)
						{
								if (damagedPlayer.isBot)
								{
										damagedPlayer.curEntity.botBrain.dmgByPlayer(this, dmg);
								}
								damagedPlayer.curEntity.addHealth(dmg, PlayerEntity.InjuryCause.Projectile);
				
							
								if (damagedPlayer.curEntity.health <= 0)
								{
										if (isClient)
										{
												botKilledByLocalPlayer(damagedPlayer.curEntity);
										}
										else
										{
												//This is a bot, taken care of by Server Master Client
												BotManager.s.botKillWon(this, damagedPlayer);
										}
								}
						}
						else if (!damagedPlayer.isBot)
						{
								netPlayer.photonView.RPC("RPCdoDamage", PhotonTargets.All, 
										g.client.photonID, damagedPlayer.photonID, dmg, relativePos);
						}


						return dmg; //Return the damage for Rammerbonus
				}
		
				public void valentineKill()
				{
						int point = 50;	
						addXPearned(point);
						g.gameManager.informKillTexture(Mathf.FloorToInt(point * Game.xpCoef), "Valentine");
				}

				private void bugKill()
				{
						int point = 100;	
						addXPearned(point);
						g.gameManager.informKillTexture(Mathf.FloorToInt(point * Game.xpCoef), "Kill");
				}
		
				private void botKilledByLocalPlayer(PlayerEntity botEntity)
				{
						killsWon++;
                        print("botKill killsWon=" + killsWon);
						//If we come here, we are the local player
						g.gameManager.playerKilledEnemy(this);
						if (!Game.isSinglePlayer && isClient)
						{
							g.gameManager.setMyCustomProp("killsWon", string.Empty + g.client.killsWon);
						}

						int point = botEntity.getXPEarnedForKill(curEntity);
						addXPearned(point);
						print(nickname + " xpEarned=" + xpEarned);

						g.gameManager.informKillTexture(Mathf.FloorToInt(point * Game.xpCoef), "Kill");
					
						g.addTeamKill(this.teamNameEnum);
				}

				private void Update()
				{
                        UpdateFog();
                        UpdateMonitoringProps();

						if (curEntity != null)
						{
								// The Player object follows its entity every frame. Distance
								// tracking and the death position both read this copied transform.
								tf.position = curEntity.tf.position;
								tf.rotation = curEntity.tf.rotation;
						}

						// A zero previous position marks "no sample yet", so the first frame adds
						// no distance. A real position exactly at the origin is treated the same
						// way.
						if (_prevTrackPos != Vector3.zero) {
						        distanceThisRound += Vector3.Distance(_prevTrackPos, tf.position);
						}
						// The sample is taken after the transform is copied from curEntity, so the
						// distance reflects where the vehicle actually moved this frame.
						_prevTrackPos = tf.position;
                        if (curEntity != null && curEntity.rb != null) {
                            float spd = curEntity.rb.velocity.magnitude;
                            if (spd > maxSpeedThisRound) maxSpeedThisRound = spd;
                        }

						//------------------- SUICIDE ---------------------
						if (isClient && !mgChat.Instance.isFocused)
						{
								if (g.playerResetEnabled || Application.isEditor)
								{
										// A reset is only accepted while none is pending and the
										// countdown is not running. cCommitingSuicide returns to 0
										// once the reset finishes or the player dies.
										if (cCommitingSuicide == 0 && g.gameState != GameState.Countdown)
										{
												bool isSuicide = false;
												if (Input.GetKey(KeyCode.X) || Input.GetKey(KeyCode.R))
												{
														isSuicide = true;
												}

												if (isSuicide) 
												{
												if (Application.isEditor)
												{
													curEntity.addHealth(-100f, PlayerEntity.InjuryCause.Suicide);
													return;
												}
												
												// Cooldown check, for example when the last reset
												// was 3.2 s ago with a 10 s cooldown. The message
												// below then reads CeilToInt(6.8) = 7 seconds.
												float secs = Time.time - prevSuicideTime;

														float cooldownSecs = 10;
														if (Application.isEditor) cooldownSecs = 1;
														if (Game.netOff) cooldownSecs = 2;

														if (secs > cooldownSecs)
														{
																// Starts the countdown that FixedUpdate drains.
																// prevSuicideTime is only stamped when a reset
																// actually starts, so refused attempts do not extend
																// the wait.
																cCommitingSuicide = 3; //3 seconds to death, see FixedUpdate()
																g.inform("..RESETING..");
																prevSuicideTime = Time.time;
														}
														else
														{
																g.inform("[You cannot Reset for "+Mathf.CeilToInt(cooldownSecs - secs)+" seconds]");
														}
												}
										}
								}
						}
						//------------------- end SUICIDE ---------------------
				}

				void FixedUpdate()
				{
						// This accumulates time since the last revive. revive sets it back to 0.
						secsSinceKilled += Time.deltaTime;
						_fixCount++;

						if (isClient && cCommitingSuicide > 0)
						{
								cCommitingSuicide -= Time.deltaTime;
                
								// Health drops by 1 per physics step and stops at 2. The final
								// kill comes from selfDestruct, not from this drain.
								if (curEntity.health > 2) //Slowly bring our health down to prevent an RPC flood
								{
										curEntity.addHealth(-1, PlayerEntity.InjuryCause.Suicide);
								}
                
								// When the 3 s run out, selfDestruct finishes the reset. The
								// counter is then zeroed so the reset key works again.
								if (cCommitingSuicide < 0)
								{
										selfDestruct("");
										cCommitingSuicide = 0;
								}
						}
				}
        
				// -------------------------------------------- MONITORING PROPS --------------------------------------
				
				void UpdateMonitoringProps()
				{
						if (!isClient)       // only send for the local player
								return;

						// start both wall‑clock and Unity‑game clock
						if (_clkRealStart == 0)
						{
								_clkRealStart = System.DateTime.UtcNow.Ticks;
								_clkGameStart = Time.time;
								return;
						}
            
						if (_monWindowStart == 0)
						{
								_monWindowStart = Time.time;
								return;
						}

						_monFrameCount++;
						float now = Time.time;

						float windowSecs = now - _monWindowStart;
						if (windowSecs < MONITORING_INTERVAL_SEC)
							return;      

						// FPS is the average over the whole window. For example, 300 frames over
						// 5.0 s reports 60. Ping is reported as -1 while not connected.
						int   fps  = Mathf.RoundToInt(_monFrameCount / windowSecs);
						int   ping = PhotonNetwork.connected ? PhotonNetwork.GetPing() : -1;

						g.gameManager.setMyCustomProp("fps",  string.Empty + fps);
						g.gameManager.setMyCustomProp("ping", string.Empty + ping);
						// The counters restart only after a report, so each report covers at least
						// MONITORING_INTERVAL_SEC seconds.
						_monWindowStart = Time.time;
						_monFrameCount = 0;
				}

				/// <summary>
				/// Re‑applies the room fog settings whenever the fog has turned black
				/// while the camera is above the water line.
				/// </summary>
				private void UpdateFog()
				{
						// black or nearly black fog
						bool roomFogEnabled = RenderSettings.fog && 
                                              (RenderSettings.fogColor.r +
                                              RenderSettings.fogColor.g +
                                              RenderSettings.fogColor.b) < 0.01f;        
	
						bool aboveWater = Camera.main.transform.position.y > g.waterY;         
						if (roomFogEnabled && aboveWater)                                      
						{
								GameManager.s.ApplyRoomFog();
						}
				}
				
				#region monitors
				// -------------------------------------------- MONITORING PROPS end --------------------------------------

				[HideInInspector]
				public int                 _fixCount;    // total FixedUpdate calls since join
				[HideInInspector]
				public long                _clkRealStart;  // first timestamp in ticks
				[HideInInspector]
				public double              _clkGameStart;  // first timestamp in Time.time
				#endregion
		}
}
