/*
 * Tests the block world by building its map through the engine host and reading back blocks and
 * chunk meshes. start builds the map, lets a settings hook change it before it wakes, runs two
 * frames and caches the chunk manager. Mesh checks count triangles lying wholly inside a world
 * box: a flat box on a cell's top face gives 2 for a visible top and 0 for a culled one. Other
 * helpers add player blocks, drop falling blocks and hold them at rest in place of contacts, or
 * load the full scene with the client's car driving over the blocks.
 */
using System.Collections.Generic;
using Renvofen;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class VoxelTests : EngineTest {
	UniCraft uc;
	ChunkManager cm;

	// The block map as its scene holds it; the builder may change a setting before Awake.
	void start(System.Action<UniCraft> settings) {
		Host.Build(delegate {
			uc = BlockScenes.buildBlockMap();
			if (settings != null) settings(uc);
		});
		// Two frames pass before the chunk manager is read, so its first chunks exist.
		Host.RunFrames(2);
		cm = uc.chunkManager;
	}

	// A flat world (height 0) with one column raised to 3 at (5, 5).
	void startFlatWithPillar(bool surfaceOnly) {
		start(delegate(UniCraft u) {
			u.chunkManager.altitudeCoef = 0;
			// With surfaceOnly false, the cells under the surface are filled too.
			u.buildSurfaceGroundOnly = surfaceOnly;
			u.alterHeightAt(new Vector2(5, 5), 3);
		});
	}

	static Mesh meshOf(Chunk chunk) {
		return chunk.GetComponent<MeshFilter>().sharedMesh;
	}

	// Triangles of the chunk's mesh lying wholly inside the world box min..max.
	static int trianglesIn(Chunk chunk, Vector3 min, Vector3 max) {
		Vector3[] v = meshOf(chunk).vertices;
		int[] t = meshOf(chunk).triangles;
		int n = 0;
		for (int i = 0; i < t.Length; i += 3) {
			bool inside = true;
			for (int k = 0; k < 3; k++) {
				// Vertices are in chunk space; adding the chunk position gives world space, and
				// rotation and scale are not applied.
				Vector3 p = v[t[i + k]] + chunk.transform.position;
				// Each bound is widened by 0.01 so vertices lying exactly on the box are counted.
				inside &= p.x > min.x - 0.01f && p.y > min.y - 0.01f && p.z > min.z - 0.01f && p.x < max.x + 0.01f && p.y < max.y + 0.01f && p.z < max.z + 0.01f;
			}
			if (inside) n++;
		}
		return n;
	}

	static int topFaceTriangles(Chunk chunk, Vector3 cell) {
		// The box has zero height at the cell's top. For cell (5, 3, 5) it spans x and z from 4.5
		// to 5.5 at y = 3.5.
		return trianglesIn(chunk, cell + new Vector3(-0.5f, 0.5f, -0.5f), cell + new Vector3(0.5f, 0.5f, 0.5f));
	}

	/// <summary>
	/// The block is passed by ref, so the returned value is whatever addBlock leaves in b; it is
	/// marked player-created before being added.
	/// </summary>
	Block playerBlock(Vector3 pos, bool redraw) {
		Block b = new Block();
		b.isPlayerCreated = true;
		uc.addBlock(pos, Quaternion.identity, ref b, redraw, false);
		return b;
	}

	// Plays the contact solver's part: once the block reaches top it rests there, just touching the collider.
	static void restOn(GameObject block, float top, int frames) {
		Rigidbody rb = block.GetComponent<Rigidbody>();
		// Runs for the full frame count unless the block is destroyed; the RunUntil result is
		// ignored.
		Host.RunUntil(delegate {
			if (block == null) return true;
			// A falling body that drops below top + 0.45 is put back there with no velocity, as a
			// contact would stop it.
			if (!rb.isKinematic && rb.position.y < top + 0.45f) {
				rb.position = new Vector3(rb.position.x, top + 0.45f, rb.position.z);
				rb.velocity = Vector3.zero;
			}
			return false;
		}, frames);
	}

	GameObject dropBlock(Vector3 pos, byte rot) {
		GameObject block = (GameObject)Object.Instantiate(BlockScenes.fallingBlockPrefab(), pos, Quaternion.identity);
		// Starts the falling block as a cube with the given rotation.
		block.GetComponent<FallingBlock>().init(0, BlockType.cube, rot);
		return block;
	}

	// The block world as a user meets it: the client's car dropped onto the ground, the chunks following it.
	Zalritor.mgCar startBlockWorld() {
		// Single player, car 1 and phase 1 are set before the load so the block map scene builds
		// the client's car.
		Zalritor.Game.isSinglePlayer = true;
		Zalritor.Game.chosenCarNum = 1;
		Zalritor.Game.chosenPhase = 1;
		BlockScenes.register();
		SceneManager.LoadScene(BlockScenes.blockMapName);
		// Three frames give the map and the car time to exist before UniCraft.s, ChunkManager.s
		// and the client are read.
		Host.RunFrames(3);
		uc = UniCraft.s;
		cm = ChunkManager.s;
		return Zalritor.Game.s.client.drivingCar;
	}

	// Drives full throttle until the car is dist along z, noting how low it came over the ground once off its landing dent.
	float driveOn(Zalritor.mgCar car, float dist) {
		Input.SetAxis("Vertical", 1);
		float lowest = float.MaxValue;
		Assert.True(Host.RunUntil(delegate {
			Vector3 p = car.tf.position;
			// Height over the ground is taken at the nearest cell, only once z passes 5.
			if (p.z > 5) lowest = Mathf.Min(lowest, p.y - uc.getHeight(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.z)));
			return p.z > dist;
		}, 2000));
		return lowest;
	}

	[Fact]
	public void TheClientDrivesItsCarOnTheBlockGroundAtFullThrottleToTheRacesFinish() {
		Zalritor.mgCar car = startBlockWorld();
		Assert.Same(car.tf, ChunkManager.playerTF);
		// The car stays more than 0.5 units above the block ground for the whole drive after its
		// landing.
		Assert.True(driveOn(car, 450) > 0.5f);
		Assert.Contains("inform: You finished 1st place!", Host.log);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ChunksAreBuiltAheadOfTheCarAndDroppedBehindIt() {
		Zalritor.mgCar car = startBlockWorld();
		Assert.NotNull(cm.getChunkAt(Vector3.zero));
		// At the start the chunk at z = 128 doesn't exist yet; after a 100-unit drive it is built
		// and the origin chunk is gone.
		Assert.Null(cm.getChunkAt(new Vector3(0, 0, 128)));
		driveOn(car, 100);
		Assert.True(Host.RunUntil(() => cm.getChunkAt(new Vector3(0, 0, 128)) != null, 100));
		Assert.Null(cm.getChunkAt(Vector3.zero));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void AHardLandingDigsOutTheGroundBlocksUnderTheWheels() {
		startBlockWorld();
		List<Vector3> ground = new List<Vector3>();
		// These are the 5 by 7 surface cells under and around the car's landing spot.
		for (int x = -2; x <= 2; x++) {
			for (int z = -3; z <= 3; z++) ground.Add(new Vector3(x, uc.getHeight(x, z), z));
		}
		foreach (Vector3 p in ground) Assert.NotNull(uc.getSolidBlock(p));
		// Within 600 frames at least one cell is dug out. Its top face then draws no triangles,
		// and some cells are still left.
		Assert.True(Host.RunUntil(() => ground.Exists(p => uc.getSolidBlock(p) == null), 600));
		Vector3 dug = ground.Find(p => uc.getSolidBlock(p) == null);
		Assert.Equal(0, topFaceTriangles(cm.getChunkContaining(dug), dug));
		Assert.True(ground.Exists(p => uc.getSolidBlock(p) != null));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void WorldStartBuildsChunksAroundThePlayerAndFollowsItInAnInfiniteWorld() {
		start(null);
		Transform player = ChunkManager.playerTF;
		Assert.Equal("Player", player.name);
		Assert.Same(player, Camera.main.transform.parent);
		// The chunk one chunk-size away in each direction exists after start.
		foreach (Vector3 d in Block.directionVs) Assert.NotNull(cm.getChunkContaining(player.position + d * Chunk.size));
		Vector3 surface = new Vector3(0, uc.getHeight(0, 0), 0);
		Assert.Equal(BlockType.cube, uc.getBlockAt(surface).type);
		Assert.Equal(2, topFaceTriangles(cm.getChunkContaining(surface), surface));

		// Moving the player 160 units away unloads the origin chunk, and its generated surface
		// block goes with it.
		player.position = new Vector3(160, 15, 0);
		Assert.True(Host.RunUntil(() => cm.getChunkContaining(player.position) != null, 200));
		Assert.Null(cm.getChunkAt(Vector3.zero));
		Assert.Null(uc.getBlockAt(surface));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void FiniteWorldClampsTheRenderDistanceAndBuildsOnlyOnce() {
		start(delegate(UniCraft u) { u.worldIsInfinite = false; });
		// In a finite world the render distance equals the size limit. Moving the player away
		// builds no chunk there and keeps the origin chunk.
		Assert.Equal(uc.worldSizeLimit, cm.renderDist);
		Assert.Contains("Clamping renderDist to uc.worldSizeLimit: " + uc.worldSizeLimit, Host.log);
		ChunkManager.playerTF.position = new Vector3(160, 15, 0);
		Host.RunSeconds(1);
		Assert.NotNull(cm.getChunkAt(Vector3.zero));
		Assert.Null(cm.getChunkContaining(ChunkManager.playerTF.position));
	}

	[Fact]
	public void WithoutAPlayerInTheSceneInitMakesOneCarryingTheMainCamera() {
		// Untagging the scene's player makes init create its own transform named playerTF at (0,
		// 15, 0), with the main camera under it.
		start(delegate(UniCraft u) { u.uniPlayer.gameObject.tag = "Untagged"; });
		Transform made = ChunkManager.playerTF;
		Assert.Equal("playerTF", made.name);
		Assert.Equal(new Vector3(0, 15, 0), made.position);
		Assert.Same(made, Camera.main.transform.parent);
		Assert.NotNull(cm.getChunkContaining(made.position));
		made.position = new Vector3(160, 15, 0);
		Assert.True(Host.RunUntil(() => cm.getChunkAt(Vector3.zero) == null, 100));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void GroundLaysSlopesAroundARaisedColumnAndDrawsOnlyVisibleFaces() {
		startFlatWithPillar(true);
		Assert.Equal(BlockType.cube, uc.getBlockAt(new Vector3(5, 3, 5)).type);
		Vector3[] sides = { Vector3.left, Vector3.forward, Vector3.right, Vector3.back };
		for (int rot = 0; rot < 4; rot++) {
			// sides is ordered so that each wedge's rotation equals its index here, and the wedges
			// stand one level below the pillar top.
			Block wedge = uc.getBlockAt(new Vector3(5, 3, 5) + sides[rot]);
			Assert.Equal(BlockType.wedge, wedge.type);
			Assert.Equal(rot, wedge.rot);
			Assert.Equal(2, uc.getHeight(new Vector2(wedge.pos.x, wedge.pos.z)));
			Assert.NotNull(uc.getBlockAt(wedge.pos + Vector3.down * 2));
		}
		// Only surface blocks are built, so the cell under the pillar top is empty.
		Assert.Null(uc.getBlockAt(new Vector3(5, 2, 5)));
		List<BlockType> types = new List<BlockType>();
		foreach (Block b in uc.blocks.Values) types.Add(b.type);
		Assert.Contains(BlockType.corner, types);
		Assert.Contains(BlockType.tridge, types);

		Chunk chunk = cm.getChunkAt(Vector3.zero);
		// The zero-width box is the pillar's face toward the left wedge, which draws nothing
		// because the wedge covers it.
		Assert.Equal(0, trianglesIn(chunk, new Vector3(4.5f, 2.5f, 4.5f), new Vector3(4.5f, 3.5f, 5.5f)));
		Assert.Equal(2, topFaceTriangles(chunk, new Vector3(5, 3, 5)));
		Assert.Same(meshOf(chunk), chunk.GetComponent<MeshCollider>().sharedMesh);
		Assert.Equal(LayerMask.NameToLayer("UniShape"), chunk.gameObject.layer);
		// Every vertex color is full white.
		foreach (Color32 c in meshOf(chunk).colors32) Assert.Equal(new Color32(255, 255, 255, 255), c);

		Chunk flat = cm.getChunkAt(new Vector3(16, 0, 0));
		// A flat 16 by 16 chunk draws only its top faces, at 2 triangles each, which gives 512,
		// all lying in the plane y = 0.5.
		Assert.Equal(16 * 16 * 2, meshOf(flat).triangles.Length / 3);
		Assert.Equal(512, trianglesIn(flat, new Vector3(15.5f, 0.5f, -0.5f), new Vector3(31.5f, 0.5f, 15.5f)));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void GroundBelowTheSurfaceIsFilledAndRegisteredWhenAsked() {
		startFlatWithPillar(false);
		for (int y = 1; y < 3; y++) {
			// With surfaceOnly off, cells 1 and 2 under the pillar are filled cubes marked
			// player-created and registered with UniCraft.
			Block b = cm.getChunkAt(Vector3.zero).blocks[5, y, 5];
			Assert.Equal(BlockType.cube, b.type);
			Assert.True(b.isPlayerCreated);
			Assert.Same(b, uc.getBlockAt(b.pos));
		}
	}

	[Fact]
	public void RemovingAndAddingBlocksRedrawsTheChunkAndItsNeighbourAcrossTheFace() {
		start(null);
		// The column at x = 0 sits on a chunk boundary, so the cell to its left belongs to another
		// chunk.
		Vector3 top = new Vector3(0, uc.getHeight(0, 8), 8);
		Chunk chunk = cm.getChunkContaining(top);
		Chunk left = cm.getChunkContaining(top + Vector3.left);
		Mesh leftMesh = meshOf(left);
		int leftBlocks = left.numBlocks;

		// Removing the top block exposes the block under it. It also rebuilds the left chunk,
		// which gets a new mesh and a higher block count.
		cm.removeBlockAt(top, true);
		Assert.Null(uc.getSolidBlock(top));
		Assert.NotNull(uc.getSolidBlock(top + Vector3.down));
		Assert.Equal(2, topFaceTriangles(chunk, top + Vector3.down));
		Assert.NotSame(leftMesh, meshOf(left));
		Assert.True(left.numBlocks > leftBlocks);
		Host.RunFrames(1);
		// The old mesh is destroyed a frame later, so Unity's == reports it as null.
		Assert.True(leftMesh == null);

		// The new block floats one cell above the removed block's cell and draws its own top.
		Vector3 above = top + Vector3.up * 2;
		Block b = playerBlock(above, true);
		Assert.Same(b, uc.getSolidBlock(above));
		Assert.Equal(2, topFaceTriangles(chunk, above));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void PlayerCreatedBlocksSurviveTheirChunkBeingRemovedAndRebuilt() {
		start(null);
		Vector3 pos = new Vector3(8, uc.getHeight(8, 8) + 1, 8);
		Block b = playerBlock(pos, true);
		Vector3 dug = new Vector3(4, uc.getHeight(4, 4), 4);
		cm.removeBlockAt(dug, true);
		Transform player = ChunkManager.playerTF;
		// Moving away unloads the chunk, but the player block stays registered in UniCraft.
		player.position = new Vector3(160, 15, 0);
		Assert.True(Host.RunUntil(() => cm.getChunkContaining(pos) == null, 100));
		Assert.Same(b, uc.getBlockAt(pos));

		player.position = new Vector3(0, 15, 0);
		// On the way back the chunk is rebuilt with the player block drawn. The dug cell stays
		// empty, and the block under it stays.
		Assert.True(Host.RunUntil(() => cm.getChunkContaining(pos) != null && meshOf(cm.getChunkContaining(pos)) != null, 1000));
		Host.RunFrames(20);
		Assert.Same(b, uc.getSolidBlock(pos));
		Assert.Equal(2, topFaceTriangles(cm.getChunkContaining(pos), pos));
		Assert.Null(uc.getSolidBlock(dug));
		Assert.NotNull(uc.getSolidBlock(dug + Vector3.down));
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void AddingWhereNoChunkIsDropsALooseBlock() {
		start(null);
		Vector3 far = new Vector3(500, 5, 500);
		// No chunk exists at (500, 5, 500), so a loose cube is created there. The logged chunk
		// origin rounds each coordinate down to a multiple of 16, so 500 becomes 496.
		cm.addBlockAt(far, new Block(), cm.getChunkContaining(far), true);
		Assert.Equal(far, GameObject.Find("cube(Clone)").transform.position);
		Assert.Contains("WARNING: addBlockAt() no chunk: (496.0, 0.0, 496.0)", Host.log);
	}

	[Fact]
	public void ConnectedBlocksBecomeALooseConvexChunk() {
		start(null);
		List<Block> blocks = new List<Block> { playerBlock(new Vector3(3, 12, 3), false), playerBlock(new Vector3(4, 12, 3), false) };
		GameObject fab = cm.buildChunkfabFromBlocks(blocks);
		Assert.True(fab.GetComponent<MeshCollider>().convex);
		Assert.False(fab.isStatic);
		Assert.False(cm.isBuildingChunkfab);
		Chunk chunkfab = fab.GetComponent<Chunk>();
		// Two side-by-side cubes give 2 × 12 triangles minus 2 for each of the two touching faces,
		// which is 20. Nothing is drawn in the shared plane x = 3.5.
		Assert.Equal(20, meshOf(chunkfab).triangles.Length / 3);
		Assert.Equal(0, trianglesIn(chunkfab, new Vector3(3.5f, 11.5f, 2.5f), new Vector3(3.5f, 12.5f, 3.5f)));
	}

	[Fact]
	public void AFallingBlockSettlesIntoTheGridAfterASecondOnTheWorld() {
		start(null);
		Vector3 cell = new Vector3(8, uc.getHeight(8, 12) + 1, 12);
		Assert.Null(uc.getSolidBlock(cell));
		Chunk chunk = cm.getChunkContaining(cell);
		GameObject falling = dropBlock(cell + Vector3.up * 6, 1);
		// The falling block is dropped 6 cells above the target and destroyed once it settles. It
		// becomes a grid block with its rotation kept, not marked as support.
		Assert.True(Host.RunUntil(() => falling == null, 200));
		Block b = uc.getSolidBlock(cell);
		Assert.Equal(1, b.rot);
		Assert.False(b.isSupport);
		// Every cell under the settled block is solid.
		for (int y = 1; y < cell.y; y++) Assert.NotNull(uc.getSolidBlock(new Vector3(8, y, 12)));
		Assert.Equal(2, topFaceTriangles(chunk, cell));
		Assert.Empty(Host.exceptions);
	}

	// a block dropped onto a UniShape part standing in the cell above cell, run for frames
	GameObject restOnUniShape(Vector3 cell, int frames) {
		GameObject part = new GameObject("Part");
		part.layer = LayerMask.NameToLayer("UniShape");
		GameObject falling = dropBlock(cell + Vector3.up * 4, 0);
		// The part is moved and given its collider after the drop, so the block falls onto it; its
		// top is at cell.y + 1.5.
		part.transform.position = cell + Vector3.up;
		part.AddComponent<BoxCollider>();
		restOn(falling, cell.y + 1.5f, frames);
		return falling;
	}

	[Fact]
	public void ABlockAtRestOnAUniShapeDropsToTheCellAboveTheGround() {
		start(null);
		Vector3 cell = new Vector3(8, uc.getHeight(8, 12) + 1, 12);
		Assert.Null(uc.getSolidBlock(cell));
		GameObject falling = restOnUniShape(cell, 200);
		Assert.True(falling == null);
		Assert.False(uc.getSolidBlock(cell).isSupport);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void ABlockAtRestOnAUniShapeWhereNoChunkIsWaitsForItsChunk() {
		start(null);
		// x = 160 is outside the built chunks, so the block stays loose until the player comes
		// near and its chunk is built.
		Vector3 cell = new Vector3(160, uc.getHeight(160, 8) + 1, 8);
		GameObject falling = restOnUniShape(cell, 100);
		Assert.True(falling != null);
		Assert.Empty(Host.exceptions);
		ChunkManager.playerTF.position = new Vector3(160, 15, 0);
		Assert.True(Host.RunUntil(() => falling == null, 1000));
		Assert.False(uc.getSolidBlock(cell).isSupport);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void AFallingBlockWaitsForItsChunkBeforeBecomingAGridBlock() {
		start(null);
		Vector3 cell = new Vector3(160, uc.getHeight(160, 8) + 1, 8);
		GameObject ground = new GameObject("Ground");
		// The ground object is tagged Renvofen, and the block is held on its top at cell.y - 0.5.
		ground.tag = "Renvofen";
		GameObject falling = dropBlock(cell + Vector3.up * 3, 0);
		ground.transform.position = cell + Vector3.down;
		ground.AddComponent<BoxCollider>();
		restOn(falling, cell.y - 0.5f, 60);
		Assert.True(falling != null);
		// While no chunk exists, the falling block logs a warning with its cell and stays a loose
		// object.
		Assert.Contains("WARNING: chunk not available:" + cell, Host.log);

		ChunkManager.playerTF.position = new Vector3(160, 15, 0);
		Assert.True(Host.RunUntil(() => falling == null, 1000));
		Assert.False(uc.getSolidBlock(cell).isSupport);
		Assert.Empty(Host.exceptions);
	}

	[Fact]
	public void MeshGenCachesRotatedShapesAndSharesEachCulledMesh() {
		start(null);
		ChunkMeshData cube = MeshGen.cubeMeshTypes[0][BlockType.cube];
		// A cube has 12 triangles, which is 36 indices, and its vertices lie in the unit box from
		// 0 to 1.
		Assert.Equal(36, cube.triangleVertIndicesList.Count);
		foreach (Vector3 v in cube.vertices) Assert.True(v.x > -0.01f && v.x < 1.01f && v.y > -0.01f && v.y < 1.01f && v.z > -0.01f && v.z < 1.01f);
		int back = System.Array.IndexOf(Block.directionVs, Vector3.back);
		int right = System.Array.IndexOf(Block.directionVs, Vector3.right);
		// A wedge at rotation 1 shares the cube's back face shape but not its right one.
		Assert.Equal(MeshGen.faceShapes[0, 0, back], MeshGen.faceShapes[(int)BlockType.wedge, 1, back]);
		Assert.NotEqual(MeshGen.faceShapes[0, 0, right], MeshGen.faceShapes[(int)BlockType.wedge, 1, right]);

		Block lower = playerBlock(new Vector3(3, 12, 3), false);
		Block upper = playerBlock(new Vector3(3, 13, 3), false);
		Block other = playerBlock(new Vector3(6, 12, 6), false);
		playerBlock(new Vector3(6, 13, 6), false);
		Chunk chunk = cm.getChunkAt(Vector3.zero);
		ChunkMeshData lowerData = MeshGen.getData(lower, chunk);
		// Bit 1 of the lower block's cull mask marks the face covered by the block above it. That
		// face's 6 indices are dropped, leaving 30.
		Assert.True(Block.getBit(lowerData.cullSides, 1));
		Assert.Equal(30, lowerData.triangleVertIndicesList.Count);
		Assert.NotSame(lowerData, MeshGen.getData(upper, chunk));
		// Blocks with the same shape and culling share one mesh data object, while the top block
		// of a pair differs from the bottom one.
		Assert.Same(lowerData, MeshGen.getData(other, chunk));
		other.brightness = 100;
		// Brightness 100 sets each color channel to 100 with full alpha.
		foreach (Color32 c in MeshGen.getData(other, chunk).colors) Assert.Equal(new Color32(100, 100, 100, 255), c);
	}

	[Fact]
	public void CullingAFaceOfACubeWhoseFacesShareVerticesKeepsTheOtherTriangles() {
		Mesh shared = new Mesh();
		Vector3[] v = new Vector3[8];
		// Corner c takes x from bit 0, y from bit 1 and z from bit 2, centered on the origin, so
		// the eight corners of the cube share their vertices across faces.
		for (int c = 0; c < 8; c++) v[c] = new Vector3(c & 1, (c >> 1) & 1, (c >> 2) & 1) - Vector3.one * 0.5f;
		shared.vertices = v;
		shared.uv = new Vector2[8];
		int[] sides = { 0, 1, 5, 0, 5, 4, 0, 2, 3, 0, 3, 1, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 4, 5, 7, 4, 7, 6 };
		List<int> all = new List<int>(sides);
		// The added face uses corners 2, 3, 6 and 7, all with y = 1, so it is the top face; the
		// covered top face is culled and the other five faces stay in order.
		all.AddRange(new[] { 2, 6, 7, 2, 7, 3 });
		shared.triangles = all.ToArray();
		start(delegate(UniCraft u) { u.blockPrefabs[0].GetComponent<MeshFilter>().sharedMesh = shared; });
		Block lower = playerBlock(new Vector3(3, 12, 3), false);
		playerBlock(new Vector3(3, 13, 3), false);
		Assert.Equal(sides, MeshGen.getData(lower, cm.getChunkAt(Vector3.zero)).triangleVertIndicesList.ToArray());
	}
}
