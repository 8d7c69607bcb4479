// Stand-in for Code Stage Anti-Cheat Toolkit's SpeedHackDetector: every interval of engine time it compares how far the engine clock (Time.time) moved with how far the wall clock moved, and calls back once the engine clock keeps running ahead.
using System;
using System.Diagnostics;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors {
	public class SpeedHackDetector : MonoBehaviour {
		public float interval = 1f;
		public float threshold = 0.2f;
		public int maxFalsePositives = 3;

		static SpeedHackDetector instance;

		Action detectionCallback;
		Stopwatch wallClock = new Stopwatch();
		float lastCheckEngineTime;
		double lastCheckWallTime;
		int falsePositives;

		public static void StartDetection (Action callback) {
			if (instance == null) {
				instance = new GameObject("Speed Hack Detector").AddComponent<SpeedHackDetector>();
			}
			instance.detectionCallback = callback;
			instance.falsePositives = 0;
			instance.lastCheckEngineTime = Time.time;
			instance.lastCheckWallTime = 0;
			instance.wallClock.Restart();
		}

		void Update () {
			if (detectionCallback == null) return;
			float engineDelta = Time.time - lastCheckEngineTime;
			if (engineDelta < interval) return;

			double wallTime = wallClock.Elapsed.TotalSeconds;
			double wallDelta = wallTime - lastCheckWallTime;
			lastCheckEngineTime = Time.time;
			lastCheckWallTime = wallTime;

			if (engineDelta - wallDelta > threshold) {
				falsePositives++;
				if (falsePositives > maxFalsePositives) {
					Action callback = detectionCallback;
					detectionCallback = null;
					callback();
				}
			}
			else {
				falsePositives = 0;
			}
		}

		void OnDestroy () {
			if (instance == this) instance = null;
		}
	}
}
