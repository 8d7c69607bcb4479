/*
 * Runs the menu scene's lobby. In the Splash scene, a one-second timer polls the network room list
 * and filters rooms by countdown, protocol version, game state and level requirement. It keeps one
 * button per room, or one per player in Find mode, under the listing panel, reusing existing
 * buttons and destroying the ones no longer matched. setTab switches the shared menuMode/curTab,
 * which then decides which panels show, which web requests for leaders or news start, or which
 * scene loads. Creating or joining a room stores the room name, map and host flag in static fields
 * and goes through loadLevel, which ignores repeated loads. OnGUI draws the create-room options
 * and the garage upgrade editor, which spends bucks and stores stat levels in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zalritor
{
    public class MainMenu : MonoBehaviour
    {
        #region Public Variables
        public Text[] roomTxts;
        /// <summary>
        /// Inspector-assigned palette, copied into the static carColorChoices in Awake so it can be
        /// reached without an instance.
        /// </summary>
        public Color[] _carColorChoices;
        public static Color[] carColorChoices;
        public static Color carColorChoice;
        public GameObject newRoomBtn;
        public GameObject loadingCanvas;
        public float lobbyX = 0;
        #endregion

        #region Private Variables
        private Game g;
        private SplashUI splashUI;
        private string levelReqStr = "0";
        private Vector2 scrollPos = Vector2.zero;
        /// <summary>
        /// Holds the active tab name given to setTab; updateGUI compares it against "Lobby",
        /// "Find", "Leaders" and "News" to decide which panel is visible and whether the room list
        /// is refreshed.
        /// </summary>
        private string menuMode = "Lobby"; //Create Room, Lobby, Find
        /// <summary>
        /// Always set together with menuMode in setTab; OnGUI reads this copy to decide whether to
        /// draw the create-room fields.
        /// </summary>
        private string curTab = "Lobby";
        private string findName = string.Empty;
        private int prevRoomCount = 999;
        private int prevAvailableRoomCount = 999;
        private bool attemptingToConnect = false;
        public string carName = string.Empty;
        private bool loadingLevel = false;
        private bool mapLockEnabled = false;
        private string newRoomName = string.Empty;
        private CountryDetection countryDetection;
        #endregion

        #region Public Static Variables
        /// <summary>
        /// Last MainMenu to run Awake; each new instance overwrites it.
        /// </summary>
        public static MainMenu Instance;
        public static string chosenRoomName, chosenMapName;
        public static bool chosenRoomIsPrivate;
        public static int pLevelReq = 0;
        public static bool pIsHost = false, pIsAdmin = false;
        /// <summary>
        /// Index 0..2 into the "No Fog / Light Fog / Heavy Fog" grid drawn in OnGUI.
        /// </summary>
        public static int chosenFogLevel = 0;
        /// <summary>
        /// Raw text from the create-room field, capped at 24 characters by the TextField;
        /// createRoom trims it and falls back to a random name when it is blank.
        /// </summary>
        public static string typedRoomName = string.Empty;
        /// <summary>
        /// Index 0..2 into the "Full / Sparse / Bare" grid drawn in OnGUI.
        /// </summary>
        public static int chosenDeclutter = 0;
        #endregion

        #region GUI Variables
        public GUISkin customSkin, customSkin_Locked;
        public GUIStyle activeStyle, scrollViewStyle;
        public Texture2D btnActiveTex, btnActiveHoverTex;
        public Texture2D curStatsBG;
        public Rect curStatsBGRect;
        public float lobbyWidth = 800, lobbyHeight = 380, scrollPosWidth = 528;
        public int leftColWidth = 110;
        public Texture garageComingSoonImg;
        public Texture statsBG;
        public Texture2D statsBtnPlusOV, statsBtnMinusOV, statsBtnPlusNorm, statsBtnMinusNorm;
        public Texture[] statsDots;
        public Vector2 offsetAll;
        public Vector2 statsDotsPosStart;
        public Vector2 motorBucksLabelPos;
        public Vector2 statsDotsDim;
        public float statsDotsYspace;
        public Vector2 minusBtnPos;
        #endregion

        private void Awake()
        {
            // Static handle is set before anything else, so other code can reach this menu as soon
            // as Awake has run.
            Instance = this;
            g = Game.s;
            menuMode = "Lobby";
            _phpLogin = GetComponent<phpLogin>();
            carColorChoices = _carColorChoices;
            Cursor.lockState = CursorLockMode.None;
            Game.setCursor(true);
            // At exactly 800 pixels wide, the lobby area is shrunk so the fixed-size GUILayout
            // area still fits the screen.
            if (Screen.width == 800)
            {
                lobbyWidth = 714f;
                lobbyHeight = 355f;
            }
            countryDetection = (CountryDetection)FindObjectOfType(typeof(CountryDetection));
            // Everything below resets the host and room choices, and it runs only when the menu
            // sits in the Splash scene.
            if (SceneManager.GetActiveScene().name != "Splash") return;
            pIsHost = false;
            // Random.Range with int bounds excludes the maximum, so default names run from "Room
            // 1000" to "Room 9998".
            chosenRoomName = "Room " + Random.Range(1000, 9999);
            pLevelReq = 0;
            if (newRoomBtn != null) newRoomBtn.SetActive(false);
        }

        public void updateXPstats()
        {
            phpLogin.updateXPstats();
        }

        private void Start()
        {
            // The periodic refresh is only started in the Splash scene; in other scenes updateGUI
            // runs only when setTab calls it.
            if (SceneManager.GetActiveScene().name != "Splash") return;
            splashUI = SplashUI.s;
            Game.chosenMapName = Game.levelNames[0];
            // Calls updateGUI at once and then every second, which drives the room-list rebuild
            // and the player/room counters.
            InvokeRepeating("updateGUI", 0, 1f);
        }

        private void Update()
        {
            if (g.isInLobby)
            {
                bool showNonAvailableRooms = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                // Reacts only to the frame where Shift changes state, so the listing is rebuilt
                // once per press or release instead of every frame.
                if (!holdingShiftDown && showNonAvailableRooms)
                {
                    // SHIFT key pressed
                    holdingShiftDown = true;
                    updateRoomListing();
                }
                else if (!showNonAvailableRooms && holdingShiftDown)
                {
                    // SHIFT key released
                    holdingShiftDown = false;
                    updateRoomListing();
                }
            }
        }
        /// <summary>
        /// Edge-detection state for Update; updateRoomListing reads it to offer a private room
        /// instead of a public one (editor only).
        /// </summary>
        private bool holdingShiftDown = false;
        /// <summary>
        /// Counts updateGUI ticks that got past the single-player and login checks; the create-room
        /// button is withheld until it exceeds 3.
        /// </summary>
        private int cGUIupdate = 0;
        
        /// <summary>
        /// Filled in updateRoomListing with every current room button; getRoomBtn removes each
        /// button it reuses or creates, and cleanRoomBtns destroys whatever is left.
        /// </summary>
        private List < GameObject > roomBtnsNotAccountedFor;
        /// <summary>
        /// Totals from the most recent updateRoomListing, shown in the players/rooms text by
        /// updateGUI.
        /// </summary>
        private int showTotalRooms = 0, showTotalPlayers = 0;

        public void updateGUI()
        {
            if (Game.isSinglePlayer) return;
            if (!phpLogin.logged) return;
            cGUIupdate++;
            if (g.isInLobby)
            {
                // The back button is only offered while Photon reports a connection.
                splashUI.bBack.gameObject.SetActive(PhotonNetwork.connected);
            }


            if (g.isInLobby && (menuMode == "Lobby" || menuMode == "Find"))
            {
                // SetActive is called only when the state actually differs, so each one-second
                // tick does not re-toggle panels that are already right.
                if (!splashUI.panel_RoomListing.activeInHierarchy) splashUI.panel_RoomListing.SetActive(true);
                updateRoomListing();
            }
            else
            {
                if (splashUI.panel_RoomListing.activeInHierarchy) splashUI.panel_RoomListing.SetActive(false);
            }

            if (g.isInLobby && menuMode == "Leaders")
            {
                if (!splashUI.panel_leaders.activeInHierarchy) splashUI.panel_leaders.SetActive(true);
            }
            else
            {
                if (splashUI.panel_leaders.activeInHierarchy) splashUI.panel_leaders.SetActive(false);
            }

            if (g.isInLobby && menuMode == "News")
            {
                if (!splashUI.panel_news.activeInHierarchy) splashUI.panel_news.SetActive(true);
            }
            else
            {
                if (splashUI.panel_news.activeInHierarchy) splashUI.panel_news.SetActive(false);
            }


            if (g.isInLobby)
            {
                // Uses totals from the last listing pass; in tabs other than Lobby or Find they
                // are not refreshed. Example: 1 player over 3 rooms gives "1 Player\n3 Rooms";
                // zero players clears the text.
                if (showTotalPlayers > 0)
                {
                    string playerWord = "Players";
                    if (showTotalPlayers == 1) playerWord = "Player";
                    string roomWord = "Rooms";
                    if (showTotalRooms == 1) roomWord = "Room";
                    splashUI.playersRoomsTxt.text = showTotalPlayers + " " + playerWord + "\n" + showTotalRooms + " " + roomWord;
                }
                else
                {
                    splashUI.playersRoomsTxt.text = string.Empty;
                }
            }
        }
        /// <summary>
        /// Raw leaderboard records from ShowLeaders, one per '~'-separated entry, each read as
        /// "name,xp" with an optional third country-code field.
        /// </summary>
        private string[] leaders;

        private void updateLeadersPanel()
        {
            // Rows are rebuilt from scratch each time instead of being reused.
            splashUI.leaderBtnsParentTF.DestroyChildren();
            if (leaders != null && leaders.Length > 0)
            {
                int curRank = 0;
                foreach (string leader in leaders)
                {
                    // The rank increments before the field check, so a malformed record still uses
                    // up a rank number; breaking at 200 shows at most 199 rows.
                    curRank++;
                    if (curRank >= 200) break;
                    string[] fields = leader.Split(",".ToCharArray());
                    if (fields.Length > 1)
                    {
                        // Records without a country field use "XX", and a code with no flag sprite
                        // also falls back to the "XX" sprite.
                        string countryCode = fields.Length > 2 ? fields[2] : "XX";
                        string playerName = fields[0];
                        Sprite countryFlagSprite = null;
                        if (countryDetection != null)
                        {
                            countryFlagSprite = countryDetection.LoadFlagSprite(countryCode);
                            if (countryFlagSprite == null)
                                countryFlagSprite = countryDetection.LoadFlagSprite("XX");
                        }
														
                        GameObject leaderBtn = Instantiate<GameObject>(splashUI.leaderBtnPrefab);
                        if (countryFlagSprite != null) leaderBtn.transform.Find("Image_Flag").GetComponent<Image>().sprite = countryFlagSprite;
                        leaderBtn.transform.Find("Text_Rank").GetComponent<Text>().text = string.Empty + curRank;
                        leaderBtn.transform.Find("Text_Name").GetComponent<Text>().text = playerName;
                        // Displayed XP is the raw value scaled by Game.xpCoef and floored, e.g. a
                        // coefficient of 0.5 on "1235" shows 617, while the level column is
                        // computed from the unscaled value.
                        int xp = Mathf.FloorToInt(Game.xpCoef * int.Parse(leader.Split(",".ToCharArray())[1]));
                        leaderBtn.transform.Find("Text_XP").GetComponent<Text>().text = xp.commas();
                        leaderBtn.transform.Find("Text_Level").GetComponent<Text>().text = string.Empty + Game.calcLevel(int.Parse(leader.Split(",".ToCharArray())[1]));
                        leaderBtn.transform.SetParent(splashUI.leaderBtnsParentTF, false);
                    }
                }
            }
        }

        private void updateRoomListing()
        {
            int availableRoomCount = 0, totalRoomCount = 0;
            showTotalRooms = 0;
            showTotalPlayers = 0;
            // Snapshot of the existing buttons; every button touched below is removed from it, so
            // only rooms that disappeared are left for cleanRoomBtns.
            roomBtnsNotAccountedFor = splashUI.roomBtnsParentTF.gameObject.GetAllChildren();
            RoomInfo[] roomsList = PhotonNetwork.GetRoomList();
            int roomCount = roomsList.Length;
            for (int i = 0; i < roomCount; i++)
            {
                RoomInfo curRoom = roomsList[i];
                // Players are totalled before any filter, so the player count includes rooms that
                // are not listed.
                showTotalPlayers += curRoom.PlayerCount;
                string roomName = curRoom.Name;
                // Rooms whose countdown has dropped below 11 are hidden; the property is read as a
                // double and truncated, so 10.9 becomes 10 and is skipped.
                if (curRoom.CustomProperties["countdownToRace"] != null)
                    if ((int)(double)curRoom.CustomProperties["countdownToRace"] < 11)
                        continue;
                int netVersion = Game.netVersion;
                // A room without a netVersion counts as the current version; rooms newer than this
                // client are not listed.
                if (curRoom.CustomProperties["netVersion"] != null) netVersion = (int)curRoom.CustomProperties["netVersion"];
                if ((netVersion <= Game.netVersion) && (GameState)curRoom.CustomProperties["curGameState"] != GameState.PostRace)
                {
                    int roomLevelReq = 0;
                    if (curRoom.CustomProperties["curLevel"] != null)
                    {
                        roomLevelReq = (int)curRoom.CustomProperties["curLevel"];
                        // -1 means the room has no level requirement; otherwise rooms that require
                        // more than the player's level are skipped.
                        if (roomLevelReq != -1 && roomLevelReq > phpLogin.curLevel)
                            continue;
                    }
                    availableRoomCount++;
                    totalRoomCount++;
                    string levelName = (string)curRoom.CustomProperties["levelName"];
                    // In Find mode each nickname in the room gets its own button, matched by room
                    // name plus player name, so players can be found by name.
                    if (menuMode == "Find")
                    {
                        string nicknamesString = curRoom.CustomProperties["roomNicknames"] as string;
                        if (nicknamesString != null)
                        {
                            string[] nicknames = nicknamesString.Split(",".ToCharArray());
                            foreach (string playerName in nicknames)
                            {
                                if (playerName == string.Empty) continue;
                                Button _btn = getRoomBtn(curRoom.Name, levelName, "CTF", playerName).GetComponent<Button>();
                                // Listeners are cleared on every refresh because buttons are
                                // reused; without this each tick would stack another join handler.
                                _btn.onClick.RemoveAllListeners();
                                Text _txtMode = _btn.transform.Find("Text_Mode").GetComponent<Text>();
                                // Find mode treats a room as full one slot earlier than
                                // MaxPlayers, Lobby mode two slots earlier. Example with
                                // MaxPlayers 10: Find blocks at 9 players, Lobby shows "7 / 8" and
                                // blocks at 8.
                                if (curRoom.PlayerCount >= (curRoom.MaxPlayers - 1))
                                {
                                    _txtMode.text = "[FULL]";
                                    _btn.interactable = false;
                                }
                                else
                                {
                                    _txtMode.text = "CTF";
                                    _btn.interactable = true;
                                    // Local copies give each lambda its own room and map, rather
                                    // than sharing variables from the loop.
                                    string capturedRoomName = roomName;
                                    string capturedMapName = levelName;
                                    _btn.onClick.AddListener(() =>
                                    {
                                        joinRoom(capturedRoomName, capturedMapName);
                                    }
                                    );
                                }
                            }
                        }
                    }
                    else
                    {
                        Button _btn = getRoomBtn(curRoom.Name, levelName, "CTF").GetComponent<Button>();
                        _btn.onClick.RemoveAllListeners();
                        Text _txtPlayers = _btn.transform.Find("Text_Players").GetComponent<Text>();
                        if (curRoom.PlayerCount >= (curRoom.MaxPlayers - 2))
                        {
                            _txtPlayers.text = "[FULL]";
                            _btn.interactable = false;
                        }
                        else
                        {
                            _txtPlayers.text = curRoom.PlayerCount + " / " + (curRoom.MaxPlayers - 2);
                            _btn.interactable = true;
                            string capturedRoomName = roomName;
                            string capturedMapName = levelName;
                            _btn.onClick.AddListener(() =>
                            {
                                joinRoom(capturedRoomName, capturedMapName);
                            }
                            );
                        }
                    }
                }
            }
            // Both counters receive values counted in the same way, since availableRoomCount and
            // totalRoomCount are incremented together.
            prevRoomCount = availableRoomCount;
            prevAvailableRoomCount = totalRoomCount;
            showTotalRooms = availableRoomCount;
            // The create button is only added in Lobby mode after the first few ticks. Its label
            // is what getRoomBtn matches, so each label keeps its own single button.
            if (menuMode == "Lobby" && cGUIupdate > 3)
            {
                GameObject notAccountedFor_CreateBtn;
                // Shift switches to a private room only inside the editor; elsewhere every room
                // created from this button is public.
                if (Application.isEditor && holdingShiftDown)
                {
                    chosenRoomIsPrivate = true;
                    notAccountedFor_CreateBtn = getRoomBtn("[ CREATE PRIVATE ]", string.Empty, string.Empty);
                }
                else
                {
                    chosenRoomIsPrivate = false;
                    notAccountedFor_CreateBtn = getRoomBtn("[ CREATE NEW ]", string.Empty, string.Empty);
                }
                // Reapplied on every pass so the create button stays below all room buttons,
                // including newly instantiated ones.
                notAccountedFor_CreateBtn.transform.SetAsLastSibling();
                notAccountedFor_CreateBtn.transform.Find("Text_Players").GetComponent<Text>().text = string.Empty;
                notAccountedFor_CreateBtn.GetComponent<Button>().onClick.RemoveAllListeners();
                notAccountedFor_CreateBtn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    setTab("CreateRoom");
                }
                );
            }
            cleanRoomBtns();
        }

        public void createRoom(int mapIndex)
        {
            SplashUI.s.panel_createRoom.SetActive(false);
            // Use mapName
            string mapName = Game.levelNames[mapIndex];

            // Use typedRoomName
            if (typedRoomName.Trim().Length == 0)
            {
                newRoomName = "Room " + Random.Range(1000, 9999);
            }
            else
            {
                newRoomName = typedRoomName.Trim();
            }

            chosenRoomName = newRoomName;
            Game.chosenMapName = mapName;
            chosenMapName = mapName;
            // The creator is marked as host; with a garage the player goes there first, otherwise
            // straight to the chosen map.
            pIsHost = true;
            if (g.hasGarage)
            {
                loadLevel("Garage");
            }
            else
            {
                loadLevel(chosenMapName);
            }
        }

        private void cleanRoomBtns()
        {
            foreach (GameObject roomBtn in roomBtnsNotAccountedFor)
            {
                Destroy(roomBtn);
            }
        }

        private GameObject accountRoomBtn(GameObject roomBtnObj)
        {
            // Removing the button from the pending list is what keeps it from being destroyed by
            // cleanRoomBtns in this pass.
            if (roomBtnsNotAccountedFor.Contains(roomBtnObj))
            {
                roomBtnsNotAccountedFor.Remove(roomBtnObj);
            }
            return roomBtnObj;
        }

        /// <summary>
        /// Returns an existing button whose room label matches (and, when playerName is given,
        /// whose player label matches too) or creates and parents a new one; either way it is
        /// claimed in roomBtnsNotAccountedFor.
        /// </summary>
        private GameObject getRoomBtn(string roomName, string levelName, string mode, string playerName = "")
        {
            foreach (Transform t in splashUI.roomBtnsParentTF)
            {
                if (t.Find("Text_Room").GetComponent<Text>().text == roomName)
                {
                    // Without a player name the first button with the room name wins, so Lobby
                    // mode keeps at most one button per room name.
                    if (playerName.Length == 0) return accountRoomBtn(t.gameObject);
                    if (t.Find("Text_Players").GetComponent<Text>().text == playerName)
                        return accountRoomBtn(t.gameObject);
                }
            }
            GameObject roomBtn = Instantiate<GameObject>(splashUI.roomBtnPrefab);
            roomBtn.transform.Find("Text_Room").GetComponent<Text>().text = roomName;
            // In Lobby mode the players label is left for updateRoomListing to fill with the
            // count; in Find mode it stores the nickname used for matching.
            if (playerName.Length > 0) roomBtn.transform.Find("Text_Players").GetComponent<Text>().text = playerName;
            roomBtn.transform.Find("Text_Map").GetComponent<Text>().text = levelName;
            roomBtn.transform.Find("Text_Mode").GetComponent<Text>().text = mode;
            roomBtn.transform.SetParent(splashUI.roomBtnsParentTF, false);
            // Adds the pointer handler only when the prefab does not already carry one.
            if (roomBtn.GetComponent<PointerEventsController>() == null)
            {
                roomBtn.AddComponent<PointerEventsController>();
            }
            return accountRoomBtn(roomBtn);
        }

        private void joinRoom(string _roomName, string _chosenMapName)
        {
            // Joining always clears the host flag; the map comes from the room's levelName
            // property captured when the button was built.
            pIsHost = false;
            chosenRoomName = _roomName;
            Game.chosenMapName = _chosenMapName;
            if (g.hasGarage)
            {
                loadLevel("Garage");
            }
            else
            {
                loadChosenMap();
            }
        }

        public void setTab(string newTab)
        {
            curTab = newTab;
            menuMode = newTab;
            // setTab may run before Start has cached SplashUI (e.g. outside the Splash scene), so
            // it is looked up here on demand.
            if (!splashUI)
                splashUI = SplashUI.s;

            // Both panels are hidden first, so switching tabs never leaves a stale one visible;
            // the cases below re-enable only what the new tab needs.
            splashUI.panel_RoomListing.SetActive(false);
            splashUI.panel_createRoom.SetActive(false);
            switch (newTab)
            {
                case "CreateRoom":
                    splashUI.panel_createRoom.SetActive(true);
                    break;
                case "Lobby":
                    splashUI.panel_RoomListing.SetActive(true);
                    // Lobby and Find buttons are keyed differently (per room vs per player), so
                    // the list is emptied and rebuilt for the new mode.
                    splashUI.roomBtnsParentTF.DestroyChildren();
                    break;
                case "Garage":
                    Game.chosenMapName = "Splash";
                    chosenMapName = Game.chosenMapName;
                    loadLevel("Garage");
                    break;
                case "Profile":
                    Game.chosenMapName = "Splash";
                    chosenMapName = Game.chosenMapName;
                    // Makes sure an avatar configuration exists in PlayerPrefs before the Profile
                    // scene loads, generating a random one when the stored string is empty.
                    if (PlayerPrefs.GetString(MTAvatar.prefName).Length == 0)
                    {
                        PlayerPrefs.SetString(MTAvatar.prefName, mgNetPlayer.getRndAvatarConfig());
                    }
                    loadLevel("Profile");
                    break;
                case "Find":
                    splashUI.roomBtnsParentTF.DestroyChildren();
                    break;
                case "Leaders":
                    StartCoroutine(ShowLeaders());
                    break;
                case "News":
                    StartCoroutine(ShowNews());
                    break;
            }
            // Refreshes immediately rather than waiting up to a second for the next timed
            // updateGUI.
            splashUI.updateUI();
            updateGUI();
        }

        private void OnGUI()
        {
            GUI.skin = customSkin;

            // Lobby GUI is suppressed until login completes.
            if (g.isInLobby && !phpLogin.logged) return;

            // This local shadows the leftColWidth field, so the inspector value is not used here.
            int leftColWidth = 110;

            GUI.skin.textArea.alignment = TextAnchor.UpperLeft;
            GUI.skin.verticalScrollbar.fixedWidth = 15;
            GUI.skin.label.fixedHeight = 0;

            // Rebuilt each OnGUI call from the current skin's button style with the active
            // textures.
            activeStyle = new GUIStyle(GUI.skin.button);
            activeStyle.normal.background = btnActiveTex;
            activeStyle.hover.background = btnActiveHoverTex;

            Rect r;

            #region Create Room
            
            if (curTab == "CreateRoom")
            {
                Matrix4x4 oldMatrix = GUI.matrix;
                float prefWidth = 1680;
                float prefHeight = 1050;
                // Scales a fixed 1680x1050 layout to the screen. Example: on 1920x1080 the factors
                // are about 1.143 and 1.029, so x = 600 lands near 686.
                GUI.matrix = Matrix4x4.TRS(
                    Vector3.zero,
                    Quaternion.identity,
                    new Vector3(Screen.width / prefWidth, Screen.height / prefHeight, 1));

                string[] fogLabels = new string[3] { "No Fog", "Light Fog", "Heavy Fog" };
                chosenFogLevel = GUI.SelectionGrid(new Rect(600, 700, 300, 38), chosenFogLevel, fogLabels, 3);
                GUI.Label(new Rect(600, 740, 300, 30), "Room Name:");
                typedRoomName = GUI.TextField(new Rect(600, 765, 300, 30), typedRoomName, 24);
                string[] declutterLabels = new string[3] { "Full", "Sparse", "Bare" };
                chosenDeclutter = GUI.SelectionGrid(new Rect(600, 800, 300, 38), chosenDeclutter, declutterLabels, 3);
                // The matrix is restored so that later GUI calls draw unscaled.
                GUI.matrix = oldMatrix;
            }
            #endregion

            #region Edit Vehicle
            if (Game.upgradesEnabled && !loadingLevel && g.isInGarage)
            {
                if (!Game.curChoiceLocked)
                {
                    GUIStyle bigBucks = GUI.skin.GetStyle("bigBucks"), smallBucks = GUI.skin.GetStyle("smallBucks");
                    GUIStyle styleMinus = new GUIStyle();
                    styleMinus.normal.background = statsBtnMinusNorm;
                    styleMinus.onActive.background = null;
                    styleMinus.onFocused.background = null;
                    styleMinus.hover.background = statsBtnMinusOV;
                    GUIStyle stylePlus = new GUIStyle();
                    stylePlus.normal.background = statsBtnPlusNorm;
                    stylePlus.onActive.background = null;
                    stylePlus.onFocused.background = null;
                    stylePlus.hover.background = statsBtnPlusOV;

                    GUI.Label(new Rect(0, 0, 1060, 600), statsBG);
                    GUI.Label(new Rect(motorBucksLabelPos.x + 20, motorBucksLabelPos.y - 35, 300, 100), carName);
                    GUI.Label(new Rect(motorBucksLabelPos.x, motorBucksLabelPos.y, 300, 100), "$" + phpLogin.curMotorBucks, bigBucks);
                    // Levels are read from PlayerPrefs keys "login.carNum.statIndex", with
                    // statIndex starting at 1.
                    int[] statLevels = new int[Game.totalUpgrades];
                    for (int i = 1; i <= Game.totalUpgrades; i++)
                    {
                        string prefName = phpLogin.formLogin + "." + Game.chosenCarNum + "." + i;
                        statLevels[i - 1] = PlayerPrefs.GetInt(prefName);
                        if (statLevels[i - 1] > 0)
                        {
                            playerHasUpgradedBefore = true;
                            // A stored level above the maximum is treated as 0 for this frame
                            // only; the stored value is not rewritten.
                            if (statLevels[i - 1] > Game.maxUpgradeLevelPerStat) statLevels[i - 1] = 0;
                        }
                    }
                    for (int i = 1; i <= Game.totalUpgrades; i++)
                    {
                        string prefName = phpLogin.formLogin + "." + Game.chosenCarNum + "." + i;
                        int curLevel = statLevels[i - 1];
                        int statLevel = curLevel;
                        int imageIndex = statLevel;
                        // Levels above 8 share the last dot image, so statsDots needs at least
                        // nine entries.
                        if (imageIndex > 8) imageIndex = 8;
                        Texture statDotTex = statsDots[imageIndex];
                        r = new Rect(statsDotsPosStart.x, statsDotsPosStart.y + (i - 1) * statsDotsYspace, statsDotsDim.x, statsDotsDim.y);
                        GUI.Label(r, statDotTex);
                        r.y -= 10;
                        r.x += statsDotsDim.x - 10;
                        int costForNext = Game.costForUpgrade(statLevel);
                        int refundForCur = 0;
                        // The refund for removing a level is the price that level cost to buy.
                        // Example: at level 2 the plus button charges costForUpgrade(2) and the
                        // minus button returns costForUpgrade(1), the price paid going from 1 to
                        // 2.
                        if (statLevel > 0) refundForCur = Game.costForUpgrade(statLevel - 1);
                        string priceStr = "$" + costForNext;
                        // At or above the maximum the price reads "Maxed" and the plus button is
                        // not drawn.
                        if (statLevel >= Game.maxUpgradeLevelPerStat)
                        {
                            priceStr = "Maxed";
                            statLevel = Game.maxUpgradeLevelPerStat;
                        }
                        GUI.Label(r, priceStr, smallBucks);
                        Rect statMinusRect = new Rect(r.x + minusBtnPos.x, r.y + minusBtnPos.y, statsBtnMinusOV.width, statsBtnMinusOV.height);
                        if (curLevel > 0)
                        {
                            if (GUI.Button(statMinusRect, string.Empty, styleMinus))
                            {
                                PlayerPrefs.SetInt(prefName, curLevel - 1);
                                phpLogin.curMotorBucks += refundForCur;
                            }
                        }
                        Rect statPlusRect = new Rect(statMinusRect.x + statMinusRect.width, statMinusRect.y, statsBtnPlusOV.width, statsBtnPlusOV.height);
                        // The plus button only appears when the player can afford the next level.
                        if (phpLogin.curMotorBucks >= costForNext && statLevel < Game.maxUpgradeLevelPerStat)
                        {
                            if (GUI.Button(statPlusRect, string.Empty, stylePlus))
                            {
                                PlayerPrefs.SetInt(prefName, curLevel + 1);
                                phpLogin.curMotorBucks -= costForNext;
                            }
                        }
                    }
                    // Weight choice is stored per login and car, with index 0..2 for
                    // Light/Normal/Heavy; when nothing is stored it defaults to 1 (Normal).
                    int _weight = PlayerPrefs.GetInt(phpLogin.formLogin + "." + Game.chosenCarNum + ".weight", 1);
                    int weightChoice = GUI.SelectionGrid(
                        new Rect(statsDotsPosStart.x, statsDotsPosStart.y + 7 * statsDotsYspace, 330, 38),
                        _weight,
                        new string[] {"Light", "Normal", "Heavy"},
                        3);
                    // PlayerPrefs is written only when the selection changes, not on every GUI
                    // pass.
                    if (weightChoice != _weight)
                    {
                        PlayerPrefs.SetInt(phpLogin.formLogin + "." + Game.chosenCarNum + ".weight", weightChoice);
                    }
                }
                // While in the garage with upgrades enabled, nothing below is drawn, even when the
                // car choice is locked.
                return;
            }
            #endregion

            if (!Game.isSinglePlayer)
            {
                if (!PhotonNetwork.connected)
                {
                    GUI.Label(new Rect((Screen.width / 2) - 100, (Screen.height / 2), 300, 40), "... Connecting To Network ...");
                }
                // waitForConnect sets this flag as soon as it starts, so during its two-second
                // wait OnGUI returns here and ShowConnectingGUI does not start further coroutines.
                if (attemptingToConnect) return;

                if (!PhotonNetwork.connected) { ShowConnectingGUI(); return; }
                // Once inside a room the lobby is no longer drawn.
                if (PhotonNetwork.room != null) return;

            }
            if (loadingLevel) return;

            // panels ......
            if (!g.isInLobby) return;
            // lobbyX is a fraction of the screen width; the area is vertically centred and then
            // pushed down by 50 pixels.
            r = new Rect(lobbyX * Screen.width, Screen.height / 2 - lobbyHeight / 2 + 50, lobbyWidth, lobbyHeight);
            GUILayout.BeginArea(r);
            GUILayout.Space(5);
            GUILayout.BeginHorizontal();
            GUILayout.Label("", GUILayout.Width(leftColWidth));
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        private void getRaceRoom()
        {
            RoomInfo _chosenRoom = null;
            // With no rooms at all, the player becomes host.
            if (PhotonNetwork.GetRoomList().Length == 0)
            {
                print("..no races available..");
                pIsHost = true;
                return;
            }
            foreach (RoomInfo _roomInfo in PhotonNetwork.GetRoomList())
            {
                int curLevel = 0;
                // Takes the first room with a free slot and a nonzero countdown, and copies its
                // map name into Game.chosenMapName.
                if (_roomInfo.PlayerCount < _roomInfo.MaxPlayers && curLevel != -1 && curLevel <= phpLogin.curLevel && (double)_roomInfo.CustomProperties["countdownToRace"] != 0)
                {
                    _chosenRoom = _roomInfo;
                    Game.chosenMapName = _chosenRoom.CustomProperties["levelName"] as string;
                    break;
                }
            }

            // If nothing qualifies, the player hosts instead; otherwise the chosen room's name is
            // stored and the host flag is cleared.
            if (_chosenRoom == null)
            {
                pIsHost = true;
                return;
            }
            pIsHost = false;
            chosenRoomName = _chosenRoom.Name;
        }

        private void ShowConnectingGUI()
        {
            GUILayout.BeginArea(new Rect((Screen.width - 400) / 2, (Screen.height - 300) / 2, 400, 300));
            GUILayout.Label("Connecting to server...");
            // Starts the two-second connect wait; see the attemptingToConnect check in OnGUI for
            // how repeats are held off.
            StartCoroutine(waitForConnect());
            GUILayout.EndArea();
        }

        /// <summary>
        /// The garage's car buttons: the car the client drives from the next map on, by its number in
        /// the map's carPrefabs, named on the garage's stats board.
        /// </summary>
        public void chooseCar(int carNum)
        {
            Game.chosenCarNum = carNum;
            carName = "Car " + carNum;
            print("chooseCar: Game.chosenCarNum=" + Game.chosenCarNum);
        }

        public void loadChosenMap()
        {
            // An empty map choice falls back to the first entry of Game.levelNames.
            if (Game.chosenMapName.Length == 0)
            {
                Game.chosenMapName = Game.levelNames[0];
            }
            print("loadChosenMap: Game.chosenMapName=" + Game.chosenMapName);
            loadLevel(Game.chosenMapName);
        }

        public void loadLevel(string mapName)
        {
            // Once loadingLevel is set, later calls on this instance do nothing, which stops
            // double scene loads from rapid clicks; OnGUI also checks it to stop drawing the
            // garage and lobby.
            if (loadingLevel) return;
            chosenMapName = mapName;
            loadingLevel = true;
            // When connected to the lobby chat, the player's lobby-chat removal is started before
            // the scene changes.
            if (mgChat.connectedToLobby && mgChat.Instance) mgChat.Instance.startRemoveLobbyPlayer();
            if (SplashUI.s)
            {
                if (SplashUI.s.panel_RoomListing)
                    SplashUI.s.panel_RoomListing.SetActive(false);
                // The loading indicator is shown and the room list hidden before the synchronous
                // LoadScene call.
                SplashUI.s.loadingObj.SetActive(true);
            }
            SceneManager.LoadScene(mapName);
        }

        IEnumerator ShowLeaders()
        {
            // The busy flag stops overlapping leaderboard requests when the Leaders tab is
            // selected repeatedly.
            if (wwwBusy_ShowLeaders) yield break;
            wwwBusy_ShowLeaders = true;
            WWW www = new WWW(phpLogin.URL_getLeaders);
            // Polls every 0.2 seconds instead of yielding the request itself.
            while (!www.isFinished())
            {
                yield return new WaitForSeconds(.2f);
            }
            if (www.hasError())
            {
                print("www error: " + www.error + ":" + www.text);
            }
            else
            {
                // The response is split on '~' into records, then updateLeadersPanel rebuilds the
                // rows; on error the previous rows stay.
                leaders = www.text.Split("~".ToCharArray());
                updateLeadersPanel();
            }
            www.Dispose();
            // The flag is cleared on both the error and success paths, so a failed request does
            // not block later ones.
            wwwBusy_ShowLeaders = false;
        }
        private bool wwwBusy_ShowLeaders = false;

        IEnumerator ShowNews()
        {
            splashUI.newsText.text = "\n...Connecting...";
            WWWForm form = new WWWForm();
            // Posts the login hash and a "getNews" callback name to callback.php; the reply text
            // is shown as-is.
            form.AddField("hash", phpLogin.hash);
            form.AddField("callback", "getNews");
            WWW www = new WWW(phpLogin.phpPath + "callback.php", form);
            while (!www.isFinished())
            {
                yield return new WaitForSeconds(.2f);
            }
            if (www.hasError())
            {
                // On failure the panel shows the error with a retry message, and the request is
                // disposed before leaving.
                splashUI.newsText.text = www.error + "\n(Sorry)\n Cannot connect at this time.\nPlease try again later.";
                www.Dispose();
                yield break;
            }
            splashUI.newsText.text = www.text;
            www.Dispose();
        }

        private phpLogin _phpLogin;
        private bool playerHasUpgradedBefore = false;

        IEnumerator waitForConnect()
        {
            // Keeps attemptingToConnect true for two seconds, during which OnGUI returns early.
            attemptingToConnect = true;
            yield return StartCoroutine(wait(2f));
            attemptingToConnect = false;
        }

        private IEnumerator wait(float delay)
        {
            // Polling in 0.1-second steps means the wait can run up to about one step longer than
            // the delay.
            float pauseEndTime = Time.time + delay;
            while (Time.time < pauseEndTime)
            {
                yield return new WaitForSeconds(.1f);
            }
        }
    }
}
