/*
 * Checks small helpers used across the game, each on data the test builds itself: ordering by
 * size, rounding to integer points and merging chunk meshes, grid path search, edge filtering and
 * noise seeds, the timestamped logger, and the scene tools that hide or dump objects. The scene
 * tests register a builder with Host and load it by name, so GameObject.Find sees only the objects
 * made there.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zalritor;
using MapMagicExternalGenerators;

public class FoundationTests : EngineTest {
	[Fact]
	public void SizerOrdersSizesAtThousandthResolution() {
		// Sizes 3, 1 and 2 under ids 0, 1 and 2 sort ascending to ids 1, 2, 0; 1.0005 against 1
		// compares equal, so a difference under a thousandth is a tie.
		List<Sizer> list = new List<Sizer> { new Sizer(0, 3f), new Sizer(1, 1f), new Sizer(2, 2f) };
		list.Sort();
		Assert.Equal(new[] { 1, 2, 0 }, list.ConvertAll(s => s.id).ToArray());
		Assert.Equal(0, new Sizer(0, 1.0005f).CompareTo(new Sizer(1, 1f)));
	}

	[Fact]
	public void Int3RoundsAndChunkMeshDataMergesWithShiftedIndices() {
		// Each axis rounds to the nearest whole number: -0.4 gives 0, 2.6 gives 3 and 1.5 gives 2.
		int3 p = new int3(new Vector3(-0.4f, 2.6f, 1.5f));
		Assert.Equal(new Vector3(0, 3, 2), p.v());

		Vector3[] quad = { Vector3.zero, Vector3.right, Vector3.up, Vector3.one };
		Vector2[] uvs = { Vector2.zero, Vector2.right, Vector2.up, Vector2.one };
		// Without colours the mesh gets one grey (127,127,127,0) colour per vertex, four here.
		ChunkMeshData a = new ChunkMeshData(quad, new[] { 0, 1, 2 }, uvs);
		Assert.Equal(4, a.colors.Count);
		Assert.Equal(new Color32(127, 127, 127, 0), a.colors[0]);
		ChunkMeshData b = new ChunkMeshData(quad, new[] { 0, 2, 3 }, uvs, new Color32[] { new Color32(1, 2, 3, 4) });
		// The two calls leave a single 10-unit shift, so vertex 1 at (1,0,0) reads (11,0,0) in
		// world space.
		b.addPos(new Vector3(10, 0, 0));
		b.addPos(new Vector3(10, 0, 0));
		Assert.Equal(new Vector3(11, 0, 0), b.worldVertices[1]);
		// Merging offsets b's indices by a's four vertices, so 0, 2, 3 become 4, 6, 7. b adds only
		// its one colour, giving five colours for eight vertices.
		a.Add(b);
		Assert.Equal(new[] { 0, 1, 2, 4, 6, 7 }, a.triangleVertIndicesList.ToArray());
		Assert.Equal(8, a.vertices.Count);
		Assert.Equal(new Vector3(10, 0, 0), a.worldVertices[4]);
		Assert.Equal(5, a.colors.Count);
	}

	[Fact]
	public void AStarFindsShortestWalkableRoute() {
		AStar.Node[,] grid = new AStar.Node[5, 5];
		// Column x = 2 is blocked for z 0 to 3, so the only way from (0,0) to (4,0) runs round
		// through (2,4); steps may be diagonal but never more than one cell.
		for (int x = 0; x < 5; x++) for (int z = 0; z < 5; z++) grid[x, z] = new AStar.Node(x, z, !(x == 2 && z < 4));
		AStar astar = new AStar(grid, (p1, p2) => System.Math.Abs(p1.X - p2.X) + System.Math.Abs(p1.Y - p2.Y));
		List<AStar.Point> path = astar.FindPath(new AStar.Point(0, 0), new AStar.Point(4, 0));
		Assert.Equal(new AStar.Point(0, 0), path[0]);
		Assert.Equal(new AStar.Point(4, 0), path[path.Count - 1]);
		foreach (AStar.Point p in path) Assert.True(grid[p.X, p.Y].IsWalkable);
		for (int i = 1; i < path.Count; i++)
			Assert.True(System.Math.Abs(path[i].X - path[i - 1].X) <= 1 && System.Math.Abs(path[i].Y - path[i - 1].Y) <= 1);
		// a second search on the same grid, back the other way, ends (the start keeps no parent)
		System.Threading.Tasks.Task<List<AStar.Point>> back = System.Threading.Tasks.Task.Run(() => astar.FindPath(new AStar.Point(4, 0), new AStar.Point(0, 0)));
		// The reverse search gets five seconds on a task, so a search that never ends fails the
		// test instead of hanging it.
		Assert.True(back.Wait(5000));
		Assert.Equal(new AStar.Point(0, 0), back.Result[back.Result.Count - 1]);
		Assert.Equal(path.Count, back.Result.Count);

		grid[4, 4].IsWalkable = false;
		// With a zero heuristic an unreachable target still gives an empty path, both for a
		// blocked goal cell and for a fully walled column.
		Assert.Empty(new AStar(grid, (p1, p2) => 0).FindPath(new AStar.Point(0, 0), new AStar.Point(4, 4)));
		for (int z = 0; z < 5; z++) grid[2, z].IsWalkable = false;
		Assert.Empty(new AStar(grid, (p1, p2) => 0).FindPath(new AStar.Point(0, 0), new AStar.Point(4, 0)));
	}

	/// <summary>
	/// Returns zero for every sample, so only the base class's seed getter and setter are under
	/// test.
	/// </summary>
	class FixedNoise : GradientNoiseProvider {
		public FixedNoise(int seed) : base(seed) { }
		public override float Generate(float x, float frequency) { return 0; }
		public override float Generate(float x, float y, float frequency) { return 0; }
		public override float Generate(float x, float y, float z, float frequency) { return 0; }
	}

	[Fact]
	public void SobelConvolutionFindsAnEdgeAndSeedIsKept() {
		MapMagic.Matrix m = new MapMagic.Matrix(new MapMagic.Coord(0, 0), new MapMagic.Coord(4, 4));
		// Cells with x 0 and 1 hold 0 and cells with x 2 and 3 hold 1. At (1,1) the horizontal
		// kernel weighs the x = 2 column, 1+2+1, against a zero x = 0 column, giving 4; the
		// vertical kernel sees identical rows and gives 0.
		for (int x = 0; x < 4; x++) for (int y = 0; y < 4; y++) m[x, y] = x >= 2 ? 1f : 0f;
		Assert.Equal(4f, ImageEdgeDetection.convolution(m, 1, 1, ImageEdgeDetection.SobelFilterHorizontal));
		Assert.Equal(0f, ImageEdgeDetection.convolution(m, 1, 1, ImageEdgeDetection.SobelFilterVertical));
		FixedNoise n = new FixedNoise(42);
		Assert.Equal(42, n.getSeed());
		n.SetSeed(7);
		Assert.Equal(7, n.getSeed());
	}

	[Fact]
	public void LoggerWritesTimeStampedLinesAndDumpsCollections() {
		Logger.Log("hello");
		Logger.Log(new Dictionary<string, int> { { "a", 1 } });
		Logger.Log(new List<int> { 1, 2 });
		Assert.Contains(Host.log, l => l.EndsWith(" hello"));
		Assert.Contains(Host.log, l => l.EndsWith("{ a=1 }"));
		Assert.Contains(Host.log, l => l.EndsWith("[ 1, 2 ]"));
		// A line is the time as hh:mm:ss, one space, then the text; a dictionary prints as { a=1 }
		// and a list as [ 1, 2 ].
		Assert.True(Host.log.Exists(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\d\d:\d\d:\d\d hello$")));
	}

	[Fact]
	public void DeclutterHidesPrefixedObjectsOfIslandScene() {
		Host.RegisterScene("TestIsland", () => {
			new GameObject("House01");
			new GameObject("LightTower");
			GameObject cliff = new GameObject("Cliff2");
			new GameObject("Tree").transform.SetParent(cliff.transform);
		});
		SceneManager.LoadScene("TestIsland");
		// Level 1 removes House01 but keeps LightTower and Cliff2; level 2 also removes Cliff2
		// with its child.
		Declutter.Apply(1);
		Assert.Null(GameObject.Find("House01"));
		Assert.NotNull(GameObject.Find("LightTower"));
		Assert.NotNull(GameObject.Find("Cliff2"));
		Declutter.Apply(2);
		Assert.Null(GameObject.Find("Cliff2"));
		Assert.Equal(new[] { "Fence1A", "House", "Mast", "Rock", "Tower", "Cliff" }, Declutter.GetPrefixes("my island", 5));
		Assert.Empty(Declutter.GetPrefixes("Desert", 2));
		Assert.Contains("WoodOverpass", Declutter.GetPrefixes("MilitaryBase", 1));
	}

	[Fact]
	public void MapDumperWritesJsonAndIdsRoundTrip() {
		Host.RegisterScene("Dump", () => {
			GameObject root = new GameObject("Root");
			new GameObject("Wall").transform.SetParent(root.transform);
			new GameObject("Door").transform.SetParent(root.transform);
			GameObject w2 = new GameObject("Wall");
			w2.transform.SetParent(root.transform);
			w2.transform.position = new Vector3(1.23456f, 2f, 0f);
		});
		SceneManager.LoadScene("Dump");
		Transform wall2 = GameObject.Find("Root").transform.GetChild(2);
		// The second Wall under Root carries the suffix [2]; Door, alone under its name, carries
		// none, and FindById maps both forms back.
		Assert.Equal("Root/Wall[2]", MapDumper.GetId(wall2));
		Assert.Same(wall2, MapDumper.FindById("Root/Wall[2]"));
		Assert.Equal("Root/Door", MapDumper.GetId(MapDumper.FindById("Root/Door")));

		// With no root filter and depth 0 no Wall entry is written; the file takes the scene's
		// name.
		MapDumper.DumpToJson(null, 0, false);
		string json = File.ReadAllText(Path.Combine(Application.persistentDataPath, "mapdump_Dump.json"));
		Assert.DoesNotContain("Wall", json);
		// The filter "root" still reaches the object named Root. Positions keep three decimals:
		// 1.23456 becomes 1.235 and 2.0 prints as 2.
		MapDumper.DumpToJson("root", 5, false);
		json = File.ReadAllText(Path.Combine(Application.persistentDataPath, "mapdump_Dump.json"));
		Assert.Contains("\"id\":\"Root/Wall[2]\",\"name\":\"Wall\",\"parent\":\"Root\"", json);
		Assert.Contains("\"worldPos\":[1.235,2,0]", json);
	}
}
