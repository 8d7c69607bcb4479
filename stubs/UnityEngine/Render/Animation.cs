// Stand-in for Unity's Animation and AnimationState: keeps which clips play, per layer, for the clip lengths the host gave; moves no bones.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	[Serializable]
	public sealed class AnimationState : TrackedReference {
		internal string name;
		internal float length;
		internal bool playing;
		internal float startTime;

		public WrapMode wrapMode { get; set; }
		public float weight { get; set; }
		public int layer { get; set; }
	}

	public sealed class Animation : Behaviour {
		List<AnimationState> states = new List<AnimationState>();

		// Host side: a clip named name lasting length seconds (a looping clip plays until another replaces it).
		public void AddClip(string name, float length) {
			AnimationState s = this[name];
			if (s == null) {
				s = new AnimationState();
				s.name = name;
				states.Add(s);
			}
			s.length = length;
		}

		public AnimationState this[string name] {
			get {
				foreach (AnimationState s in states) {
					if (s.name == name) return s;
				}
				return null;
			}
		}

		public bool IsPlaying(string name) {
			AnimationState s = this[name];
			if (s == null || !s.playing) return false;
			return s.wrapMode == WrapMode.Loop || Time.time - s.startTime < s.length;
		}

		// Plays the clip and stops the others on its layer.
		public bool Play(string animation) {
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState other in states) {
				if (other != s && other.layer == s.layer) other.playing = false;
			}
			s.playing = true;
			s.startTime = Time.time;
			return true;
		}

		// The fade itself is not modelled: the clip takes over its layer at once.
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
	}
}
