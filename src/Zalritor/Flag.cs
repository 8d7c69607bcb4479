using UnityEngine;

namespace Zalritor {
	/// <summary>
	/// A team's flag on its home base. Its trigger hands it to an enemy that touches it during the
	/// battle, and an enemy carrier touching this flag at home captures the flag it carries. A
	/// carrier that dies or leaves drops the flag back home.
	/// </summary>
	public class Flag : MonoBehaviour {
		[HideInInspector] public Transform tf;

		PlayerEntity carrier;
		bool isCarried;
		Vector3 homePos;
		Game g;

		void Awake () {
			tf = transform;
			g = Game.s;
		}

		void Start () {
			homePos = tf.position;
		}

		void OnTriggerEnter (Collider col) {
			PlayerEntity entity = col.transform.root.GetComponent<PlayerEntity>();
			if (isCarried || !entity || !entity.isActive || !entity.player || g.gameState != GameState.Battle) return;

			if (entity.targetFlag == this && !entity.flagAttached) {
				carrier = entity;
				isCarried = true;
				entity.flagAttached = this;
				if (entity.player.isBot) BotManager.s.flagGrab(this, entity);
			}
			else if (entity.flagAttached && entity.targetFlag != this) {
				Flag captured = entity.flagAttached;
				entity.player.flagsWon++;
				BotManager.s.flagWon(entity);
				captured.goHome();
			}
		}

		void LateUpdate () {
			if (!isCarried) return;
			if (carrier && carrier.isActive && carrier.flagAttached == this) {
				tf.position = carrier.tf.position + Vector3.up * 3;
			} else {
				goHome();
			}
		}

		void goHome () {
			if (carrier && carrier.flagAttached == this) carrier.flagAttached = null;
			carrier = null;
			isCarried = false;
			tf.position = homePos;
		}
	}
}
