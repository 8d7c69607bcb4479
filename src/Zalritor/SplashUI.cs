using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
	/// <summary>
	/// The lobby canvas of the Splash scene: its panels, texts and button prefabs, reached through SplashUI.s.
	/// </summary>
	public class SplashUI : MonoBehaviour
	{
		public static SplashUI s;

		public Text tLobbyNicknames;
		public Text playersRoomsTxt;
		public Text newsText;
		public Button bBack;

		public GameObject panel_RoomListing;
		public GameObject panel_leaders;
		public GameObject panel_news;
		public GameObject panel_createRoom;
		public GameObject loadingObj;

		public GameObject leaderBtnPrefab;
		public GameObject roomBtnPrefab;
		public Transform leaderBtnsParentTF;
		public Transform roomBtnsParentTF;
		public Button[] createRoomBtns;

		void Awake () {
			s = this;
		}

		/// <summary>
		/// The create-room panel's buttons, one a map in Game.levelNames order, create the room on that map.
		/// </summary>
		void Start () {
			for (int i = 0; i < createRoomBtns.Length; i++) {
				int mapIndex = i;
				createRoomBtns[i].onClick.AddListener(delegate () { MainMenu.Instance.createRoom(mapIndex); });
			}
		}

		/// <summary>
		/// Called on a tab change, after MainMenu has set the listing and create-room panels: closes the
		/// leaders and news panels, so only the new tab's panel is open once MainMenu.updateGUI runs.
		/// </summary>
		public void updateUI () {
			panel_leaders.SetActive(false);
			panel_news.SetActive(false);
		}
	}
}
