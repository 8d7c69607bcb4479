/*
 * Holds one 16×16×16 cube of the voxel world as a grid of Block objects and draws it as a single
 * combined Unity mesh. buildBlocks is the entry point. It first copies in the player-created
 * blocks that the shared UniCraft store reports for this volume. For untouched chunks it then lays
 * terrain from UniCraft's height map: buildGround adds a surface layer with wedge, corner and
 * tridge slope pieces, and buildEveryBlock can add a solid fill below it. Blocks one column
 * outside the x/z footprint go into osBlocks so slope pieces can match neighbours across the edge,
 * but only the blocks array is drawn. Drawing runs as a coroutine, either at once through
 * redrawBlocks or once per frame through queueRedraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Renvofen
{
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class Chunk : MonoBehaviour
	{
		/// <summary>
		/// Edge length in cells; every index into blocks must lie in 0..size-1.
		/// </summary>
		public static readonly int size = 16;
		/// <summary>
		/// Margin in columns that buildGround scans past each x/z edge, so its loops run from -1 to
		/// 16.
		/// </summary>
		private static int os = 1;

		private UniCraft uc;
		private MeshRenderer rend;
		private MeshCollider col;
		[HideInInspector]
		public Transform tf;

		public bool isPlayerInfluenced;
		public bool hasMeshCollider;
		/// <summary>
		/// Indexed [x, y, z] in local cells, with null meaning empty; allocated only by init.
		/// </summary>
		public Block[,,] blocks;
		/// <summary>
		/// When set, addBlockAt does not mark the chunk player-influenced or fill it, even for
		/// player-created blocks.
		/// </summary>
		public bool isChunkfab;

		private bool doBuildGround;

		/// <summary>
		/// Keyed by local position; getBlock reads these, but drawChunk never draws them and
		/// numBlocks does not count them.
		/// </summary>
		public Dictionary<Vector3, Block> osBlocks;
		/// <summary>
		/// Counts non-null cells of blocks; drawChunk hides the chunk and stops when it is zero.
		/// </summary>
		public int numBlocks;
		/// <summary>
		/// World position of local cell (0,0,0), truncated from the transform position.
		/// </summary>
		public int3 pos;
		/// <summary>
		/// Guards buildEveryBlock so the solid fill runs at most once.
		/// </summary>
		private bool everyBlockBuilt;

		private int chunkX;
		private int chunkZ;

		[HideInInspector]
		public bool isDrawing;

		[HideInInspector]
		public int highestY = -2147483647;

		/// <summary>
		/// Guards init, which would otherwise reallocate blocks and osBlocks and lose their
		/// contents.
		/// </summary>
		private bool inited;
		private bool redrawQueued;
		private bool waitingForEndFrameToReDraw;

		void Awake()
		{
			tf = transform;
		}

		/// <summary>
		/// Uses rend and col, which only init assigns, so init must have run before this is called.
		/// </summary>
		public void setEnabled(bool isEnabled)
		{
			rend.enabled = isEnabled;
			if (hasMeshCollider)
				col.enabled = isEnabled;
		}

		public void buildBlocks(bool doBuildGround, bool withDelay)
		{
			this.doBuildGround = doBuildGround;

			// Held true while the saved player blocks are copied in, so the first of them does not
			// fill the ground over cells dug out before the rest are loaded.
			everyBlockBuilt = true;

			uc = UniCraft.s;

			Vector3 _pos = transform.position;
			pos = new int3((int)_pos.x, (int)_pos.y, (int)_pos.z);

			for (int x = 0; x < Chunk.size; x++)
				for (int z = 0; z < Chunk.size; z++)
					for (int y = 0; y < Chunk.size; y++)
					{
						Block block = uc.getBlockAt(new Vector3(x + pos.x, y + pos.y, z + pos.z));
						if (block != null && block.isPlayerCreated)
						{
							isPlayerInfluenced = true;
							addBlockAt(block.pos, block, false);
						}
					}

			// Chunks that received saved player blocks are treated as already filled and get no
			// generated ground; untouched chunks start unfilled so buildEveryBlock can still run.
			everyBlockBuilt = isPlayerInfluenced;

			if (doBuildGround && !isPlayerInfluenced)
				buildGround ();

			if(UniCraft.s.buildMeshes)
				redrawBlocks (withDelay && !isPlayerInfluenced);
			else
				init ();

			if (!UniCraft.s.buildSurfaceGroundOnly)
			{
				if (!inited)
					init();
				
				buildEveryBlock();
			}
		}

		/// <summary>
		/// Fills each column with cubes from the terrain height down to world layer 1, leaving
		/// occupied cells alone; with pos.y 0 and height 5, cells y 1..5 are filled.
		/// </summary>
		public void buildEveryBlock()
		{
			if (everyBlockBuilt)
				return;

			for (int y = 0; y < Chunk.size; y++)
			{
				// World layer 0 and below are never filled here.
				if (y + pos.y > 0)
					for (int x = 0; x < Chunk.size; x++)
						for (int z = 0; z < Chunk.size; z++)
						{
							int height = uc.getHeight(x + pos.x, z + pos.z);
							if (height >= pos.y + y && blocks [x, y, z] == null)
								addGroundBlock (x, y, z);
						}
			}
				
			// Set before the second pass so any path from it back into addBlockAt finds the chunk
			// built and does not re-enter this method.
			everyBlockBuilt = true;

			// Flags every generated block player-created and hands it to uc.insertIntoBlocks, so
			// the whole chunk is afterwards treated like player blocks.
			for (int y = 0; y < Chunk.size; y++)
				for (int x = 0; x < Chunk.size; x++)
					for (int z = 0; z < Chunk.size; z++)
					{
						Block block = blocks [x, y, z];
						if (block != null && !block.isPlayerCreated) 
						{
							block.isPlayerCreated = true;
							uc.insertIntoBlocks(block.pos, block);
						}
					}
		}

		/// <summary>
		/// Fills column heightPos with cubes from h down to just above its old height, crossing
		/// into the chunk below if needed; raising a column of height 7 to h = 10 adds cubes at 10,
		/// 9 and 8.
		/// </summary>
		private void raiseGround(Vector2 heightPos, int h)
		{
			int groundHeight = uc.getHeight (heightPos);

			int _x = (int)heightPos.x - pos.x;
			int _y = h - pos.y;
			int _z = (int)heightPos.y - pos.z;

			// The old height is read first; the new height also makes the top block's isSurface
			// test in addGroundBlock come out true.
			uc.alterHeightAt (heightPos, h);

			while (_y + pos.y > groundHeight)
			{
				if (_y < -Chunk.size)
				{
					print ("WARNING: steepness limit exceeded!");
					break;
				}

				// Negative local y belongs to the chunk directly below, fetched or generated, with
				// y shifted up by size; that chunk is redrawn here because this chunk's draw does
				// not cover it.
				if (_y < 0)
				{
					int3 _pos = new int3 (pos.v () + Vector3.down * Chunk.size);

					Chunk chunk = ChunkManager.s.getChunkAt (_pos.v ());
					if (chunk == null)
						chunk = ChunkManager.s.generateChunk (_pos, false);
					
					chunk.addGroundBlock (_x, _y + Chunk.size, _z);
					if (UniCraft.s.buildMeshes)
						chunk.redrawBlocks (false);
				}
				else
					addGroundBlock(_x, _y, _z);

				--_y;
			}
		}

		/// <summary>
		/// Adds one surface block per column whose height falls inside this chunk, then slope
		/// pieces; the loops cover the one-column margin so edge pieces land in osBlocks.
		/// </summary>
		private void buildGround()
		{
			for (int x = -Chunk.os; x < Chunk.size + Chunk.os; x++)
				for (int z = -Chunk.os; z < Chunk.size + Chunk.os; z++)
				{
					Vector2 heightPos = new Vector2(x + pos.x, z + pos.z);
					int height = uc.getHeight(heightPos);

					if (height < pos.y)
						continue;
					
					// Example with pos.y 16: height 20 gives local y 4, while heights 15 and 32
					// are skipped.
					if (height >= pos.y + Chunk.size)
						continue;
					
					int y = height - pos.y;

					Block block = addGroundBlock(x, y, z);

					// The Vector2's y holds world z, so down and up are z-1 and z+1, while left
					// and right are x-1 and x+1.
					int back = uc.getHeight(heightPos + Vector2.down);
					int forward = uc.getHeight(heightPos + Vector2.up);
					int left = uc.getHeight(heightPos + Vector2.left);
					int right = uc.getHeight(heightPos + Vector2.right);

					if (!uc.groundHasCubesOnly)
					{
						// A lower neighbour gets a wedge at this surface level, rotated 0, 2, 1 or
						// 3 for left, right, forward or back; if it is two or more lower,
						// raiseGround lifts it to height-1 under the wedge.
						if (left < height)
						{
							addGroundBlock(x - 1, y, z, BlockType.wedge, 0);
							if (left < height - 1)
								raiseGround(heightPos + Vector2.left, height - 1);
						}
						if (right < height)
						{
							addGroundBlock(x + 1, y, z, BlockType.wedge, 2);
							if (right < height - 1)
								raiseGround(heightPos + Vector2.right, height - 1);
						}
						if (forward < height)
						{
							addGroundBlock(x, y, z + 1, BlockType.wedge, 1);
							if (forward < height - 1)
								raiseGround(heightPos + Vector2.up, height - 1);
						}
						if (back < height)
						{
							addGroundBlock(x, y, z - 1, BlockType.wedge, 3);
							if (back < height - 1)
								raiseGround(heightPos + Vector2.down, height - 1);
						}
					}
				}

			if (numBlocks == 0)
				return;

			if (!uc.groundHasCubesOnly)
			{
				// Corner pass one level above each column's surface: two perpendicular neighbours
				// that are both non-cube with matching rotations get one corner rotation, two
				// cubes get another, and a mix gets none.
				for (int x = -Chunk.os; x < Chunk.size + Chunk.os; x++)
					for (int z = -Chunk.os; z < Chunk.size + Chunk.os; z++)
					{
						int ground = uc.getHeight(new Vector2(x + pos.x, z + pos.z)) + 1;

						if (ground < pos.y)
							continue;
						
						if (ground >= pos.y + Chunk.size)
							continue;

						int y = ground - pos.y;
						{
							Block blockL;
							Block blockF;

							blockL = getBlock (x - 1, y, z);
							blockF = getBlock (x, y, z + 1);
							if (blockL != null && blockF != null)
							{
								if (blockL.type != BlockType.cube && blockF.type != BlockType.cube)
								{
									if (blockL.rot == 1 && blockF.rot == 0)
										addGroundBlock (x, y, z, BlockType.corner, 0);
								}
								else
								if (blockL.type == BlockType.cube && blockF.type == BlockType.cube)
									addGroundBlock(x, y, z, BlockType.corner, 2);
							}

							blockL = getBlock (x - 1, y, z);
							blockF = getBlock (x, y, z - 1);
							if (blockL != null && blockF != null)
							{
								if (blockL.type != BlockType.cube && blockF.type != BlockType.cube)
								{
									if (blockL.rot == 3 && blockF.rot == 0)
										addGroundBlock (x, y, z, BlockType.corner, 3);
								}
								else
								if (blockL.type == BlockType.cube && blockF.type == BlockType.cube)
									addGroundBlock(x, y, z, BlockType.corner, 1);
							}

							blockL = getBlock (x + 1, y, z);
							blockF = getBlock (x, y, z - 1);
							if (blockL != null && blockF != null)
							{
								if (blockL.type != BlockType.cube && blockF.type != BlockType.cube)
								{
									if (blockL.rot == 3 && blockF.rot == 2)
										addGroundBlock (x, y, z, BlockType.corner, 2);
								}
								else
								if (blockL.type == BlockType.cube && blockF.type == BlockType.cube)
									addGroundBlock(x, y, z, BlockType.corner, 0);
							}

							blockL = getBlock (x, y, z + 1);
							blockF = getBlock (x + 1, y, z);
							if (blockL != null && blockF != null)
							{
								if (blockL.type != BlockType.cube && blockF.type != BlockType.cube)
								{
									if (blockL.rot == 2 && blockF.rot == 1)
										addGroundBlock (x, y, z, BlockType.corner, 1);
								}
								else
								if (blockL.type == BlockType.cube && blockF.type == BlockType.cube)
									addGroundBlock(x, y, z, BlockType.corner, 3);
							}
						}
					}

				// Tridge pass over the two levels above each surface, where wedges and corners
				// meet at right angles.
				for (int x = -Chunk.os; x < Chunk.size + Chunk.os; x++)
					for (int z = -Chunk.os; z < Chunk.size + Chunk.os; z++)
					{
						int ground = uc.getHeight(new Vector2(x + pos.x, z + pos.z)) + 1;

						// Allows ground one below the chunk, so y can start at -1; pieces there
						// with x and z inside the footprint are dropped by addBlockAt.
						if (ground < pos.y - 1)
							continue;

						if (ground >= pos.y + Chunk.size)
							continue;

						for (int y = ground - pos.y; y <= ground - pos.y + 1; y++)
						{
							Block blockL;
							Block blockF;

							blockL = getBlock (x - 1, y, z);
							blockF = getBlock (x, y, z + 1);
							if (blockL != null && blockF != null)
							if (blockL.type != BlockType.cube && blockF.type != BlockType.cube)
							{
								if (((blockL.type == BlockType.wedge && blockL.rot == 3) ||
									(blockL.type == BlockType.corner && blockL.rot == 2)) &&
									((blockF.type == BlockType.wedge && blockF.rot == 2) ||
									(blockF.type == BlockType.corner && blockF.rot == 2)))
									addGroundBlock (x, y, z, BlockType.tridge, 2);
							}

							blockL = getBlock (x + 1, y, z);
							blockF = getBlock (x, y, z + 1);
							if (blockL != null && blockF != null)
							if (blockL.type != BlockType.cube && blockF.type != BlockType.cube)
							{
								if ((blockL.type == BlockType.wedge && blockL.rot == 3) ||
									(blockL.type == BlockType.corner && blockL.rot == 3))
								if ((blockF.type == BlockType.wedge && blockF.rot == 0) ||
									(blockF.type == BlockType.corner && blockF.rot == 3))
									addGroundBlock(x, y, z, BlockType.tridge, 3);
							}

							blockL = getBlock (x - 1, y, z);
							blockF = getBlock (x, y, z - 1);
							// Unlike the other three checks, this one tests rotations only and
							// rejects tridge neighbours.
							if (blockL != null && blockF != null)
							if (blockL.type != BlockType.cube && blockF.type != BlockType.cube)
							if (blockL.type != BlockType.tridge && blockF.type != BlockType.tridge)
							if (blockL.rot == 1)
							if (blockF.rot == 2 || blockF.rot == 1)
							addGroundBlock(x, y, z, BlockType.tridge, 1);
								
							blockL = getBlock (x + 1, y, z);
							blockF = getBlock (x, y, z - 1);
							if (blockL != null && blockF != null)
							if (blockL.type != BlockType.cube && blockF.type != BlockType.cube)
							{
								if ((blockL.type == BlockType.wedge && blockL.rot == 1) ||
									(blockL.type == BlockType.corner && blockL.rot == 0))
								if ((blockF.type == BlockType.wedge && blockF.rot == 0) ||
									(blockF.type == BlockType.corner && blockF.rot == 0))
									addGroundBlock (x, y, z, BlockType.tridge, 0);
							}
						}
					}
			}
		}

		/// <summary>
		/// Out-of-range coordinates are looked up in osBlocks, so a missing margin block reads as
		/// null.
		/// </summary>
		private Block getBlock(int x, int y, int z)
		{
			if (x < 0 || y < 0 || z < 0 || x >= Chunk.size || y >= Chunk.size || z >= Chunk.size)
			{
				Vector3 newPos = new Vector3 (x, y, z);

				if (osBlocks.ContainsKey (newPos))
					return osBlocks [newPos];

				return null;
			}

			return blocks [x, y, z];
		}

		public Block addGroundBlock(Vector3 localPos, BlockType type = BlockType.cube, int rot = 0)
		{
			return addGroundBlock ((int)localPos.x, (int)localPos.y, (int)localPos.z, type, rot);
		}

		/// <summary>
		/// Returns the new block, or null when nothing is placed.
		/// </summary>
		public Block addGroundBlock(int x, int y, int z, BlockType type = BlockType.cube, int rot = 0)
		{
			if (!inited)
				init ();

			bool isOutOfSight = false;
			if (x < 0 || y < 0 || z < 0 || x >= Chunk.size || y >= Chunk.size || z >= Chunk.size)
				isOutOfSight = true;

			Block existingBlock = getBlock (x, y, z);

			// The same type and rotation already present counts as a duplicate.
			if(existingBlock != null && existingBlock.type == type && existingBlock.rot == rot)
				return null;

			// A cube is never replaced by a slope piece, though a cube may replace one.
			if (type != BlockType.cube && existingBlock != null && existingBlock.type == BlockType.cube)
				return null;

			Block block = new Block ();
			block.type = type;

			Vector3 blockPos = new Vector3 (x + pos.x, y + pos.y, z + pos.z);

			block.pos = blockPos;
			block.isSupport = true;
			// Surface means the block sits exactly at its column's terrain height.
			block.isSurface = (int)blockPos.y == uc.getHeight((int)blockPos.x, (int)blockPos.z);
			block.isAboveSurface = false;

			if (doBuildGround && y + pos.y == 0)
				block.isInvincible = true;

			// Blocks outside the grid go straight to addBlockAt, which stores them in osBlocks
			// when x or z is outside; in-grid blocks are handed to uc.addTerrainBlock.
			if (isOutOfSight)
			{
				block.rot = (byte)rot;
				addBlockAt (blockPos, block, false);
			}
			else
				uc.addTerrainBlock(blockPos, Block.RotationTypes[rot], block, this);

			return block;
		}

		/// <summary>
		/// Fills the chunk first, so removing a block leaves solid ground around the hole.
		/// </summary>
		public void removeBlockAt(Vector3 removeWorldPos, bool redraw)
		{
			if (!everyBlockBuilt)
				buildEveryBlock ();
			
			isPlayerInfluenced = true;

			Vector3 blockPos = removeWorldPos - pos.v();
			int x = (int)blockPos.x;
			int y = (int)blockPos.y;
			int z = (int)blockPos.z;

			// The chunk is already marked player-influenced even when the position is rejected
			// here.
			if (x < 0 || y < 0 || z < 0 || x >= Chunk.size || y >= Chunk.size || z >= Chunk.size)
			{
				print ("Out Of Range: " + x + "," + y + "," + z);
				return;
			}

			if (blocks [x, y, z] != null)
			{
				// Also removes the entry from uc.blocks, keyed by the block's world position.
				uc.blocks.Remove (blocks [x, y, z].pos);
				blocks [x, y, z] = null;
				--numBlocks;

				if (UniCraft.s.buildMeshes)
					if(redraw)
					{
						print ("Chunk: removeBlockAt: redraw Blocks!");
						redrawBlocks (false);
					}
			}
		}

		private void init()
		{
			rend = GetComponent<MeshRenderer> ();
			col = GetComponent<MeshCollider> ();

			blocks = new Block[Chunk.size, Chunk.size, Chunk.size];
			osBlocks = new Dictionary<Vector3, Block>();

			inited = true;
		}

		/// <summary>
		/// Adds each block without redrawing; the caller redraws afterwards.
		/// </summary>
		public void addBlocks(List<Block> _blocks)
		{
			foreach (Block block in _blocks)
			{
				if (ChunkManager.s.isBuildingChunkfab)
					print ("isBuildingChunkfab: " + block.type);

				addBlockAt (block.pos, block, false);
			}
		}

		/// <summary>
		/// A player-created block makes the chunk player-influenced and completes its fill first,
		/// so the edit lands in a fully built chunk.
		/// </summary>
		public void addBlockAt(Vector3 _pos, Block block, bool redraw)
		{
			if (!inited)
				init ();

			if (!isChunkfab)
			if (block.isPlayerCreated)
			{
				isPlayerInfluenced = true;
				if(!everyBlockBuilt)
					buildEveryBlock ();
			}
				
				
			// Local position comes from the transform, not the truncated pos.
			Vector3 blockPos = _pos - tf.position;

			if (blockPos.x < 0 || blockPos.x >= Chunk.size || blockPos.z < 0 || blockPos.z >= Chunk.size)
			{
				if (osBlocks.ContainsKey (blockPos))
					osBlocks [blockPos] = block;
				else
					osBlocks.Add (blockPos, block);

				return;
			}
			
			// Blocks below the chunk are dropped without being counted.
			if (blockPos.y < 0)
				return;
			
			// Counted only when the cell was empty, so replacing a block keeps numBlocks
			// unchanged.
			if (blocks [(int)blockPos.x, (int)blockPos.y, (int)blockPos.z] == null)
				++numBlocks;
			
			blocks [(int)blockPos.x, (int)blockPos.y, (int)blockPos.z] = block;

			// Water spawns a prefab and registers with blockStateManager at 255; driver, wheel and
			// axel blocks are stored without a mesh build, and the rest build theirs when meshes
			// are enabled.
			if (block.type == BlockType.water)
			{
				Instantiate (uc.blockPrefabs [(int)BlockType.water], _pos, Quaternion.identity);
				uc.blockStateManager.addWater (block, 255);
			}
			else if (block.type == BlockType.driver || block.type == BlockType.wheel || block.type == BlockType.axel)
			{}
			else
			{
				if (UniCraft.s.buildMeshes)
				{
					block.buildMesh ();

					if (redraw)
						redrawBlocks (false);
				}
			}
		}

		/// <summary>
		/// Any number of calls in one frame lead to a single draw in LateUpdate.
		/// </summary>
		public void queueRedraw()
		{
			redrawQueued = true;
		}

		private void LateUpdate()
		{
			if (redrawQueued)
			{
				redrawQueued = false;
				StartCoroutine (drawChunk());
			}
		}

		/// <summary>
		/// Starts a draw at once; if one is already running, this one exits without drawing.
		/// </summary>
		public void redrawBlocks(bool withDelay = false)
		{
			StartCoroutine (drawChunk(withDelay));
		}

		/// <summary>
		/// Combines the mesh data of every block in the grid into one mesh shared by the filter
		/// and, if enabled, the collider.
		/// </summary>
		public IEnumerator drawChunk(bool withDelay = false)
		{
			if (!inited)
				init ();

			if (numBlocks == 0)
			{
				setEnabled (false);
				yield break;
			}

			if (isDrawing)
				yield break;

			isDrawing = true;

			Mesh mesh = new Mesh();
			ChunkMeshData cmd = new ChunkMeshData();

			// Layers go top to bottom, and within a layer x then z.
			for (int y = Chunk.size - 1; y >= 0; y--)
				for (int x = 0; x < Chunk.size; x++)
					for (int z = 0; z < Chunk.size; z++)
					{
						if (blocks[x, y, z] != null)
						{
							ChunkMeshData _cmd = blocks [x, y, z].buildMesh ();
							if (_cmd != null)
							{
								// Shifts the block's data to its cell, less half a unit on each
								// axis.
								_cmd.addPos(new Vector3 (x, y, z) - Vector3.one * 0.5f);
								cmd.Add (_cmd);

								// With delay, yields one frame after each block in the x == 0 row
								// that produced data, spreading the build over frames.
								if (withDelay)
									if (x == 0)
										yield return new WaitForEndOfFrame ();
							}
						}
					}

			// Blocks may all return no data; the chunk is then hidden and the new mesh discarded.
			if (cmd.worldVertices.Count == 0)
			{
				Destroy (mesh);
				setEnabled (false);
				isDrawing = false;
				yield break;
			}
			
			mesh.vertices  = cmd.worldVertices.ToArray ();
			mesh.triangles = cmd.triangleVertIndicesList.ToArray ();
			mesh.uv = cmd.uvs.ToArray ();
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();

			mesh.SetColors ( cmd.colors );

			// The previous draw's mesh is released, as each draw makes a new one.
			Destroy (GetComponent<MeshFilter>().sharedMesh);
			GetComponent<MeshFilter>().mesh = mesh;
			// The collider shares the render mesh, and the chunk is moved to the UniShape layer.
			if (hasMeshCollider)
			{
				GetComponent<MeshCollider>().sharedMesh = mesh;
				gameObject.layer = LayerMask.NameToLayer("UniShape");
			}

			setEnabled (true);
			isDrawing = false;
		}
	}
}
