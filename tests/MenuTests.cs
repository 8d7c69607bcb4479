/*
 * Drives the game's menu, lobby, garage, profile and room scenes through a headless engine host
 * and checks what each screen shows and stores. Tests load scenes by name, press buttons by the
 * game object name of an active button, and advance time in frames or seconds before asserting.
 * The login client, fake game server, player prefs and static game settings are shared by every
 * test. The constructor sets them to a fresh, logged-out player "bob", and Dispose clears the
 * statics again afterwards. Helpers chain these steps into longer flows, such as logging in,
 * hosting a room from the lobby, or starting a race with a client.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Zalritor;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class MenuTests : EngineTest, IDisposable {
	/// <summary>
	/// xUnit builds a new instance for each test and disposes it afterwards, so this clears the
	/// statics that would otherwise carry over into the next test's menus: login state, chosen fog
	/// and declutter, and the typed room name.
	/// </summary>
	public void Dispose() {
		phpLogin.logged = false;
		phpLogin.assignLogin("", "");
		phpLogin.formPassword = "";
		phpLogin.chatBanned = false;
		Game.upgradesEnabled = false;
		MainMenu.chosenFogLevel = 0;
		MainMenu.chosenDeclutter = 0;
		MainMenu.typedRoomName = "";
	}

	/// <summary>
	/// The server must be started and reset before the scenes are registered and the login is
	/// assigned, so every test begins with an empty account list. Bob's form password is set to his
	/// nickname "Bobby"; the multiplayer test checks that the server account is created with
	/// exactly that password.
	/// </summary>
	public MenuTests() {
		MenuScenes.startServer();
		GameServer.Reset();
		MenuScenes.register();
		phpLogin.logged = false;
		phpLogin.chatBanned = false;
		phpLogin.assignLogin("bob", "Bobby");
		phpLogin.formPassword = "Bobby";
		phpLogin.curMotorBucks = 0;
		mgChat.myMessagesTxt = "";
		Game.returnToLobbyState = string.Empty;
		Game.isSinglePlayer = false;
		Game.chosenCarNum = 1;
		PlayerPrefs.SetString("name", "bob");
	}

	/// <summary>
	/// Two frames let the new scene's objects wake up and run their first Update before a test
	/// looks for them.
	/// </summary>
	static void load(string scene) {
		SceneManager.LoadScene(scene);
		Host.RunFrames(2);
	}

	/// <summary>
	/// Only objects active in the hierarchy count, so a button on a hidden panel is not found even
	/// when it exists. The first match is returned, and a missing name throws, which fails the
	/// test.
	/// </summary>
	static T find<T>(string name) where T : Component {
		foreach (T c in Host.AllComponents<T>()) if (c.gameObject.name == name && c.gameObject.activeInHierarchy) return c;
		throw new Exception("no active " + name);
	}

	/// <summary>
	/// The handler is invoked directly rather than through input, and then one frame is run so any
	/// Update-driven effects of the click have happened before the caller asserts.
	/// </summary>
	static void click(string name) {
		find<Button>(name).onClick.Invoke();
		Host.RunFrames(1);
	}

	/// <summary>
	/// Waits, with a limit of 100, until the controller's panel slide has finished. The result of
	/// the wait is not checked, so a slide that never ends shows up later as a failed panel
	/// assertion.
	/// </summary>
	static MainMenuControler menu() {
		MainMenuControler c = UnityEngine.Object.FindObjectOfType<MainMenuControler>();
		Host.RunUntil(() => !c.isAnimating, 100);
		return c;
	}

	/// <summary>
	/// Unlike menu(), this fails the test at once if the login flag is not set within the limit of
	/// 500.
	/// </summary>
	static void login() {
		phpLogin.s.startLogin();
		Assert.True(Host.RunUntil(() => phpLogin.logged, 500));
	}

	[Fact]
	public void PatcherUpdatesWhenRequiredThenLoadsTheNextSceneInBuildOrder() {
		load("Patcher");
		// Neither Play nor Update is shown, yet the patcher still moves on to the Menu scene by
		// itself.
		Assert.False(find<Text>("StatusInfo").transform.parent.Find("Play").gameObject.activeSelf);
		Assert.False(GameObject.Find("Patcher").transform.Find("Update").gameObject.activeSelf);
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 50));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void MultiplayerLogsInWithTheNicknameAsPasswordAndOpensTheOnlineMapPanel() {
		load("Menu");
		MainMenuControler c = menu();
		Assert.True(c.mainPanel.gameObject.activeSelf);
		click("Multiplayer");
		Assert.True(Host.RunUntil(() => c.cPanel == c.mapPanelMP && !c.isAnimating, 500));
		Assert.Equal("Bobby", GameServer.accounts["bob"].password);
		Assert.False(c.mainPanel.gameObject.activeSelf);
		Assert.Equal(0f, c.mapPanelMP.localPosition.x);
		Assert.False(Game.isSinglePlayer);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void FailedLoginShowsTheErrorResetsTheLoginFormAndFallsBackToTheMainPanel() {
		// The account already exists with password "secret", while the form sends "Bobby", so the
		// server rejects the login.
		GameServer.addAccount("bob", "secret", "Bobby", 0, 0);
		load("Menu");
		MainMenuControler c = menu();
		LoginPanel form = c.loadingMsgPanel.GetComponentsInChildren<LoginPanel>(true)[0];
		form.panelInputLogin.SetActive(false);
		form.inputPass.text = "typed";
		click("Multiplayer");
		// The error is only logged through a placeholder message, so the test waits on the log
		// text instead of a dialog.
		Assert.True(Host.RunUntil(() => Host.log.Contains("TODO showConnectError:Wrong login or password."), 500));
		Assert.True(form.panelInputLogin.activeSelf);
		Assert.Equal("", form.inputPass.text);
		Assert.Equal("Please Login or Create an Account", phpLogin.s.formText);
		// The fall-back to the main panel is delayed, so 5.5 seconds are run before it is checked.
		Host.RunSeconds(5.5f);
		Assert.Equal(c.mainPanel, menu().cPanel);
		Assert.False(phpLogin.logged);
	}

	[Fact]
	public void PanelChangesSlideAndRequestsDuringASlideAreDropped() {
		load("Menu");
		MainMenuControler c = menu();
		click("Settings");
		// Right after the click both panels are mid-slide: settings enters from the left while the
		// main panel leaves to the right.
		Assert.True(c.isAnimating);
		Assert.True(c.settingsPanel.localPosition.x < 0 && c.mainPanel.localPosition.x > 0);
		// This request arrives during the slide and is dropped, so the settings panel stays
		// current and the load panel never activates.
		c.setCPanel(c.loadPanel);
		Assert.Equal(c.settingsPanel, menu().cPanel);
		Assert.False(c.loadPanel.gameObject.activeSelf);
		click("Back");
		Assert.Equal(c.mainPanel, menu().cPanel);
		click("Exit");
		Assert.Contains("Application.Quit()", Host.log);
	}

	[Fact]
	public void LoggedInPlayerReturnsStraightToTheModeLastPlayed() {
		phpLogin.logged = true;
		// With "offline" as the last mode, a logged-in player skips the main panel and lands on
		// the single-player map panel, with upgrades turned on.
		Game.returnToLobbyState = "offline";
		load("Menu");
		Assert.Equal(menu().mapPanel, menu().cPanel);
		Assert.True(Game.isSinglePlayer && Game.upgradesEnabled);
	}

	[Fact]
	public void MapPanelWrapsRemembersPhasesAndLocksByProgressThenGoLoadsTheGarage() {
		// Prefs keys are built from the login name: one race done unlocks the Continue path, and
		// one completed phase on map 1 leaves phase 2 open and phase 3 locked.
		PlayerPrefs.SetInt("bob-numberOfRacesDone", 1);
		PlayerPrefs.SetInt("bob1-phasesCompleted", 1);
		load("Menu");
		MainMenuControler c = menu();
		click("Continue");
		menu();
		MapPanel m = c.mapPanel.GetComponent<MapPanel>();
		Assert.Equal(1, m.curMap);
		click("Phase3");
		Assert.True(m.lockTxtPhase.activeSelf);
		Assert.False(m.newRoomBtn.interactable);
		click("Phase2");
		Assert.Equal("Distruge toate masinile inainte linia de sosire!", m.phaseDescriptionTxt.GetComponent<Text>().text);
		Assert.True(m.newRoomBtn.interactable);
		// Map selection wraps around. Left from map 1 gives map 6, which is locked at this
		// progress; two rights then go 6 → 1 → 2, which is open.
		click("ArrowL");
		Assert.Equal(6, m.curMap);
		Assert.Equal("Map6", Game.chosenMapName);
		Assert.True(m.lockTxt.activeSelf);
		click("ArrowR");
		click("ArrowR");
		Assert.Equal(2, m.curMap);
		Assert.False(m.lockTxt.activeSelf);
		// Back on map 1, the phase picked before (2) is restored rather than reset.
		click("ArrowL");
		Assert.Equal(2, m.curPhase);
		click("Go");
		// Go names the room with a "Room " prefix, shows the loading panel and then loads the
		// Garage.
		Assert.StartsWith("Room ", MainMenu.chosenRoomName);
		Assert.Equal(c.loadingMsgPanel, menu().cPanel);
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Garage", 60));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void NameInputRejectsBlankNamesReturnsOtherwiseAndEscapeQuits() {
		load("Menu");
		MainMenuControler c = menu();
		c.gameObject.SendMessage("doShowNameInput");
		NameInputPanel p = menu().cPanel.GetComponent<NameInputPanel>();
		Assert.False(p.errorText.enabled);
		p.nameField.text = "Bob";
		// A nickname of only spaces counts as blank and shows the error, while a one-letter
		// nickname is accepted.
		p.nickField.text = "  ";
		click("OK");
		Assert.True(p.errorText.enabled);
		p.nickField.text = "B";
		click("OK");
		Assert.Equal(c.mainPanel, menu().cPanel);
		// With Escape held, opening the name input quits the application instead of waiting for a
		// name.
		Input.SetKey(KeyCode.Escape, true);
		c.gameObject.SendMessage("doShowNameInput");
		Host.RunFrames(2);
		Assert.Contains("Application.Quit()", Host.log);
	}

	/// <summary>
	/// Adds a room that another client appears to host, always on Map2. The countdown, network
	/// version, game state and level are the fields the lobby filters on in the test below.
	/// </summary>
	static void othersRoom(string name, double countdown, int netVersion, int state, int level) {
		Hashtable p = new Hashtable();
		p["levelName"] = "Map2";
		p["countdownToRace"] = countdown;
		p["netVersion"] = netVersion;
		p["curGameState"] = state;
		p["curLevel"] = level;
		PhotonNetwork.AddOthersRoom(name, 10, 3, p);
	}

	[Fact]
	public void LobbyListsOpenRoomsWithCountsAndCreatingARoomLoadsTheGarage() {
		// Only "Open" passes the lobby filter. "Starting" has 10.9 left on its countdown, "Newer"
		// has another netVersion, "Over" is past the race, and "Pros" has level 5.
		othersRoom("Open", 30.0, 1, 0, -1);
		othersRoom("Starting", 10.9, 1, 0, -1);
		othersRoom("Newer", 30.0, 2, 0, -1);
		othersRoom("Over", 30.0, 1, (int)GameState.PostRace, -1);
		othersRoom("Pros", 30.0, 1, 0, 5);
		load("Splash");
		login();
		Assert.True(Host.RunUntil(() => GameServer.lobbyPlayers.ContainsKey("bob"), 500));
		// The wait of just over four seconds lets the lobby refresh its room list.
		Host.RunSeconds(4.1f);
		SplashUI ui = SplashUI.s;
		Assert.Equal(2, ui.roomBtnsParentTF.childCount);
		Transform open = ui.roomBtnsParentTF.GetChild(0);
		Assert.Equal("Open", open.Find("Text_Room").GetComponent<Text>().text);
		Assert.Equal("3 / 8", open.Find("Text_Players").GetComponent<Text>().text);
		Assert.Equal("[ CREATE NEW ]", ui.roomBtnsParentTF.GetChild(1).Find("Text_Room").GetComponent<Text>().text);
		// The player count covers all five rooms at 3 players each (5 × 3 = 15), while the room
		// count covers only the one listed room.
		Assert.Equal("15 Players\n1 Room", ui.playersRoomsTxt.text);
		// The second row is the "[ CREATE NEW ]" button, which opens the create-room panel.
		ui.roomBtnsParentTF.GetChild(1).GetComponent<Button>().onClick.Invoke();
		Assert.True(ui.panel_createRoom.activeSelf);
		click("CreateIsland");
		Assert.Equal("Garage", SceneManager.GetActiveScene().name);
		Assert.Equal("Island", Game.chosenMapName);
		Assert.True(MainMenu.pIsHost);
		// Once bob has moved to the Garage as host, the server no longer lists him as a lobby
		// player.
		Assert.True(Host.RunUntil(() => !GameServer.lobbyPlayers.ContainsKey("bob"), 500));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void LobbyLeadersAndNewsComeFromTheServer() {
		// Ace has 1000 XP and the country "RO". The row shows the XP grouped as "1,000", a level
		// of 4 and a flag sprite named after the country.
		GameServer.addAccount("ace", "x", "Ace", 1000, 0).country = "RO";
		GameServer.news = "Race on Sunday";
		load("Splash");
		login();
		click("TabLeaders");
		Transform rows = SplashUI.s.leaderBtnsParentTF;
		// Two rows are expected: Ace, plus bob, whose account the login creates.
		Assert.True(Host.RunUntil(() => rows.childCount == 2, 500));
		Assert.Equal("Ace", rows.GetChild(0).Find("Text_Name").GetComponent<Text>().text);
		Assert.Equal("1,000", rows.GetChild(0).Find("Text_XP").GetComponent<Text>().text);
		Assert.Equal("4", rows.GetChild(0).Find("Text_Level").GetComponent<Text>().text);
		Assert.Equal("RO", rows.GetChild(0).Find("Image_Flag").GetComponent<Image>().sprite.name);
		Assert.True(SplashUI.s.panel_leaders.activeSelf);
		click("TabNews");
		Assert.True(Host.RunUntil(() => SplashUI.s.newsText.text == "Race on Sunday", 500));
		Assert.False(SplashUI.s.panel_leaders.activeSelf);
		click("TabProfile");
		Assert.Equal("Profile", SceneManager.GetActiveScene().name);
		// Opening the profile leaves a non-empty avatar config stored in prefs.
		Assert.NotEqual("", PlayerPrefs.GetString(MTAvatar.prefName));
	}

	[Fact]
	public void LobbyChatShowsServerLinesSendsCleanedLinesAndBlocksFloods() {
		GameServer.chat.Add("[3] [Ann] hi");
		GameServer.lobbyPlayers["ann"] = "Ann Lee";
		load("Splash");
		mgChat chat = mgChat.Instance;
		// With the update delay lowered to 2, the seeded server line and the nickname list show up
		// quickly.
		chat.chatUpdateDelay = 2;
		login();
		Assert.True(Host.RunUntil(() => chat.chatText.text == "[3] [Ann] hi", 500));
		// The space in the nickname "Ann Lee" is shown as an underscore.
		Assert.True(Host.RunUntil(() => SplashUI.s.tLobbyNicknames.text.Contains("Ann_Lee\n\n"), 500));
		chat.inputField.text = "you fuck";
		Input.PressKey(KeyCode.Return);
		// The sent line comes back tagged and with the filtered word replaced by a heart.
		Assert.True(Host.RunUntil(() => chat.chatText.text.EndsWith("[1] [Bobby] you ♥ "), 500));
		chat.inputField.text = "again";
		Input.PressKey(KeyCode.Return);
		Host.RunFrames(2);
		Assert.Contains("You are sending too many messages!", chat.chatText.text);
		// The second message is blocked by the flood check, so the server holds only the seeded
		// line plus the first sent line.
		Assert.Equal(2, GameServer.chat.Count);
	}

	[Fact]
	public void BannedPlayerSeesTheBanIsNotListedInTheLobbyAndSendsNoChat() {
		// The ban lives on the server account, so it only takes effect after login. The first send
		// is dropped, and the ban text shows after the lobby is loaded again.
		GameServer.addAccount("bob", "Bobby", "Bobby", 0, 0).chatBanned = true;
		load("Splash");
		login();
		mgChat.Instance.inputField.text = "hello";
		Input.PressKey(KeyCode.Return);
		Host.RunSeconds(1);
		Assert.Empty(GameServer.chat);
		load("Splash");
		Host.RunSeconds(1);
		Assert.Equal("You are banned from chat.", mgChat.Instance.chatText.text);
		Assert.Empty(GameServer.lobbyPlayers);
		// The ban also covers in-race chat: the local message list stays empty.
		raceWithClient();
		mgChat.Instance.inputField.text = "gg";
		Input.PressKey(KeyCode.Return);
		Host.RunFrames(2);
		Assert.Empty(mgChat.Instance.messages);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ALeaderRowWithoutACountryIsBuiltWithTheXXFlag() {
		load("Splash");
		MainMenu m = UnityEngine.Object.FindObjectOfType<MainMenu>();
		BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
		// The private field is set to a leader entry that has a name and XP but no country, and
		// the private rebuild is called, so no server round trip is needed.
		typeof(MainMenu).GetField("leaders", f).SetValue(m, new string[] { "Ace,1000" });
		typeof(MainMenu).GetMethod("updateLeadersPanel", f).Invoke(m, null);
		Transform row = SplashUI.s.leaderBtnsParentTF.GetChild(0);
		Assert.Equal("Ace", row.Find("Text_Name").GetComponent<Text>().text);
		Assert.Equal("XX", row.Find("Image_Flag").GetComponent<Image>().sprite.name);
	}

	[Fact]
	public void GarageBuysAndRefundsUpgradesStoresWeightAndEasesTheCamera() {
		Game.upgradesEnabled = true;
		// Starting at 700 bucks, two purchases leave 100. The refund of one level then returns
		// 400, giving 500, so the second level cost 400 and the first 200.
		phpLogin.curMotorBucks = 700;
		load("Garage");
		GUI.Click("statsBtnPlus");
		Host.Frame();
		GUI.Click("statsBtnPlus");
		Host.Frame();
		Assert.Equal(2, PlayerPrefs.GetInt("bob.1.1"));
		Assert.Equal(100, phpLogin.curMotorBucks);
		Host.Frame();
		// At 100 bucks the plus button is no longer drawn.
		Assert.DoesNotContain("statsBtnPlus", GUI.drawn);
		GUI.Click("statsBtnMinus");
		Host.Frame();
		Assert.Equal(1, PlayerPrefs.GetInt("bob.1.1"));
		Assert.Equal(500, phpLogin.curMotorBucks);
		// A stat already set to the per-stat maximum is drawn as "Maxed".
		PlayerPrefs.SetInt("bob.1.2", Game.maxUpgradeLevelPerStat);
		Host.Frame();
		Assert.Contains("Maxed", GUI.drawn);
		GUI.Click("Heavy");
		Host.Frame();
		// Choosing "Heavy" stores weight 2 for car 1.
		Assert.Equal(2, PlayerPrefs.GetInt("bob.1.weight"));
		// The camera eases toward its garage target, so the distance to that point must shrink
		// over two seconds.
		float before = Vector3.Distance(Camera.main.transform.position, new Vector3(-2, 5, -10));
		Host.RunSeconds(2);
		Assert.True(Vector3.Distance(Camera.main.transform.position, new Vector3(-2, 5, -10)) < before);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void TheExampleClicksAGarageButtonByItsOrderAndTypesOnlyTheTextIntoTheRoomName() {
		Game.upgradesEnabled = true;
		phpLogin.curMotorBucks = 700;
		load("Garage");
		Session s = new Session();
		// "@3" picks the third "statsBtnPlus" by order. So stat 3 rises to 1 while stat 1 stays at
		// 0.
		s.command("gui statsBtnPlus @3");
		Assert.Equal(0, PlayerPrefs.GetInt("bob.1.1"));
		Assert.Equal(1, PlayerPrefs.GetInt("bob.1.3"));
		load("Splash");
		login();
		s.command("click TabCreateRoom");
		// The first word names the input field and the rest of the line is the text, spaces
		// included.
		s.command("type RoomName Fast lane");
		s.command("click CreateMap2");
		Assert.Equal("Fast lane", MainMenu.chosenRoomName);
	}

	/// <summary>
	/// Writes a small fixed-byte file with a .png extension. The reticle list below picks these
	/// files up by name.
	/// </summary>
	static void png(string dir, string name) {
		byte[] d = new byte[24];
		d[19] = 32;
		d[23] = 32;
		File.WriteAllBytes(Path.Combine(dir, name + ".png"), d);
	}

	[Fact]
	public void ReticleDropdownListsThePlayersSpritesAfterTheDefaultAndPreviewsTheChoice() {
		string dir = Path.Combine(Application.persistentDataPath, "reticles");
		Directory.CreateDirectory(dir);
		png(dir, "a");
		png(dir, "b");
		load("Menu");
		click("Settings");
		Host.RunFrames(2);
		Dropdown d = find<Dropdown>("ReticleDropdown");
		// The built-in default comes first, followed by the player's files a and b.
		Assert.Equal(new string[] { "reticleDefault", "a", "b" }, d.options.ConvertAll(o => o.text).ToArray());
		Assert.Equal(0, d.value);
		Assert.Equal("reticleDefault", PlayerPrefs.GetString("reticle"));
		// Setting the value raises the dropdown's change event, which stores the choice in prefs
		// and settings and shows it as the cursor. That cursor preview is gone again after about a
		// second.
		d.value = 2;
		Assert.Equal("b", PlayerPrefs.GetString("reticle"));
		Assert.Equal("b", GameData.s.settings.preferredReticle.name);
		Assert.Equal("b", Cursor.current.name);
		Host.RunSeconds(1.1f);
		Assert.Null(Cursor.current);
		load("Menu");
		click("Settings");
		Host.RunFrames(2);
		// The choice survives a scene reload, because it is read back from prefs.
		Assert.Equal(2, find<Dropdown>("ReticleDropdown").value);
		click("Music");
		Assert.Equal(1, PlayerPrefs.GetInt("muteMusic"));
		Assert.False(find<AudioSource>("Music").enabled);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ProfileBuildsTheStoredAvatarAndItsArrowsStoreTheNewConfig() {
		// The config is a body type followed by slot/material pairs, separated by "|".
		PlayerPrefs.SetString(MTAvatar.prefName, "Male|face|red_face|eyes|plain_eyes|hair|blue_hair|top|plain_top|pants|plain_pants|shoes|plain_shoes");
		load("Profile");
		Assert.NotNull(GameObject.Find("Male").transform.Find("red_face"));
		// The wait of 2.5 seconds lets the avatar build before the arrow controls are clicked.
		Host.RunSeconds(2.5f);
		// The first ">" switches the body to Female but keeps the slot materials, as the stored
		// prefix shows.
		GUI.Click(">");
		Host.RunFrames(3);
		Assert.StartsWith("Female|face|red_face", PlayerPrefs.GetString(MTAvatar.prefName));
		Assert.NotNull(GameObject.Find("Female"));
		GUI.Click(">", 3);
		Host.RunFrames(3);
		Assert.Contains("hair|plain_hair", PlayerPrefs.GetString(MTAvatar.prefName));
		Assert.Empty(Host.exceptions);
	}

	static void raceWithClient() {
		// Single-player race mode is set before the map is built, so the map spawns a local
		// client. The wait gives up after a limit of 50.
		Game.isSinglePlayer = true;
		Game.playMode = PlayMode.Race;
		Host.Build(() => { SharedScene.buildRaceMap(); });
		Assert.True(Host.RunUntil(() => Game.s.client != null, 50));
	}

	[Fact]
	public void RoomChatSendsTheLineToEveryoneAndKeepsTheLast50() {
		raceWithClient();
		mgChat chat = mgChat.Instance;
		chat.inputField.text = "gg";
		Input.PressKey(KeyCode.Return);
		Host.RunFrames(2);
		Assert.Equal("[Bobby] gg", chat.messages[chat.messages.Count - 1]);
		for (int i = 0; i < 60; i++) chat.AddMessage("m" + i);
		Assert.Equal(50, chat.messages.Count);
		Assert.Equal("m10", chat.messages[0]);
		Assert.Empty(Host.exceptions);
	}

	/// <summary>
	/// Builds a driver avatar under the given parent from the local parts pack. Because isDataLocal
	/// is true, it does not wait on network data.
	/// </summary>
	static MTAvatar seat(Transform parent) {
		MTAvatar a = null;
		GameObject parts = MenuScenes.avatarPack();
		Host.Build(() => {
			a = new GameObject("Driver").AddComponent<MTAvatar>();
			a.transform.SetParent(parent, false);
			a.isEditor = false;
			a.isDataLocal = true;
			a.allFabs = parts;
		});
		return a;
	}

	[Fact]
	public void PlayerAvatarIsBuiltFromItsConfigAndABotGetsARandomOneFromTheLocalParts() {
		PlayerPrefs.SetString(MTAvatar.prefName, "Female|face|blue_face|eyes|red_eyes|hair|plain_hair|top|red_top|pants|blue_pants|shoes|plain_shoes");
		raceWithClient();
		MTAvatar mine = seat(Game.s.client.transform);
		Host.RunSeconds(0.5f);
		Transform body = mine.transform.GetChild(0).Find("Female");
		Assert.True(body.gameObject.activeSelf);
		Assert.Equal("blue_face", body.Find("face").GetComponent<Renderer>().material.name);
		Assert.True(body.Find("shoes").gameObject.activeSelf);
		// The race map spawns bots only after a while, so this waits up to a limit of 1000 for the
		// first BotBrain.
		Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectsOfType<BotBrain>().Length > 0, 1000));
		Transform bot = UnityEngine.Object.FindObjectsOfType<BotBrain>()[0].transform.root;
		MTAvatar botAvatar = seat(bot);
		Host.RunFrames(2);
		// The bot gets one renderer for each of the six slots: face, eyes, hair, top, pants and
		// shoes. Building it leaves the player's stored config unchanged.
		Assert.Equal(6, botAvatar.GetComponentsInChildren<Renderer>().Length);
		Assert.StartsWith("Female|face|blue_face", PlayerPrefs.GetString(MTAvatar.prefName));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ConnectingStatusShowsUntilInARoomAndRemovesItselfOffline() {
		ShowStatusWhenConnecting s = null;
		Host.Build(() => { s = MenuScenes.connectingStatus(); });
		// In the lobby the status label is drawn as "Connecting" followed by the network state.
		// Once a room is joined, the component disables itself.
		Host.RunFrames(2);
		Assert.Contains("Status: JoinedLobby", GUI.drawn);
		Assert.StartsWith("Connecting", GUI.drawn[0]);
		PhotonNetwork.CreateRoom("r", new RoomOptions(), TypedLobby.Default);
		Host.RunFrames(2);
		Assert.False(s.enabled);
		Game.isSinglePlayer = true;
		// In single player the component destroys itself. Unity's overloaded == therefore makes
		// the reference compare equal to null.
		Host.Build(() => { s = MenuScenes.connectingStatus(); });
		Host.RunFrames(2);
		Assert.True(s == null);
	}

	// From the lobby's create-room panel through the Garage onto the map, as the room's host.
	static void hostFromLobby(string map) {
		// All scenes must be registered so that the chosen map scene can be loaded after the
		// Garage.
		AllScenes.register();
		click("TabCreateRoom");
		click("Create" + map);
		click("Race");
		Host.RunSeconds(2);
	}

	// Another player hosts a room on the defend map, then bob's client starts in the lobby.
	static void hostedBy(string name, string nickname, int honorPoints) {
		GameServer.addAccount(name, nickname, nickname, honorPoints, 0);
		phpLogin.assignLogin(name, nickname);
		phpLogin.formPassword = nickname;
		load("Splash");
		login();
		hostFromLobby(DefendScenes.defendMapName);
		// Switching to a new local client keeps the first player's room open on the server. Bob is
		// then restored and logs in as that separate client.
		PhotonNetwork.NewLocalClient();
		phpLogin.logged = false;
		phpLogin.assignLogin("bob", "Bobby");
		phpLogin.formPassword = "Bobby";
		load("Splash");
		login();
	}

	[Fact]
	public void AfterAnOnlineRaceThePlayerLeavesItsRoomAndRacesAgainInAListedRoom() {
		load("Splash");
		login();
		hostFromLobby("Map1");
		((GameManagerRace)Game.s.gameManager).inactivityLogout = 1;
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Splash", 2000));
		Assert.False(PhotonNetwork.inRoom);
		Assert.Empty(PhotonNetwork.GetRoomList());
		Hashtable p = new Hashtable();
		p["levelName"] = "Map1";
		p["curGameState"] = (int)GameState.Lobby;
		PhotonNetwork.AddOthersRoom("Ann's", 10, 1, p);
		// Ann's room has one player and is in the lobby state, so it is listed once the lobby
		// refreshes. Bob joining makes the player count 2.
		Host.RunSeconds(2.1f);
		Transform room = SplashUI.s.roomBtnsParentTF.GetChild(0);
		Assert.Equal("Ann's", room.Find("Text_Room").GetComponent<Text>().text);
		room.GetComponent<Button>().onClick.Invoke();
		Host.RunFrames(1);
		click("Race");
		Assert.Equal("Ann's", PhotonNetwork.room.Name);
		Assert.Equal(2, PhotonNetwork.room.PlayerCount);
		Assert.True(Host.RunUntil(() => Game.s.gameState == GameState.Racing, 600));
		Assert.Empty(Host.exceptions);
	}

	[Theory]
	[InlineData("Map1")]
	[InlineData("Map2")]
	[InlineData("Island")]
	[InlineData("Map4")]
	[InlineData("Military")]
	[InlineData("Map6")]
	public void EveryMapStartsOnlineFromTheLobby(string map) {
		load("Splash");
		login();
		hostFromLobby(map);
		Assert.Equal(map, SceneManager.GetActiveScene().name);
		// The block map builds chunks instead of a raced room, so it is checked for chunks only.
		if (map == BlockScenes.blockMapName) {
			Assert.NotEmpty(Host.AllComponents<Renvofen.Chunk>());
		} else {
			Assert.Equal(map, PhotonNetwork.room.CustomProperties["levelName"]);
			Assert.True(Game.s.client.drivingCar);
			Assert.NotEqual(GameState.Lobby, Game.s.gameState);
		}
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ARoomMadeWithHeavyFogAndBarePlaysFoggedWithItsClutterHidden() {
		load("Splash");
		login();
		click("TabCreateRoom");
		// Each GUI click needs its own frame, so the fog and declutter choices are stored before
		// the room is created.
		GUI.Click("Heavy Fog");
		Host.Frame();
		GUI.Click("Bare");
		Host.Frame();
		hostFromLobby(ArenaScenes.arenaMapName);
		Assert.True(RenderSettings.fog);
		Assert.Equal(Game.s.gameManager.heavyFogEndDistance, RenderSettings.fogEndDistance);
		// The declutter pass logs what it hid, and "Rock1" is one of the objects it removes.
		Assert.Contains(Host.log, l => l.EndsWith("Declutter: mode 2 on 'Island' hid 6 objects across 6 prefixes"));
		Assert.Null(GameObject.Find("Rock1"));
		Assert.True(Game.s.client.drivingCar);
	}

	[Fact]
	public void FindTabFindsARoomByAPlayersNickname() {
		hostedBy("ann", "Ann", 0);
		click("TabFind");
		// After the Find tab is opened, its list shows Ann's room with her nickname in the players
		// column.
		Host.RunSeconds(1.1f);
		Transform room = SplashUI.s.roomBtnsParentTF.GetChild(0);
		Assert.Equal("Ann", room.Find("Text_Players").GetComponent<Text>().text);
		Assert.Equal(DefendScenes.defendMapName, room.Find("Text_Map").GetComponent<Text>().text);
	}

	[Fact]
	public void ARoomAboveThePlayersLevelIsNotListed() {
		// Ace's 1600 honor points put the room above bob's level, so only the create button is
		// listed.
		hostedBy("ace", "Ace", 1600);
		Host.RunSeconds(4.1f);
		Assert.Equal(1, SplashUI.s.roomBtnsParentTF.childCount);
		Assert.Equal("[ CREATE NEW ]", SplashUI.s.roomBtnsParentTF.GetChild(0).Find("Text_Room").GetComponent<Text>().text);
	}

	[Fact]
	public void LobbyBackLeadsToTheMenuAndProfileBackToTheLobby() {
		load("Splash");
		login();
		click("TabProfile");
		click("Back");
		Assert.Equal("Splash", SceneManager.GetActiveScene().name);
		// The lobby's Back button only reacts after the lobby has been open for a short while,
		// hence the wait before the second Back.
		Host.RunSeconds(1.1f);
		click("Back");
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.Equal(menu().mainPanel, menu().cPanel);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void AReturningPlayerGetsTheMenuWithContinueWithoutBeingAskedForAName() {
		// An empty login and an empty "name" pref make the menu open on the name panel.
		phpLogin.assignLogin("", "");
		PlayerPrefs.SetString("name", "");
		load("Menu");
		Assert.Equal(menu().namePanel, menu().cPanel);
		find<InputField>("NameField").text = "ann";
		find<InputField>("NickField").text = "Ann";
		click("OK");
		// Once a race is done for "ann" and prefs are reloaded, the menu opens on the main panel
		// with Continue. The nickname is restored from storage.
		PlayerPrefs.SetInt("ann-numberOfRacesDone", 1);
		phpLogin.assignLogin("", "");
		PlayerPrefs.Reload();
		load("Menu");
		MainMenuControler c = menu();
		Assert.Equal(c.mainPanel, c.cPanel);
		Assert.True(c.mainPanel.Find("Continue").gameObject.activeSelf);
		Assert.False(c.namePanel.gameObject.activeSelf);
		Assert.Equal("Ann", phpLogin.formNickname);
	}

	[Fact]
	public void ANewPlayerBuysUpgradesWithItsStartingBucksAndRacesWithThem() {
		load("Menu");
		login();
		Assert.Equal(GameServer.startingMotorBucks, phpLogin.curMotorBucks);
		menu();
		click("NewGame");
		menu();
		click("Go");
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Garage", 100));
		GUI.Click("statsBtnPlus");
		Host.Frame();
		GUI.Click("statsBtnPlus");
		Host.Frame();
		GUI.Click("statsBtnMinus");
		Host.Frame();
		// Two purchases and one refund leave exactly the price of the first level spent.
		Assert.Equal(GameServer.startingMotorBucks - Game.costForUpgrade(0), phpLogin.curMotorBucks);
		click("Race");
		Assert.True(Host.RunUntil(() => Game.s.gameState == GameState.Racing, 600));
		// Stat 1 reaches the race as the first entry of the comma list sent in the player's
		// properties.
		Assert.Equal("1,0,0,0,0,0", PhotonNetwork.player.CustomProperties["upgrades"]);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void OnlineMapPanelKeepsTheLockTextsHidden() {
		phpLogin.logged = true;
		load("Menu");
		MainMenuControler c = menu();
		click("Multiplayer");
		Assert.True(Host.RunUntil(() => c.cPanel == c.mapPanelMP && !c.isAnimating, 500));
		MapPanel m = c.mapPanelMP.GetComponent<MapPanel>();
		Assert.False(m.lockTxt.activeSelf);
		Assert.False(m.lockTxtPhase.activeSelf);
	}
}
