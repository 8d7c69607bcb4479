// The menu side's scenes as the game's scene files hold them: the patcher, the main menu, the Splash lobby, the Garage
// and the Profile; art is blank placeholders. The patcher must be registered right before the menu (it loads the next
// scene in build order).
using System;
using System.Reflection;
using MGPatcherClient.Core;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Zalritor;

public static class MenuScenes {
	/// <summary>
	/// The patcher is built with installed version 1 and latest version 2.
	/// </summary>
	public static void register() {
		Host.RegisterScene("Patcher", delegate { patcher(1, 2); });
		Host.RegisterScene("Menu", menu);
		Host.RegisterScene("Splash", splash);
		Host.RegisterScene("Garage", garage);
		Host.RegisterScene("Profile", profile);
	}

	/// Starts the game's web server stand-in and points phpLogin's addresses at it. The first request pays for the HTTP
	/// client's start-up; made here, it does not eat into the game's login timeout (frames run faster than real time).
	public static void startServer() {
		// GameServer.Start is called every time to get the address, but the warm-up request goes
		// out only when no server URL existed before the call.
		bool running = GameServer.url != null;
		phpLogin.serverURL = GameServer.Start();
		if (running) return;
		WWWForm form = new WWWForm();
		form.AddField("callback", "getNews");
		// This posts callback=getNews to callback.php with chunked transfer off. The loop sleeps 1
		// ms at a time until the request is done, and the response is disposed unread.
		UnityWebRequest first = UnityWebRequest.Post(phpLogin.phpPath + "callback.php", form);
		first.chunkedTransfer = false;
		first.SendWebRequest();
		while (!first.isDone) System.Threading.Thread.Sleep(1);
		first.Dispose();
	}

	// ---- patcher ----
	public static void patcher(int installedVersion, int latestVersion) {
		// The status text and both version numbers go to ProgressPatch, and only Update gets a
		// listener here. Play gets no listener in this method.
		GameObject canvas = ui("Patcher", null);
		canvas.AddComponent<Canvas>();
		Button update = button("Update", canvas.transform);
		button("Play", canvas.transform);
		Text status = text("StatusInfo", canvas.transform, "");
		canvas.AddComponent<mgPatcherUI>();
		ProgressPatch patch = new GameObject("PatchClient").AddComponent<ProgressPatch>();
		patch.statusText = status;
		patch.installedVersion = installedVersion;
		patch.latestVersion = latestVersion;
		update.onClick.AddListener(patch.OnClickUpdate);
	}

	// ---- main menu ----
	public static void menu() {
		// The Photon object with phpLogin and the GameData object are created before the canvas
		// and its MainMenuControler.
		new GameObject("Photon").AddComponent<phpLogin>();
		gameData();
		GameObject canvas = ui("Canvas", null);
		canvas.AddComponent<Canvas>();
		MainMenuControler c = canvas.AddComponent<MainMenuControler>();

		// Only MainPanel starts active. Every other panel is made inactive and shown through the
		// controller.
		c.mainPanel = panel("MainPanel", canvas.transform, true);
		MainPanel main = c.mainPanel.gameObject.AddComponent<MainPanel>();
		main.mainRef = c;
		main.newGame = button("NewGame", c.mainPanel);
		main.continueButton = button("Continue", c.mainPanel);
		main.multiPlayerButton = button("Multiplayer", c.mainPanel);
		main.settingsButton = button("Settings", c.mainPanel);
		main.loadButton = button("Load", c.mainPanel);
		main.exitButton = button("Exit", c.mainPanel);

		// The single-player map panel gets four phase buttons, and the multiplayer one gets none.
		c.mapPanel = mapPanel("MapPanel", canvas.transform, c, true);
		c.mapPanelMP = mapPanel("MapPanelMP", canvas.transform, c, false);
		c.msgPanel = panel("MsgPanel", canvas.transform, false);
		text("Message", c.msgPanel, "Cannot connect at this time.");
		c.loadingMsgPanel = panel("LoadingMsgPanel", canvas.transform, false);
		text("Loading", c.loadingMsgPanel, "Loading...");
		// The login panel is a child of LoadingMsgPanel, so it is active in the hierarchy only
		// while that panel is shown.
		loginPanel(c.loadingMsgPanel);

		c.settingsPanel = panel("SettingsPanel", canvas.transform, false);
		settings(c.settingsPanel);
		backButton(c.settingsPanel, c);
		c.loadPanel = panel("LoadPanel", canvas.transform, false);
		backButton(c.loadPanel, c);

		c.namePanel = panel("NamePanel", canvas.transform, false);
		NameInputPanel names = c.namePanel.gameObject.AddComponent<NameInputPanel>();
		names.mainRef = c;
		names.nameField = input("NameField", c.namePanel);
		names.nickField = input("NickField", c.namePanel);
		names.okButton = button("OK", c.namePanel);
		names.errorText = text("Error", c.namePanel, "Please enter your name and nickname.");
		// cPanel starts as the main panel, the one backButton also returns to.
		c.cPanel = c.mainPanel;
	}

	static RectTransform mapPanel(string name, Transform parent, MainMenuControler c, bool withPhases) {
		// The panel starts inactive. There is one MapScreen image per Game.levelNames entry,
		// numbered from 1, and the two lock texts start hidden. roomBtns is an empty array, not
		// null.
		RectTransform p = panel(name, parent, false);
		MapPanel m = p.gameObject.AddComponent<MapPanel>();
		m.mainRef = c;
		m.newRoomBtn = button("Go", p);
		m.exitButton = button("Back", p);
		m.arrowL = button("ArrowL", p);
		m.arrowR = button("ArrowR", p);
		m.lockTxt = text("LockText", p, "Finish more races to unlock this map.").gameObject;
		m.lockTxtPhase = text("LockPhaseText", p, "Complete the previous phase to unlock.").gameObject;
		m.lockTxt.SetActive(false);
		m.lockTxtPhase.SetActive(false);
		m.phaseDescriptionTxt = text("PhaseDescription", p, "").gameObject;
		ui("lineBG", p);
		m.roomBtns = new GameObject[0];
		m.mapScreens = new GameObject[Game.levelNames.Length];
		for (int i = 0; i < m.mapScreens.Length; i++) m.mapScreens[i] = image("MapScreen" + (i + 1), p).gameObject;
		// With phases, Phase1 to Phase4 are made, each with a selectedBG image child.
		m.phaseBtns = new GameObject[withPhases ? 4 : 0];
		for (int i = 0; i < m.phaseBtns.Length; i++) {
			m.phaseBtns[i] = button("Phase" + (i + 1), p).gameObject;
			image("selectedBG", m.phaseBtns[i].transform);
		}
		return p;
	}

	/// <summary>
	/// NewAccount and LockForms start inactive, while InfoBox, Login, InputLogin and InputPass
	/// start active.
	/// </summary>
	static void loginPanel(Transform parent) {
		GameObject o = ui("LoginPanel", parent);
		LoginPanel l = o.AddComponent<LoginPanel>();
		l.panelInfoBox = ui("InfoBox", o.transform);
		l.txtInfo = text("Info", l.panelInfoBox.transform, "");
		l.panelLogin = ui("Login", o.transform);
		l.btnLogin = button("LoginButton", l.panelLogin.transform);
		l.btnRegister = button("Register", l.panelLogin.transform);
		l.btnPlayAsGuest = button("PlayAsGuest", l.panelLogin.transform);
		l.panelNewAccount = ui("NewAccount", o.transform);
		l.inputNickname = input("NewNickname", l.panelNewAccount.transform);
		l.btnCreateNewAccount = button("CreateAccount", l.panelNewAccount.transform);
		l.btnCancelNewAccount = button("CancelAccount", l.panelNewAccount.transform);
		l.panelNewAccount.SetActive(false);
		l.panelInputLogin = ui("InputLogin", o.transform);
		l.inputLogin = input("LoginField", l.panelInputLogin.transform);
		l.panelInputPass = ui("InputPass", o.transform);
		l.inputPass = input("PasswordField", l.panelInputPass.transform);
		l.lockFormsObj = ui("LockForms", o.transform);
		l.lockFormsObj.SetActive(false);
	}

	/// <summary>
	/// The dropdown's caption image is disabled. The private field
	/// readSpritesFromPersistentPlayerDataDir of DropdownFillOptions is set to "reticles" through
	/// reflection. Every value change calls pref.set with the dropdown.
	/// </summary>
	static void settings(Transform parent) {
		GameObject o = ui("ReticleDropdown", parent);
		Dropdown d = o.AddComponent<Dropdown>();
		d.captionImage = image("Caption", o.transform);
		d.captionImage.enabled = false;
		SetPref pref = o.AddComponent<SetPref>();
		pref.prefName = "reticle";
		DropdownFillOptions fill = o.AddComponent<DropdownFillOptions>();
		serialized(fill, "readSpritesFromPersistentPlayerDataDir", "reticles");
		o.AddComponent<SetReticlePref>();
		d.onValueChanged.AddListener(delegate (int i) { pref.set(d); });

		// The music button gets an Image, a Button, an AudioSource and a MusicToggle holding its
		// two sprites. No click listener is added here.
		GameObject music = ui("Music", parent);
		music.AddComponent<Image>();
		music.AddComponent<Button>();
		music.AddComponent<AudioSource>();
		MusicToggle toggle = music.AddComponent<MusicToggle>();
		toggle.onSprite = sprite("musicOn");
		toggle.offSprite = sprite("musicOff");
	}

	static void backButton(Transform parent, MainMenuControler c) {
		// Back goes through setCPanel with mainPanel.
		button("Back", parent).onClick.AddListener(delegate { c.setCPanel(c.mainPanel); });
	}

	static void gameData() {
		GameData data = new GameObject("GameData").AddComponent<GameData>();
		data.settings.defaultReticle = sprite("reticleDefault");
	}

	// ---- Splash (lobby) ----
	public static void splash() {
		// The Game object is flagged as in the lobby with a garage. Its MainMenu sits on the
		// Photon object next to phpLogin, and CountryDetection gets three flag sprites in a fixed
		// order.
		Game g = new GameObject("Game").AddComponent<Game>();
		g.isInLobby = true;
		g.hasGarage = true;
		GameObject photon = new GameObject("Photon");
		photon.AddComponent<phpLogin>();
		MainMenu mm = mainMenu(photon);
		CountryDetection flags = new GameObject("CountryDetection").AddComponent<CountryDetection>();
		flags.flagSprites = new Sprite[] { sprite("XX"), sprite("RO"), sprite("US") };

		GameObject canvas = ui("LobbyCanvas", null);
		canvas.AddComponent<Canvas>();
		SplashUI s = canvas.AddComponent<SplashUI>();
		s.tLobbyNicknames = text("LobbyNicknames", canvas.transform, "");
		s.playersRoomsTxt = text("PlayersRooms", canvas.transform, "");
		s.bBack = button("Back", canvas.transform);
		// Back leaves for "Menu" through MainMenu.loadLevel.
		s.bBack.onClick.AddListener(delegate { mm.loadLevel("Menu"); });
		s.panel_RoomListing = panel("RoomListingPanel", canvas.transform, true).gameObject;
		s.roomBtnsParentTF = ui("Rooms", s.panel_RoomListing.transform).transform;
		s.panel_leaders = panel("LeadersPanel", canvas.transform, false).gameObject;
		s.leaderBtnsParentTF = ui("Leaders", s.panel_leaders.transform).transform;
		s.panel_news = panel("NewsPanel", canvas.transform, false).gameObject;
		s.newsText = text("News", s.panel_news.transform, "");
		s.panel_createRoom = panel("CreateRoomPanel", canvas.transform, false).gameObject;
		// There is one create button per level name, for example "Create" plus Game.levelNames[0].
		s.createRoomBtns = new Button[Game.levelNames.Length];
		for (int i = 0; i < s.createRoomBtns.Length; i++) s.createRoomBtns[i] = button("Create" + Game.levelNames[i], s.panel_createRoom.transform);
		s.loadingObj = text("LoadingText", canvas.transform, "Loading...").gameObject;
		s.loadingObj.SetActive(false);
		// RoomBtn gets an Image, a Button and four named texts. LeaderBtn gets a flag image and
		// four texts but no Button.
		s.roomBtnPrefab = Host.Prefab("RoomBtn");
		ui(s.roomBtnPrefab);
		s.roomBtnPrefab.AddComponent<Image>();
		s.roomBtnPrefab.AddComponent<Button>();
		foreach (string t in new string[] { "Text_Room", "Text_Players", "Text_Map", "Text_Mode" }) text(t, s.roomBtnPrefab.transform, "");
		s.leaderBtnPrefab = Host.Prefab("LeaderBtn");
		ui(s.leaderBtnPrefab);
		image("Image_Flag", s.leaderBtnPrefab.transform);
		foreach (string t in new string[] { "Text_Rank", "Text_Name", "Text_XP", "Text_Level" }) text(t, s.leaderBtnPrefab.transform, "");

		foreach (string tab in new string[] { "Lobby", "Find", "CreateRoom", "Garage", "Profile", "Leaders", "News" }) {
			string name = tab;
			// Each tab button calls setTab with its own name, so TabGarage calls setTab("Garage").
			button("Tab" + tab, canvas.transform).onClick.AddListener(delegate { mm.setTab(name); });
		}
		SharedScene.buildChat();
	}

	/// <summary>
	/// The skin's custom styles are named bigBucks and smallBucks. There are nine stats dot
	/// textures, statsDots0 to statsDots8, and the rest are fixed layout numbers.
	/// </summary>
	static MainMenu mainMenu(GameObject photon) {
		MainMenu mm = photon.AddComponent<MainMenu>();
		GUISkin skin = new GUISkin();
		GUIStyle big = new GUIStyle(), small = new GUIStyle();
		big.name = "bigBucks";
		small.name = "smallBucks";
		skin.customStyles = new GUIStyle[] { big, small };
		mm.customSkin = skin;
		mm._carColorChoices = new Color[] { Color.red, Color.blue, Color.green };
		mm.btnActiveTex = tex("btnActive");
		mm.btnActiveHoverTex = tex("btnActiveHover");
		mm.statsBG = tex("statsBG");
		mm.statsBtnPlusNorm = tex("statsBtnPlus");
		mm.statsBtnPlusOV = tex("statsBtnPlusOver");
		mm.statsBtnMinusNorm = tex("statsBtnMinus");
		mm.statsBtnMinusOV = tex("statsBtnMinusOver");
		mm.statsDots = new Texture[9];
		for (int i = 0; i < 9; i++) mm.statsDots[i] = tex("statsDots" + i);
		mm.statsDotsPosStart = new Vector2(100, 120);
		mm.statsDotsDim = new Vector2(200, 30);
		mm.statsDotsYspace = 40;
		mm.motorBucksLabelPos = new Vector2(100, 40);
		return mm;
	}

	// ---- Garage ----
	public static void garage() {
		Game g = new GameObject("Game").AddComponent<Game>();
		g.isInGarage = true;
		g.hasGarage = true;
		GameObject cam = new GameObject("Main Camera");
		// The MainMenuCamera tag lets Camera.main find this camera, which is placed at (0, 2,
		// -20).
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 2, -20);
		cam.AddComponent<Camera>();
		new GameObject("GarageCam").AddComponent<GarageCam>();
		GameObject photon = new GameObject("Photon");
		photon.AddComponent<phpLogin>();
		MainMenu mm = mainMenu(photon);
		// carName comes from Game.chosenCarNum as it stands when the scene is built.
		mm.carName = "Car " + Game.chosenCarNum;
		GameObject canvas = ui("GarageCanvas", null);
		canvas.AddComponent<Canvas>();
		button("Race", canvas.transform).onClick.AddListener(mm.loadChosenMap);
		for (int i = 1; i <= PlanetScenes.jetCarNum; i++) {
			// carNum copies i because a for loop's variable is shared by every delegate made in
			// the loop. Without the copy, each button would call chooseCar with jetCarNum + 1.
			// With jetCarNum 4, the buttons are Car1, Car2, Car3 and Jet.
			int carNum = i;
			button(i == PlanetScenes.jetCarNum ? "Jet" : "Car" + i, canvas.transform).onClick.AddListener(delegate { mm.chooseCar(carNum); });
		}
	}

	// ---- Profile ----
	public static void profile() {
		// This scene has a camera tagged MainCamera, an MTAvatar with its background texture, an
		// unflagged Game, and Back to Splash through MainMenu.loadLevel.
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		MTAvatar avatar = new GameObject("Avatar").AddComponent<MTAvatar>();
		avatar.bgPanel = tex("avatarPanel");
		new GameObject("Game").AddComponent<Game>();
		GameObject photon = new GameObject("Photon");
		photon.AddComponent<phpLogin>();
		MainMenu mm = mainMenu(photon);
		GameObject canvas = ui("ProfileCanvas", null);
		canvas.AddComponent<Canvas>();
		button("Back", canvas.transform).onClick.AddListener(delegate { mm.loadLevel("Splash"); });
	}

	/// The "Connecting . . ." overlay a map scene holds for online play.
	public static ShowStatusWhenConnecting connectingStatus() {
		// The skin holds one custom style, named bigLabel.
		ShowStatusWhenConnecting s = new GameObject("ConnectingStatus").AddComponent<ShowStatusWhenConnecting>();
		s.Skin = new GUISkin();
		GUIStyle big = new GUIStyle();
		big.name = "bigLabel";
		s.Skin.customStyles = new GUIStyle[] { big };
		return s;
	}

	/// The avatar parts an MTAvatar with isDataLocal builds from: each body's elements with a material per variant.
	public static GameObject avatarPack() {
		GameObject pack = Host.Prefab("AvatarParts");
		MaterialPack mats = pack.AddComponent<MaterialPack>();
		string[] categories = { "face", "eyes", "hair", "top", "pants", "shoes" };
		string[] variants = { "plain", "red", "blue" };
		// The materials form one flat array indexed by category times 3 plus variant. For example,
		// hair (2) and red (1) give index 7, named "red_hair".
		mats.materials = new Material[categories.Length * variants.Length];
		for (int c = 0; c < categories.Length; c++)
			for (int v = 0; v < variants.Length; v++) {
				mats.materials[c * variants.Length + v] = new Material();
				mats.materials[c * variants.Length + v].name = variants[v] + "_" + categories[c];
			}
		// Female and Male each get six inactive children named by category, each with a
		// MeshRenderer, and both bodies start inactive.
		foreach (string body in new string[] { "Female", "Male" }) {
			GameObject b = new GameObject(body);
			b.transform.SetParent(pack.transform, false);
			foreach (string category in categories) {
				GameObject e = new GameObject(category);
				e.transform.SetParent(b.transform, false);
				e.AddComponent<MeshRenderer>();
				e.SetActive(false);
			}
			b.SetActive(false);
		}
		return pack;
	}

	// ---- pieces ----
	static GameObject ui(string name, Transform parent) {
		// The RectTransform is added before parenting. SetParent with false keeps the local
		// values, not the world position.
		GameObject o = new GameObject(name);
		ui(o);
		if (parent != null) o.transform.SetParent(parent, false);
		return o;
	}

	static void ui(GameObject o) {
		o.AddComponent<RectTransform>();
	}

	static RectTransform panel(string name, Transform parent, bool active) {
		// The cast holds because ui added a RectTransform. The offsets of ±400 and ±300 make the
		// panel 800 by 600 larger than its anchors.
		RectTransform p = (RectTransform)ui(name, parent).transform;
		p.offsetMin = new Vector2(-400, -300);
		p.offsetMax = new Vector2(400, 300);
		p.gameObject.SetActive(active);
		return p;
	}

	static Text text(string name, Transform parent, string content) {
		Text t = ui(name, parent).AddComponent<Text>();
		t.text = content;
		return t;
	}

	static Image image(string name, Transform parent) {
		return ui(name, parent).AddComponent<Image>();
	}

	static Button button(string name, Transform parent) {
		GameObject o = ui(name, parent);
		o.AddComponent<Image>();
		return o.AddComponent<Button>();
	}

	static InputField input(string name, Transform parent) {
		return ui(name, parent).AddComponent<InputField>();
	}

	static Texture2D tex(string name) {
		// Each texture is a blank 32 by 32 carrying only a name.
		Texture2D t = new Texture2D(32, 32);
		t.name = name;
		return t;
	}

	static Sprite sprite(string name) {
		// The sprite covers the whole 32 by 32 texture, with its pivot at the centre.
		Sprite s = Sprite.Create(tex(name), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
		s.name = name;
		return s;
	}

	// A private [SerializeField] as the scene file sets it.
	static void serialized(object target, string field, object value) {
		// The field may be public or private but must be an instance field. For a wrong name,
		// GetField returns null and SetValue throws a NullReferenceException.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}
}
