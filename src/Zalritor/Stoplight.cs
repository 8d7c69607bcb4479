/*
 * Start signals: startFlagGirl shows the optional flagGirl object. startCountdown, run as a
 * coroutine, turns the lights on in order and waits lightDelay after each one, the last included.
 */
using System.Collections;
using UnityEngine;

namespace Zalritor {
	public class Stoplight : MonoBehaviour {
		public GameObject flagGirl;
		public GameObject[] lights;
		public float lightDelay = 1f;

		[HideInInspector] public bool isFlagGirlActive;
		[HideInInspector] public bool isActive;

		public void startFlagGirl () {
			isFlagGirlActive = true;
			if (flagGirl) flagGirl.SetActive(true);
		}

		public IEnumerator startCountdown () {
			isActive = true;
			for (int i = 0; i < lights.Length; i++) {
				lights[i].SetActive(true);
				yield return new WaitForSeconds(lightDelay);
			}
		}
	}
}
