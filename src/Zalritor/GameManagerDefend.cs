using System.Collections.Generic;
using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// Defend mode: UFOs attack the victims' homes and abduct victims, whom the player rescues to
	/// the escape vehicle.
	/// </summary>
	public class GameManagerDefend : GameManager {
		public static new GameManagerDefend s;

		public List<Building> victimHomes = new List<Building>();
		public float difficultyLevel = 1;
		public Transform escapeVehicleSpawnTF;
		public string victimName = "Victim";
		[HideInInspector]
		public int numVictimsRescued;

		int numVictimsAbducted;

		void Awake() {
			s = this;
		}

		void Start() {
			doStart();
			if (victimHomes.Count == 0) {
				foreach (Building b in FindObjectsOfType(typeof(Building))) {
					if (b.isVictimHome) {
						victimHomes.Add(b);
					}
				}
			}
		}

		public void destroyVictimHome(Building home) {
			victimHomes.Remove(home);
		}

		public void abductVictim(Victim victim, UFO ufo) {
			numVictimsAbducted++;
			print(victimName + " abducted by " + ufo.name + ", abducted: " + numVictimsAbducted);
			Destroy(victim.gameObject);
		}

		/// <summary>
		/// The standing home nearest the bot; null when none is left.
		/// </summary>
		public Building getIdealVictimHomeToAttack(BotBrain bot) {
			Building best = null;
			float bestDist = float.MaxValue;
			foreach (Building home in victimHomes) {
				if (!home || !home.isActive) continue;
				float dist = (home.buildingTransform.position - bot.transform.position).sqrMagnitude;
				if (dist < bestDist) {
					bestDist = dist;
					best = home;
				}
			}
			return best;
		}

		/// <summary>
		/// The victim nearest the bot; null when there is none.
		/// </summary>
		public Victim chooseVictim(BotBrain bot) {
			Victim best = null;
			float bestDist = float.MaxValue;
			foreach (Victim victim in FindObjectsOfType(typeof(Victim))) {
				float dist = (victim.transform.position - bot.transform.position).sqrMagnitude;
				if (dist < bestDist) {
					bestDist = dist;
					best = victim;
				}
			}
			return best;
		}

		public void startFlyAway(BotBrain bot) {
			g.inform(bot.name + " is escaping!", 2);
		}

		/// <summary>
		/// A bot that got away leaves the game.
		/// </summary>
		public void finishFlyAway(BotBrain bot) {
			bot.gameObject.SetActive(false);
		}
	}
}
