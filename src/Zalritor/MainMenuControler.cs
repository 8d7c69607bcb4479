/*
 * Runs main-menu navigation: cPanel holds the current panel, and setCPanel slides it out while the
 * requested one slides in, then hides the old one. Start either resumes the flow named by
 * Game.returnToLobbyState for a logged-in player, or restores a stored login, parks side panels
 * off-screen left and opens the name input. Starting an online game logs in first and polls for
 * success, falling back to the main panel on timeout.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor
{
	
	public class MainMenuControler : MonoBehaviour
	{
		public RectTransform mainPanel;
		public RectTransform mapPanel;
		public RectTransform mapPanelMP;
		public RectTransform msgPanel;
		public RectTransform loadingMsgPanel;
		public RectTransform settingsPanel;
		public RectTransform loadPanel;
		public RectTransform namePanel;
		public RectTransform cPanel;

		private RectTransform fromPanel;
		private RectTransform toPanel;
		private bool _isAnimating;
		public bool isAnimating { get { return _isAnimating; } }

		public MainMenu mainMenu;

		public void Start () {
			bool loggedInAlready=false;
			// The early return skips the panel parking and cPanel reset below, so the resumed flow
			// slides from whatever cPanel already holds.
			if(phpLogin.logged==true){
				//player is already logged-in
				if(Game.returnToLobbyState=="offline"){ 
					startSingleplayerGame();
				}else if(Game.returnToLobbyState=="online"){ 
					startOnlineGame();
				}else{
					mainPanel.gameObject.SetActive(true);
				}
				loggedInAlready = true;
				return;
			}
			//player name has been found = user has already created an account?
			if(PlayerPrefs.GetString("name", string.Empty)!=string.Empty && phpLogin.formNickname!=string.Empty){
				print("HURRAY!  YOU HAVE ALREADY CREATED AN ACCOUNT!");
				phpLogin.assignLogin(PlayerPrefs.GetString("name"), phpLogin.formNickname);
				loggedInAlready=true;
			}

			Game.returnToLobbyState = string.Empty;
			// Shifting each panel left by its own width puts it just off-screen, the same start
			// slidePanels uses for an incoming panel.
			loadPanel.localPosition= new Vector3(-loadPanel.rect.width, 0,0);
			settingsPanel.localPosition= new Vector3(-settingsPanel.rect.width, 0,0);
			namePanel.localPosition= new Vector3(-namePanel.rect.width, 0,0);
			cPanel=mainPanel;

			if(loggedInAlready==false){
				print("DEPRECATED:  InteropEventDispatcher > dispatchShowNameInputEvent()");
				doShowNameInput();
			}else{
				mainPanel.gameObject.SetActive(true);
			}
		}
		

		public void startSingleplayerGame(){
			print ("startSingleplayerGame");
			Game.returnToLobbyState = "offline";
			Game.isSinglePlayer=true;
			Game.upgradesEnabled=true;
			setCPanel(mapPanel);
		}

		public void startOnlineGame(){
			print("startOnlineGame");
			Game.returnToLobbyState = "online";
			Game.isSinglePlayer=false;
			Game.upgradesEnabled=false;
			Game.chosenPhase=1;

			if(phpLogin.logged==true){
				//player is already logged-in
				setCPanel(mapPanelMP);
			}else{
				//=show "login..." screen
				setCPanel(loadingMsgPanel);
				phpLogin.formPassword = phpLogin.formNickname;
				GameObject.Find("Photon").GetComponent<phpLogin>().startLogin();
				StartCoroutine( openMapPanelAfterLogin() );
			}
		}

		IEnumerator openMapPanelAfterLogin(){
			float t = 0f;
			// t grows 0.1 per 0.1 s wait, so about fifty polls, roughly five seconds, pass before
			// giving up.
			while(!phpLogin.logged){
				t += 0.1f;
				if(t>5.0f){
					setCPanel(mainPanel);
					break;
				}
				yield return new WaitForSeconds(0.1f);
			}
			if(phpLogin.logged){
				setCPanel( mapPanelMP );
			}
		}

		void backToMenuButtonClicked(){
			setCPanel(mainPanel);
		}

		public void showConnectError(string msg){
			print("TODO showConnectError:" + msg );
			setCPanel(msgPanel);
		}
		
		void doShowNameInput(){
			setCPanel(namePanel);
		}
		
		public void queueLoadLevel(string levelName, float _delay){
			StartCoroutine(startLoadLevel(levelName, _delay));
		}
		
		IEnumerator startLoadLevel(string levelName, float _delay){
			yield return new WaitForSeconds(_delay);
			UnityEngine.SceneManagement.SceneManager.LoadScene(levelName);
		}

		public void setCPanel(RectTransform panel){
			// Requests made during a running slide are dropped, as are null panels and the panel
			// already shown.
			if (isAnimating) return;
			if(panel==null) {
				print ("WARNING: panel is null> " + panel );
				return;
			}
			if(panel==cPanel) return;
			fromPanel = cPanel;
			toPanel = panel;
			_isAnimating = true;
			toPanel.gameObject.SetActive(true);
			StartCoroutine(slidePanels(toPanel.rect.width));
		}

		/// <summary>
		/// The current panel slides out to the right while the new one slides in from the left edge,
		/// quicker than openMapPanelAfterLogin's first poll, so its panel change is not dropped.
		/// </summary>
		IEnumerator slidePanels(float width){
			// t advances by deltaTime/slideSecs, so the slide lasts about 0.08 s at any frame
			// rate; at 60 fps it takes five frames.
			for(float t=0; t<1f; t+=Time.deltaTime/slideSecs){
				setFromPanelX(Mathf.Lerp(0, width, t));
				setToPanelX(Mathf.Lerp(-width, 0, t));
				yield return null;
			}
			// The loop stops short of t=1, so both panels are snapped to their exact end
			// positions.
			setFromPanelX(width);
			setToPanelX(0);
			doneAnim();
		}
		const float slideSecs = 0.08f;

		void setFromPanelX(float val){
			fromPanel.localPosition = new Vector3(val, 0, 0);
		}
		void setToPanelX(float val){
			toPanel.localPosition = new Vector3(val, 0, 0);
		}

		void doneAnim(){
			_isAnimating = false;
			// cPanel still names the outgoing panel here, so it is hidden before cPanel is
			// switched.
			cPanel.gameObject.SetActive(false);
			cPanel = toPanel;
		}

	}
}
