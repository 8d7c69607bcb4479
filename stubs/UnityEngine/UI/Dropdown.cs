// Stand-in for Unity's UnityEngine.UI.Dropdown: keeps its options and the chosen one; setting value shows it and calls onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI {
	[RequireComponent(typeof(RectTransform))]
	public class Dropdown : Selectable {
		[Serializable]
		public class OptionData {
			string optionText;
			Sprite optionImage;

			public OptionData(string text) {
				optionText = text;
			}

			public OptionData(string text, Sprite image) {
				optionText = text;
				optionImage = image;
			}

			public string text {
				get { return optionText; }
				set { optionText = value; }
			}

			public Sprite image {
				get { return optionImage; }
				set { optionImage = value; }
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		Image caption;
		List<OptionData> optionList = new List<OptionData>();
		int chosen;
		DropdownEvent changed = new DropdownEvent();

		public Image captionImage {
			get { return caption; }
			set { caption = value; }
		}

		public List<OptionData> options {
			get { return optionList; }
			set { optionList = value; }
		}

		public DropdownEvent onValueChanged {
			get { return changed; }
			set { changed = value; }
		}

		public int value {
			get { return chosen; }
			set {
				if (value == chosen || optionList.Count == 0) return;
				chosen = Mathf.Clamp(value, 0, optionList.Count - 1);
				// Only the caption image is refreshed here; Unity's Dropdown also writes the
				// chosen option's text to its caption text.
				if (caption != null) {
					caption.sprite = optionList[chosen].image;
					caption.enabled = caption.sprite != null;
				}
				changed.Invoke(chosen);
			}
		}
	}
}
