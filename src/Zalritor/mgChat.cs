/*
 * Runs a chat panel in two modes. In the Splash scene it polls an HTTP chat backend every
 * chatUpdateDelay seconds for lobby messages and nicknames, and it posts queued outgoing text.
 * Elsewhere it sends text by Photon RPC and shows a rolling list fed through AddMessage. Every
 * change to the visible text goes through the messagesTxt setter, which also scrolls to the
 * bottom. Update watches Return to focus the input and send, and SendChat formats and routes the
 * text. The lobby coroutines share myMessagesTxt and numSentSinceUpdate with the polling loop,
 * which resets the counter each cycle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Zalritor
{
	public class mgChat : MonoBehaviour
	{
		private Game g;
		public static mgChat Instance;
		public bool isEnabled = true;
		public bool isFocused;
		public List<string> messages = new List<string>();
		public Text chatText;
		public ScrollRect scrollRect;
		public InputField inputField;
		public Vector2 size = new Vector2(0.23f,0.55f);
		public Vector2 pos = new Vector2(0.04f,0.01f);
		private string _messagesTxt;
		/// <summary>
		/// The value is always stored, but chatText is updated and scrolled only when chatText is
		/// assigned.
		/// </summary>
		public string messagesTxt {
			get { return _messagesTxt; }
			set {
				_messagesTxt = value; 
				if (chatText) {
					chatText.text = _messagesTxt;
					forceScrollbarToBottom();
				}
			}
		}
		public GUISkin customSkin;
		private int chatHeight = 0;
		private int chatWidth = 0;
		private int xpos = 0;
		private int ypos = 0;

		public Texture2D muteImg;
		public Vector2 muteImgPos = new Vector2(0,0.41f);
		public float chatUpdateDelay = 10f;

		private bool isLobbyChat = false;
		private int numSentSinceUpdate = 0;
		public static string myMessagesTxt = "";

		public static bool connectedToLobby = false;
		public string[] lobbyNicknames;
		private bool isRemovedFromLobby = false;
		public bool allowFocusControl = true;
		private bool inputHadText = false;

		private bool focusAllowed = false;

		void Awake () {
			// When Game.netOff is set, Awake leaves g and Instance unassigned, so anything reached
			// through them must not run in that case.
			if (Game.netOff) {
				return;
			}
			g = Game.s;
			Instance = this;
			messagesTxt = "";
			connectedToLobby = false;

			// With isEnabled false the component disables itself, so Update and the input handling
			// do not run.
			if (!isEnabled) {
				enabled = false;
				return;
			}
		}

		void Start () {
			if (phpLogin.chatBanned) {
				messagesTxt = "You are banned from chat.";
				return;
			}
			// The scene name alone picks lobby mode, and only lobby mode starts the HTTP polling
			// loop.
			if (Application.loadedLevelName == "Splash") {
				isLobbyChat = true;
				connectedToLobby = true;
				StartCoroutine(startLobbyChatUpdater());
			}
			if (isLobbyChat) {
				inputField.Select();
				inputField.ActivateInputField();
			}
		}

		void OnEnable () {
			print("mgChat: OnEnable()");
			Invoke("forceScrollbarToBottom",1);
		}

		void forceScrollbarToBottom() {
			// Layout is rebuilt before the scroll so that the new text length counts, and again
			// after so the position shows at once; 0 is the bottom.
			Canvas.ForceUpdateCanvases();
			scrollRect.verticalScrollbar.value = 0;
			scrollRect.verticalNormalizedPosition = 0;
			Canvas.ForceUpdateCanvases();
		}

		IEnumerator startLobbyChatUpdater() {
			while (true) {
				// Resetting here makes the send cap in sendLobbyChat apply per polling interval.
				numSentSinceUpdate = 0;
				if (phpLogin.logged && phpLogin.s) {
					startGetLobbyChat();
					startGetLobbyNicknames();
				} else {
					if (SplashUI.s) {
						SplashUI.s.tLobbyNicknames.text = "";
					}
				}
				yield return new WaitForSeconds(chatUpdateDelay);
			}
		}

		public void startGetLobbyChat () {
			StartCoroutine(getLobbyChat());
		}

		IEnumerator getLobbyChat () {
			if (!Game.chatEnabled) {
				messagesTxt = "";
				yield break;
			}
			WWWForm form = new WWWForm();
			form.AddField("formLogin", phpLogin.formLogin);
			form.AddField("formNickname", phpLogin.formNickname);
			form.AddField("callback","getLobbyChat");
			UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpChatPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			
			yield return www.SendWebRequest();
			if(mgExtensions.hasError(www)) {
				print(www.error + " > mgChat.getLobbyChat()");
				messagesTxt = "Cannot Connect";
				www.Dispose();
				yield break;
			}
			// The backend separates messages with "~", and each becomes a blank-line break. The
			// text is set only when it changed, and a frame passes before scrolling so layout
			// catches up.
			string resultTxt = Regex.Replace(mgExtensions.text(www),"~","\n\n");
			if (resultTxt != messagesTxt) {
				messagesTxt = resultTxt;
				yield return null;
				forceScrollbarToBottom();
			}
			www.Dispose();
		}

		IEnumerator sendLobbyChat () {
			// The counter goes up before the check. With chatUpdateDelay 10 the limit is 10, so
			// sends 1 to 9 in one interval post and the tenth is blocked, which also discards the
			// queued text.
			numSentSinceUpdate++;
			if (numSentSinceUpdate >= Mathf.FloorToInt(chatUpdateDelay)) {
				messagesTxt += "\n\n[MESSAGE BLOCKED]";
				messagesTxt += "\n\nYou are sending too many messages!";
				myMessagesTxt = "";
				yield return null;
				forceScrollbarToBottom();
				yield break;
			}
			
			WWWForm form = new WWWForm();
			form.AddField("callback","sendLobbyChat");
			form.AddField("myMessagesTxt",myMessagesTxt);
			UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpChatPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			
			yield return www.SendWebRequest();
			if(mgExtensions.hasError(www)) {
				print("myMessagesTxt DB ERROR:" + www.error + ":" + mgExtensions.text(www));
			} else {
				// Queued text is cleared only on success, so after a failure it is posted again
				// together with the next message.
				myMessagesTxt = "";
			}
			www.Dispose();
			// Chat is fetched again whether or not the post succeeded.
			StartCoroutine(getLobbyChat());
		}

		public void startAddLobbyPlayer () {
			// Unity's overloaded equality makes this true when the component has been destroyed
			// but a reference to it remains.
			if (this == null) {
				print("WARNING: mgChat does not exist!");
				return;
			}
			StartCoroutine(addLobbyPlayer());
		}

		IEnumerator addLobbyPlayer () {
			print("addLobbyPlayer: " + phpLogin.formNickname);
			WWWForm form = new WWWForm();
			form.AddField("formLogin", phpLogin.formLogin);
			form.AddField("formNickname", phpLogin.formNickname);
			form.AddField("callback","addLobbyPlayer");
			UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			if(mgExtensions.hasError(www)) {
				print("www.error:" + www.error + " : " + mgExtensions.text(www));
				www.Dispose();
			} else {
				www.Dispose();
				startGetLobbyNicknames();
				startGetLobbyChat();
			}
		}

		public void startGetLobbyNicknames () {
			StartCoroutine(getLobbyNicknames());
		}

		IEnumerator getLobbyNicknames () {
			if (mgChat.Instance.isEnabled) {
				WWWForm form = new WWWForm();
				form.AddField("formLogin", phpLogin.formLogin);
				form.AddField("formNickname", phpLogin.formNickname);
				form.AddField("callback","getLobbyNicknames");
				UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath + "callback.php", form);
				www.chunkedTransfer = false;
				www.useHttpContinue = false;
				yield return www.SendWebRequest();
				if(mgExtensions.hasError(www)) {
					print("www.error:" + www.error);
					www.Dispose();
				} else {
					string result = mgExtensions.text(www);
					www.Dispose();
					
					// Empty entries from the split are skipped, and spaces in nicknames become
					// underscores.
					lobbyNicknames = result.Split ("~"[0]);
					string nicknamesTxt = "";
					if (lobbyNicknames.Length > 0) {
						foreach (string nickname in lobbyNicknames) {
							if (nickname.Length > 0) {
								nicknamesTxt += Regex.Replace(nickname," ","_") + "\n\n";
							}
						}
					}
					SplashUI.s.tLobbyNicknames.text = nicknamesTxt;
				}
			} else {
				SplashUI.s.tLobbyNicknames.text = "";
			}
		}

		public void startRemoveLobbyPlayer () {
			// The flag makes sure the removal request is sent at most once per instance.
			if (isRemovedFromLobby) return;
			isRemovedFromLobby = true;
			if (this != null) {
				StartCoroutine(removeLobbyPlayer());
			}
		}

		IEnumerator removeLobbyPlayer () {	
			print("removeLobbyPlayer");	
			WWWForm form = new WWWForm();
			form.AddField("formLogin", phpLogin.formLogin);
			form.AddField("callback","removeLobbyPlayer");
			UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			if(mgExtensions.hasError(www)) {
				print("www.error:" + www.error);
				www.Dispose();
			} else {
				print("removeLobbyPlayer: DONE!");	
				www.Dispose();
			}
		}

		public void AddMessage(string text) {
			messages.Add(text);
			// Only the latest 50 lines are kept, and the oldest is dropped first.
			if (messages.Count > 50)
				messages.RemoveAt(0);
			updateMessagesDisplay();
		}

		/// <summary>
		/// The whole text is rebuilt on each call, one line per stored message.
		/// </summary>
		void updateMessagesDisplay () {
			string txt = "";
			for (int i=0; i<messages.Count; i++) {
				txt += messages[i] + "\n";
			}
			messagesTxt = txt;
			forceScrollbarToBottom();
		}

		void SendChat (PhotonTargets target) {
			string msg = inputField.text;
			// The field is cleared before any checks, so text that is rejected or not sent is
			// lost.
			inputField.text = "";
			if (msg.Length > 0 && !phpLogin.chatBanned) {
				// "~" would break the lobby message separator, so it is replaced before the
				// message is queued.
				msg = Regex.Replace(msg,"~","-");
				msg = Badwords.Clean(msg, "♥");
				if (connectedToLobby) {
					if (phpLogin.formLogin == "lobbyadmin") {
						myMessagesTxt += "~[ADMIN] [Warden] " + msg;
					} else {
						// In the lobby each message is added to myMessagesTxt behind a "~", so
						// several messages can go in one post.
						myMessagesTxt += "~[" + phpLogin.curLevel + "] [" + phpLogin.formNickname + "] " + msg;
					}
					StartCoroutine(sendLobbyChat());
				} else {
					// Outside the lobby a message is sent only while Photon is connected;
					// otherwise it is dropped without notice.
					if (PhotonNetwork.connected) {
						g.client.netPlayer.photonView.RPC("SendChatMessage", target, "[" + phpLogin.formNickname + "] " + msg);
					}
				}
				msg = "";
			}
		}

		void OnLeftRoom () {
			// After leaving a room the chat stays active only in the Splash scene.
			if (Application.loadedLevelName != "Splash") {
				enabled=false;
			}
		}
		void OnJoinedRoom () {
			enabled=true;
		}
		void OnCreatedRoom () {
			enabled=true;
		}

		void Update () {
			// The first Return focuses the field and marks focus as allowed. A Return with text
			// present sends it to all players. In game, releasing Return after a send defocuses
			// the field, so the next Return refocuses it.
			if (Input.GetKeyDown(KeyCode.Return)) {
				if (!inputField.isFocused) {
					inputField.Select();
					inputField.ActivateInputField();
					focusAllowed = true;
				}
				inputHadText = inputField.text.Length > 0;
				if (inputHadText) {
					SendChat(PhotonTargets.All);
				}
			} else if (Input.GetKeyUp(KeyCode.Return)) {
				if (!isLobbyChat) {
					if (inputHadText) {
						inputHadText = false;
						inputField.DeactivateInputField();
						focusAllowed = false;
					}
				}
			}
			isFocused = inputField.isFocused;
			// Outside the lobby, focus gained other than through Return, such as by clicking, is
			// cleared and dropped at once.
			if (!isLobbyChat) {
				if (isFocused && !focusAllowed) {
					inputField.text = "";
					inputField.DeactivateInputField();
				}
			}
		}
	}

}
