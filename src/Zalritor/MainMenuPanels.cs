/*
 * Full-screen menu panels on a shared base with an empty virtual Init. MainPanel wires its buttons
 * to MainMenuControler actions and shows Continue instead of New Game once this login has finished
 * a race. MapPanel pages through map screens and phase buttons, saving the chosen map and per-map
 * phase in PlayerPrefs keyed by phpLogin.formLogin, applies single-player unlock rules from saved
 * progress, and writes the selection into Game statics before hosting a room.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
	
	#region FULL SCREEN PANELS:
	public class MenuPanelBase : MonoBehaviour {

		public MenuPanelBase(){}

		public virtual void Init(){
		}
	}
	
	public class MainPanel : MenuPanelBase {
		public Button settingsButton;
		public Button loadButton;
		public Button newGame;
		public Button continueButton;
		public Button multiPlayerButton;
		public Button exitButton;

		public MainMenuControler mainRef;
		
		void Start()
		{
			newGame.onClick.AddListener(newGameClicked);
			settingsButton.onClick.AddListener(doSettingsClick);
			multiPlayerButton.onClick.AddListener(onlineGameClicked);
			loadButton.onClick.AddListener(doLoadClick);
			exitButton.onClick.AddListener(exitButtonClicked);
			// The key joins the login with a suffix, so progress is per login; a missing key reads
			// as 0 and shows New Game.
			if(PlayerPrefs.GetInt(phpLogin.formLogin+"-numberOfRacesDone") > 0){
				newGame.gameObject.SetActive(false);
				continueButton.gameObject.SetActive(true);
				continueButton.onClick.AddListener(continueClicked);
			}else{
				continueButton.gameObject.SetActive(false);
				newGame.gameObject.SetActive(true);
			}

		}

		void continueClicked(){
			mainRef.startSingleplayerGame();
		}

		void newGameClicked(){
			mainRef.startSingleplayerGame();
		}

		void onlineGameClicked(){
			mainRef.startOnlineGame();
		}
		
		void exitButtonClicked(){
			Application.Quit();
		}
		
		void doSettingsClick(){
			mainRef.setCPanel(mainRef.settingsPanel);
		}
		
		void doLoadClick(){
			mainRef.setCPanel(mainRef.loadPanel);
		}
		
	}


	public class MapPanel : MenuPanelBase {
		public Button newRoomBtn;
		public Button exitButton;
		public Button arrowL;
		public Button arrowR;
		public GameObject lockTxt;
		public GameObject lockTxtPhase;
		public GameObject phaseDescriptionTxt;
		public GameObject[] roomBtns;
		public GameObject[] phaseBtns;

		public MainMenuControler mainRef;
		public GameObject[] mapScreens;
		private int totalMaps;
		public int curMap = 1;
		private int prevMapSelected = 1;
		public int curPhase = 1;
		private int prevPhaseSelected = 1;
		private bool curMapLocked;

		void Start() {
			totalMaps = mapScreens.Length;
			prevMapSelected = PlayerPrefs.GetInt(phpLogin.formLogin+"-prevMapSelected", 1);
			// Stepping right one map at a time goes through shiftMap, so map name, saved prefs and
			// lock state are updated on the way.
			while(curMap != prevMapSelected ){
				shiftMap(1);
			}
			// Once any phase buttons exist, indexes 0 to 2 are wired without a length check; a
			// fourth is optional.
			if(phaseBtns.Length>0){
				(phaseBtns[0].GetComponent(typeof(Button)) as Button).onClick.AddListener(delegate(){ setPhase(1); });
				(phaseBtns[1].GetComponent(typeof(Button)) as Button).onClick.AddListener(delegate(){ setPhase(2); });
				(phaseBtns[2].GetComponent(typeof(Button)) as Button).onClick.AddListener(delegate(){ setPhase(3); });
				if(phaseBtns.Length>3){
					(phaseBtns[3].GetComponent(typeof(Button)) as Button).onClick.AddListener(delegate(){ setPhase(4); });
				}
				setPrevPhase();
			}
			exitButton.onClick.AddListener(exitButtonClicked);
			newRoomBtn.onClick.AddListener(goClicked);
			arrowL.onClick.AddListener(shiftMapL);
			arrowR.onClick.AddListener(shiftMapR);
			foreach(GameObject screen in mapScreens){
				screen.SetActive(false);
			}
			mapScreens[curMap-1].SetActive(true);
			checkLock();
			// Room buttons start hidden; Update then shows the new-room button only while none of
			// them is active.
			if(roomBtns.Length>0){
				foreach(GameObject btn in roomBtns){
					btn.SetActive(false);
				}
			}
		}

		void setPrevPhase(){
			// The key joins login and map number, e.g. login abc on map 2 gives
			// abc2-prevPhaseSelected, so each map remembers its own phase.
			prevPhaseSelected = PlayerPrefs.GetInt(phpLogin.formLogin+curMap+"-prevPhaseSelected", 1);
			setPhase(prevPhaseSelected);
		}

		void setPhase(int newPhase){
			foreach(GameObject phase in phaseBtns){
				phase.transform.Find("selectedBG").gameObject.SetActive(false);
			}
			curPhase = newPhase;
			// A phase beyond the available buttons falls back to 1, e.g. saved phase 4 with three
			// buttons selects phase 1.
			if(curPhase>phaseBtns.Length) curPhase = 1;
			phaseBtns[curPhase-1].transform.Find("selectedBG").gameObject.SetActive(true);
			Game.chosenPhase = curPhase;
			PlayerPrefs.SetInt(phpLogin.formLogin+curMap+"-prevPhaseSelected", curPhase);
			if(checkLockPhase()){
				phaseDescriptionTxt.GetComponent<Text>().text = string.Empty;
			}else{
				string phaseText = string.Empty;
				switch(curPhase){
				case 1: phaseText = "Finish primul!"; break;
				case Game.kPhaseKillAll: phaseText = "Distruge toate masinile inainte linia de sosire!"; break;
				case Game.kPhaseKillBoss: phaseText = "Distruge seful Înainte de linia de sosire!"; break;
				case Game.kPhaseFreeRoam: phaseText = "Roam gratuit!"; break;
				}
				phaseDescriptionTxt.GetComponent<Text>().text = phaseText;
			}
		}

		/// <summary>
		/// A locked map hides the phase lock text and reports locked without touching newRoomBtn,
		/// which checkLock already disabled.
		/// </summary>
		private bool checkLockPhase(){
			if(curMapLocked){
				lockTxtPhase.SetActive(false);
				return true;
			}
			bool phaseLocked=false;
			int phasesCompleted = PlayerPrefs.GetInt(phpLogin.formLogin+curMap+"-phasesCompleted",0);
			// A phase opens once all earlier ones are done: with 1 completed, phase 2 is open (1 <
			// 1 is false) and phase 3 locked (1 < 2).
			if(phasesCompleted < curPhase-1){
				phaseLocked = true;
			}
			newRoomBtn.interactable = !phaseLocked;
			lockTxtPhase.SetActive(phaseLocked);
			return phaseLocked;
		}

		void Update(){
			if(roomBtns.Length>0){
				int actives=0;
				foreach(GameObject btn in roomBtns){
					if(btn.GetActive()) 
						actives++;
				}
				if(actives>0){
					if(newRoomBtn.gameObject.GetActive()){
						newRoomBtn.gameObject.SetActive(false);
					}
				}else{
					if(!newRoomBtn.gameObject.GetActive()){
						newRoomBtn.gameObject.SetActive(true);
					}
				}
			}
		}
		
		void shiftMapR(){
			shiftMap(1);
		}
		
		void shiftMapL(){
			shiftMap(-1);
		}
		
		void shiftMap(int dir){
			mapScreens[curMap-1].SetActive(false);
			curMap+=dir;
			// Moving left from map 1 wraps to totalMaps, and moving right past totalMaps wraps to
			// 1.
			if(curMap<1) curMap=totalMaps;
			if(curMap>totalMaps) curMap=1;
			mapScreens[curMap-1].SetActive(true);
			Game.chosenMapName = Game.levelNames[curMap-1];
			PlayerPrefs.SetInt(phpLogin.formLogin+"-prevMapSelected", curMap);
			checkLock();
			

			if(phaseBtns.Length>0){
				setPrevPhase();
			}
		}
		
		void checkLock(){
			// Locks apply only in single-player; otherwise curMapLocked keeps its last value.
			if(Game.isSinglePlayer){
				curMapLocked = false;
				// Map n needs n-1 finished races: with 1 race done, map 2 is open and map 3
				// locked.
				if( PlayerPrefs.GetInt(phpLogin.formLogin+"-numberOfRacesDone",0) < curMap-1){
					curMapLocked = true;
				}
				foreach(GameObject phase in  phaseBtns){
					phase.gameObject.SetActive(!curMapLocked);
					transform.Find("lineBG").gameObject.SetActive(!curMapLocked);
				}
				newRoomBtn.interactable = !curMapLocked;
				lockTxt.SetActive(curMapLocked);
			}
			
		}
		
		void goClicked(){
			MainMenu.pIsHost=true;
			// Unity's integer Random.Range excludes its upper bound, so the suffix is 1000 to
			// 9998.
			MainMenu.chosenRoomName = "Room "+ UnityEngine.Random.Range(1000,9999);
			print("goClicked() ASSIGN MainMenu.pRoomName:" + MainMenu.chosenRoomName);
			Game.chosenMapName = Game.levelNames[curMap-1];
			mainRef.setCPanel(mainRef.loadingMsgPanel);
			// The loading panel slides in first and the Garage scene loads after a one-second
			// delay.
			mainRef.queueLoadLevel("Garage", 1);
		}
		
		void exitButtonClicked(){
			mainRef.setCPanel(mainRef.mainPanel);
		}
	}

	#endregion
}
