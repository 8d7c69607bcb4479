// Stand-in for the MGPatcherClient library's ProgressPatch: compares the installed version with the latest one, writes the patch status into its status text, and OnClickUpdate installs the missing versions one a frame.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MGPatcherClient.Core {
	public class ProgressPatch : MonoBehaviour {
		public static ProgressPatch instance;

		public Text statusText;
		public int installedVersion;
		public int latestVersion;

		bool isUpdating;

		void Awake () {
			instance = this;
		}

		void OnDestroy () {
			if (instance == this) instance = null;
		}

		void Start () {
			showStatus();
		}

		public void OnClickUpdate () {
			if (isUpdating || installedVersion >= latestVersion) return;
			isUpdating = true;
			StartCoroutine(updating());
		}

		IEnumerator updating () {
			while (installedVersion < latestVersion) {
				statusText.text = "Updating to version " + (installedVersion + 1);
				yield return null;
				installedVersion++;
			}
			isUpdating = false;
			showStatus();
		}

		void showStatus () {
			statusText.text = installedVersion < latestVersion ? "Update required" : "Update not required";
		}
	}
}
