/*
 * Runs the example from its first scene by typing commands to a Session, the same way a user
 * script would. Commands are text lines such as wait, type, click and seconds, and anything after
 * # is a comment. Tests check the active scene name, which panels are shown, the log and the
 * exceptions. Dispose clears GameServer and the phpLogin statics after each test, since xUnit
 * calls Dispose after every test and these statics would otherwise carry over to the next one.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zalritor;

// The example's start: its first scene and commands typed to it.
public class StartTests : EngineTest, IDisposable {
	/// <summary>
	/// Clears the login and server state set during a test, so the next test starts logged out with
	/// an empty account list.
	/// </summary>
	public void Dispose() {
		GameServer.Reset();
		phpLogin.logged = false;
		phpLogin.assignLogin("", "");
		phpLogin.formPassword = "";
	}

	[Fact]
	public void PatcherHandsOverToTheMenuWhichAsksForTheName() {
		Session s = new Session();
		// The first scene is the Patcher, which hands over to the Menu after five waits.
		s.start(null);
		Assert.Equal("Patcher", SceneManager.GetActiveScene().name);
		Assert.True(s.command("wait 5"));
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.True(GameObject.Find("NamePanel").activeInHierarchy);
		// command returns false for quit and true for the commands that ran.
		Assert.False(s.command("quit"));
		Assert.Empty(Host.exceptions);
	}

	/// <summary>
	/// Walks from the Patcher through the name panel to the main panel. The trailing # comments on
	/// each line are ignored by the command parser.
	/// </summary>
	static Session toMainPanel() {
		Session s = new Session();
		s.start(null);
		foreach (string line in new string[] { "wait 5          # the patcher", "type NameField bob", "type NickField Bobby",
			"click OK          # back to the main panel", "wait 10" }) s.command(line);
		return s;
	}

	[Fact]
	public void WalkThroughWithItsCommentsReachesTheGarage() {
		Session s = toMainPanel();
		s.command("click NewGame   # the map panel");
		s.command("wait 10");
		s.command("click Go # the Garage loads");
		s.command("seconds 5");
		Assert.Equal("Garage", SceneManager.GetActiveScene().name);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ClickOnALockedButtonDoesNothing() {
		Session s = toMainPanel();
		s.command("click NewGame");
		s.command("wait 10");
		// Phase2 is locked, so clicking it selects nothing. Go then leaves the scene at Menu, and
		// no goClicked line is logged.
		s.command("click Phase2");
		Assert.Contains("! Nowhere is not on screen", shown(s, "click Nowhere"));
		s.command("click Go");
		s.command("seconds 5");
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.DoesNotContain(Host.log, l => l.StartsWith("goClicked"));
	}

	[Fact]
	public void WrongPasswordShowsTheErrorPanelAfterTheSlide() {
		Session s = toMainPanel();
		// The server is reset and given one account with a password, with a 150 ms delay and real
		// time on. No password is typed on the way to the main panel, so the login is refused.
		GameServer.Reset();
		GameServer.addAccount("bob", "secret", "Bobby", 0, 0);
		GameServer.latency = 150;
		Host.realTime = true;
		s.command("click Multiplayer");
		MainMenuControler c = UnityEngine.Object.FindObjectOfType<MainMenuControler>();
		// Waits until the message panel is current and its slide animation has ended, for at most
		// 100 frames.
		Assert.True(Host.RunUntil(() => c.cPanel == c.msgPanel && !c.isAnimating, 100));
		Assert.Contains("TODO showConnectError:Wrong login or password.", Host.log);
		// The login input stays active inside the loading message panel, so the user can try
		// again.
		Assert.True(c.loadingMsgPanel.GetComponentsInChildren<LoginPanel>(true)[0].panelInputLogin.activeSelf);
	}
}
