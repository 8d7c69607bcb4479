// The game's scenes, registered as the build settings list them; the first is where the game starts.
public static class AllScenes {
	public static string first = "Patcher";

	public static void register() {
		MenuScenes.register();
		SharedScene.register();
		DefendScenes.register();
		PlanetScenes.register();
		RoadScenes.register();
		BlockScenes.register();
		ArenaScenes.register();
	}

	public static void startServer() {
		MenuScenes.startServer();
	}

	public static void stopServer() {
		GameServer.Stop();
	}
}
