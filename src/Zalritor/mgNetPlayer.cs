using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Zalritor {
	/// <summary>
	/// A player's network part: its avatar config, and the RPCs the players' PhotonViews send about
	/// cars, race ranks, kills, damage and chat.
	/// </summary>
	public class mgNetPlayer : Photon.MonoBehaviour {
		[HideInInspector] public string avatarConfig = string.Empty;

		static string[] avatarBodies = new string[] {"Female", "Male"};
		static string[] avatarCategories = new string[] {"face", "eyes", "hair", "top", "pants", "shoes"};
		static string[] avatarVariants = new string[] {"plain", "red", "blue"};

		Game g;
		Player player;

		void Awake() {
			g = Game.s;
			player = GetComponent<Player>();
		}

		void Start() {
			if (!player) {
				player = GetComponent<Player>();
			}
		}

		/// <summary>
		/// Offline the saved avatar is used (or a random one); online the owner's "avatarConfig"
		/// property, once it has arrived.
		/// </summary>
		void Update() {
			if (avatarConfig.Length > 0) {
				return;
			}
			if (Game.isSinglePlayer) {
				avatarConfig = PlayerPrefs.GetString(MTAvatar.prefName);
				if (avatarConfig.Length == 0) {
					avatarConfig = getRndAvatarConfig();
				}
			} else if (photonView && photonView.owner != null && photonView.owner.CustomProperties["avatarConfig"] != null) {
				avatarConfig = (string)photonView.owner.CustomProperties["avatarConfig"];
			}
		}

		/// <summary>
		/// "Body|category|variant_category|..." as MTAvatar and CharacterGenerator read it, e.g.
		/// "Male|face|plain_face|eyes|blue_eyes|...".
		/// </summary>
		public static string getRndAvatarConfig() {
			string config = avatarBodies[Random.Range(0, avatarBodies.Length)];
			foreach (string category in avatarCategories) {
				config += "|" + category + "|" + avatarVariants[Random.Range(0, avatarVariants.Length)] + "_" + category;
			}
			return config;
		}

		/// <summary>
		/// The room's "flagOwner-&lt;team&gt;" property holds the actor carrying that team's flag;
		/// called when the carrier leaves, so nobody holds it (0).
		/// </summary>
		public void updateRoomPropFlagOwner(string teamName) {
			if (Game.isSinglePlayer || PhotonNetwork.room == null) {
				return;
			}
			Hashtable props = new Hashtable();
			props["flagOwner-" + teamName] = 0;
			PhotonNetwork.room.SetCustomProperties(props);
		}

		/// <summary>
		/// Tells the other clients where this player fired, so their copy of its gun shoots too.
		/// </summary>
		public void showFireAim(Vector3 aimPos) {
			photonView.RPC("RPCshowFire", PhotonTargets.Others, aimPos);
		}

		void RPCshowFire(Vector3 aimPos) {
			if (player && player.drivingCar && player.drivingCar.gun) {
				player.drivingCar.gun.showFire(aimPos);
			}
		}

		//________________ RPCs received on the master ________________

		void RPCenterCar(int carNetID, int viewID) {
			Player p = getPlayerWithViewID(viewID);
			PlayerEntity car = getEntityWithNetID(carNetID);
			if (p && car && car.player != p) {
				car.insertPlayer(p);
			}
		}

		void RPCexitCar(int carNetID, int viewID) {
			Player p = getPlayerWithViewID(viewID);
			mgCar car = getEntityWithNetID(carNetID) as mgCar;
			if (p && car && p.isInCar && p.drivingCar == car) {
				car.ejectPlayer();
			}
		}

		/// <summary>
		/// A finisher's rank is the next one given out; it goes on the player and its car, and
		/// into its "rankWon" / "rankWonElapsedTime" properties, which the results board reads.
		/// </summary>
		void RPCrankWon(int photonID, double elapsedTime) {
			Player p = g.getPlayerWithPhotonID(photonID);
			if (!p) {
				return;
			}
			Game.rankCount++;
			p.rankWon = Game.rankCount;
			p.rankWonElapsedTime = elapsedTime;
			if (p.drivingCar) {
				p.drivingCar.rankWon = Game.rankCount;
				p.drivingCar.rankWonElapsedTime = elapsedTime;
			}

			foreach (PhotonPlayer pl in PhotonNetwork.playerList) {
				if (pl.ID == p.actorID) {
					Hashtable props = new Hashtable();
					props["rankWon"] = string.Empty + Game.rankCount;
					props["rankWonElapsedTime"] = string.Empty + elapsedTime;
					pl.SetCustomProperties(props);
				}
			}

			string place = Game.rankCount + "th";
			if (Game.rankCount == 1) {
				place = "1st";
			} else if (Game.rankCount == 2) {
				place = "2nd";
			} else if (Game.rankCount == 3) {
				place = "3rd";
			}
			g.inform(p.nickname + " finished " + place + " place!", 4);
			g.gameManager.sortThePlayerList();
		}

		//________________ RPCs received by everyone ________________

		void RPCstartRace() {
			GameManagerRace gameManagerRace = g.gameManager as GameManagerRace;
			if (gameManagerRace) {
				gameManagerRace.StartRace();
			}
		}

		/// <summary>
		/// Credits the kill to the killer; the killer's own client also earns its XP.
		/// </summary>
		void RPCnewKill(int killerPhotonID, int killedPhotonID) {
			Player killer = g.getPlayerWithPhotonID(killerPhotonID);
			Player killed = g.getPlayerWithPhotonID(killedPhotonID);
			if (!killer || !killed) {
				return;
			}
			killer.killsWon++;
			g.inform(killed.nickname + " was killed by " + killer.nickname + "!", 2);

			if (killer.isClient) {
				g.gameManager.playerKilledEnemy(killer);
				g.gameManager.setMyCustomProp("killsWon", string.Empty + killer.killsWon);
				int point = killed.curEntity.getXPEarnedForKill(killer.curEntity);
				killer.addXPearned(point);
				g.gameManager.informKillTexture(Mathf.FloorToInt(point * Game.xpCoef), "Kill");
				g.addTeamKill(killer.teamNameEnum);
			}
		}

		void RPCselfDestruct(int photonID, string msg) {
			Player p = g.getPlayerWithPhotonID(photonID);
			if (!p) {
				return;
			}
			p.die(PlayerEntity.InjuryCause.Suicide);
			if (msg.Length > 0) {
				g.inform(p.nickname + ": " + msg, 2);
			}
		}

		/// <summary>
		/// Every client applies the hit; the damaged client remembers who caused it, and when that
		/// kills it, self-destructs so the top damager is credited.
		/// </summary>
		void RPCdoDamage(int attackerPhotonID, int damagedPhotonID, float dmg, Vector3 relativePos) {
			Player damaged = g.getPlayerWithPhotonID(damagedPhotonID);
			if (!damaged || damaged.curEntity.health <= 0f) {
				return;
			}
			damaged.curEntity.addHealth(dmg, PlayerEntity.InjuryCause.Projectile);
			if (damaged.isClient) {
				damaged.recordDamageThisLife(attackerPhotonID, dmg);
				if (damaged.curEntity.health <= 0f) {
					damaged.selfDestruct(string.Empty);
				}
			}
		}

		void SendChatMessage(string msg) {
			if (mgChat.Instance) {
				mgChat.Instance.AddMessage(msg);
			}
		}

		Player getPlayerWithViewID(int viewID) {
			foreach (mgNetPlayer netPlayer in FindObjectsOfType<mgNetPlayer>()) {
				if (netPlayer.photonView && netPlayer.photonView.viewID == viewID) {
					return netPlayer.GetComponent<Player>();
				}
			}
			return null;
		}

		PlayerEntity getEntityWithNetID(int netID) {
			foreach (PlayerEntity entity in FindObjectsOfType<PlayerEntity>()) {
				if (entity.netID == netID) {
					return entity;
				}
			}
			return null;
		}
	}
}
