using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Zalritor
{
	/// <summary>
	/// The player's account on the game's web server. Every address starts with serverURL, which points at
	/// the server on this machine.
	/// </summary>
	public class phpLogin : MonoBehaviour
	{
		public static phpLogin s;
		public static string serverURL = "http://127.0.0.1:8080/";
		public static string phpPath { get { return serverURL; } }
		public static string phpChatPath { get { return serverURL; } }
		public static string URL_reportPlayer { get { return serverURL + "reportPlayer.php"; } }
		public static string URL_getLeaders { get { return serverURL + "getLeaders.php"; } }

		public static bool logged = false;
		public static bool chatBanned = false;
		public static string formLogin = string.Empty;
		public static string formNickname = string.Empty;
		public static string formPassword = string.Empty;
		public static string loggedWithIP = string.Empty;
		public static string hash = string.Empty;
		public static int curLevel = 0;
		public static int curMotorBucks = 0;
		public static int honorPoints = 0;

		public string formText = string.Empty;
		public string guiMode = "login";
		private bool isLoggingIn = false;

		/// <summary>
		/// A returning player's stored name and nickname are the login before any panel reads it.
		/// </summary>
		void Awake () {
			s = this;
			if (formLogin.Length == 0) assignLogin(PlayerPrefs.GetString("name"), PlayerPrefs.GetString("nickname"));
		}

		void Start () {
			if (logged) joinLobby();
		}

		public static void assignLogin (string login, string nickname) {
			formLogin = login;
			formNickname = nickname;
		}

		public void startLogin () {
			if (isLoggingIn) return;
			StartCoroutine(login());
		}

		/// <summary>
		/// The server answers "success~hash~loggedWithIP~chatBanned~honorPoints~motorBucks", or a message
		/// saying why the login failed.
		/// </summary>
		IEnumerator login () {
			isLoggingIn = true;
			formText = "...Connecting...";
			if (LoginPanel.s) LoginPanel.s.SetMode(LoginPanel.LoginPanelMode.Connecting);
			WWWForm form = new WWWForm();
			form.AddField("formLogin", formLogin);
			form.AddField("formPassword", formPassword);
			form.AddField("formNickname", formNickname);
			form.AddField("callback", "login");
			UnityWebRequest www = UnityWebRequest.Post(phpPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			isLoggingIn = false;
			if (mgExtensions.hasError(www)) {
				print("phpLogin.login www.error:" + www.error);
				formText = "Cannot connect at this time.";
				loginFailed();
				yield break;
			}
			string[] result = mgExtensions.text(www).Split("~"[0]);
			www.Dispose();
			if (result[0] != "success" || result.Length < 6) {
				formText = result[0];
				loginFailed();
				yield break;
			}
			hash = result[1];
			loggedWithIP = result[2];
			chatBanned = result[3] == "1";
			assignStats(result[4], result[5]);
			logged = true;
			formText = "Welcome " + formNickname + "!";
			joinLobby();
		}

		void loginFailed () {
			MainMenuControler menu = FindObjectOfType<MainMenuControler>();
			if (menu) menu.showConnectError(formText);
			if (LoginPanel.s) LoginPanel.s.SetMode(LoginPanel.LoginPanelMode.Login);
		}

		/// <summary>
		/// A logged-in player in the Splash scene is listed among the lobby's players, unless banned from its chat.
		/// </summary>
		void joinLobby () {
			if (mgChat.Instance && !chatBanned && SceneManager.GetActiveScene().name == "Splash") mgChat.Instance.startAddLobbyPlayer();
		}

		public static void updateXPstats () {
			if (s) s.StartCoroutine(s.getXPstats());
		}

		/// <summary>
		/// The server answers "honorPoints~motorBucks".
		/// </summary>
		IEnumerator getXPstats () {
			WWWForm form = new WWWForm();
			form.AddField("hash", hash);
			form.AddField("formLogin", formLogin);
			form.AddField("callback", "getXPstats");
			UnityWebRequest www = UnityWebRequest.Post(phpPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			if (mgExtensions.hasError(www)) {
				print("phpLogin.updateXPstats www.error:" + www.error);
				yield break;
			}
			string[] result = mgExtensions.text(www).Split("~"[0]);
			www.Dispose();
			if (result.Length > 1) assignStats(result[0], result[1]);
		}

		static void assignStats (string xp, string motorBucks) {
			int.TryParse(xp, out honorPoints);
			int.TryParse(motorBucks, out curMotorBucks);
			curLevel = Game.calcLevel(honorPoints);
		}

		/// <summary>
		/// The chosen car's stat levels as stored in the garage, e.g. "2,0,1,0,0,3"; a stored level above the
		/// maximum counts as 0, as the garage shows it.
		/// </summary>
		public static string getUpgradesTxt () {
			string txt = string.Empty;
			for (int i = 1; i <= Game.totalUpgrades; i++) {
				int level = PlayerPrefs.GetInt(formLogin + "." + Game.chosenCarNum + "." + i);
				if (level > Game.maxUpgradeLevelPerStat) level = 0;
				if (i > 1) txt += ",";
				txt += level;
			}
			return txt;
		}

		public static int[] getUpgradesList (string upgradesTxt) {
			int[] upgrades = new int[Game.totalUpgrades];
			string[] levels = upgradesTxt.Split(","[0]);
			for (int i = 0; i < upgrades.Length && i < levels.Length; i++) {
				int.TryParse(levels[i], out upgrades[i]);
			}
			return upgrades;
		}
	}
}
