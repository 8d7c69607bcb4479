// Stand-in for Unity's UnityEngine.UI.InputField: keeps its text (the host types by setting text) and whether it has focus.
namespace UnityEngine.UI {
	public class InputField : Selectable {
		string typed = "";
		bool focused;

		public string text {
			get { return typed; }
			set { typed = value == null ? "" : value; }
		}

		public bool isFocused {
			get { return focused; }
		}

		public void ActivateInputField() {
			if (isActiveAndEnabled && interactable) focused = true;
		}

		public void DeactivateInputField() {
			focused = false;
		}

		internal override void onSelect() {
			ActivateInputField();
		}

		internal override void onDeselect() {
			DeactivateInputField();
		}
	}
}
