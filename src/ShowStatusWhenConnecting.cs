/*
 * Draws a centred 400 by 100 box on every GUI pass with an animated "Connecting" line and Photon's
 * detailed connection state, and disables itself once the client is in a room. In single player it
 * destroys itself in Start.
 */
using UnityEngine;
using Zalritor;

public class ShowStatusWhenConnecting : MonoBehaviour {
    public GUISkin Skin;

    private void Start() {
        if(Game.isSinglePlayer) {
            Destroy(this);
        }
    }

    private void OnGUI() {
        if (this.Skin != null) {
            GUI.skin = this.Skin;
        }

        float width = 400;
        float height = 100;
        Rect r = new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height);
        GUILayout.BeginArea(r, GUI.skin.box);
        GUILayout.Label("Connecting" + this.GetConnectingDots(), GUI.skin.customStyles[0]);
        GUILayout.Label("Status: " + PhotonNetwork.connectionStateDetailed);
        GUILayout.EndArea();

        if (PhotonNetwork.inRoom) {
            this.enabled = false;
        }
    }

    private string GetConnectingDots() {
        string result = string.Empty;
        // The dot count cycles 0 to 3 at three steps a second: at 1.0 s, 3 % 4 gives 3 dots, and
        // at 1.5 s, 4.5 % 4 floors to 0.
        int dotCount = Mathf.FloorToInt((Time.timeSinceLevelLoad * 3) % 4);
        for (int i = 0; i < dotCount; i++) {
            result += " .";
        }

        return result;
    }
}
