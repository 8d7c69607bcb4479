using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The example's start: its first scene and one command typed to it.
public class StartTests : EngineTest {
	[Fact]
	public void PatcherHandsOverToTheMenuWhichAsksForTheName() {
		Session s = new Session();
		s.start(null);
		Assert.Equal("Patcher", SceneManager.GetActiveScene().name);
		Assert.True(s.command("wait 5"));
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.True(GameObject.Find("NamePanel").activeInHierarchy);
		Assert.False(s.command("quit"));
		Assert.Empty(Host.exceptions);
	}
}
