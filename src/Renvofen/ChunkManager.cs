/*
 * Keeps the loaded chunks of one world around the player, keyed by each chunk's corner position in
 * world units. init caps the render distance, places or creates the player transform and does a
 * first fill. In an infinite world a coroutine then calls updateChunks every 0.2 seconds: it drops
 * distant chunks once the player's chunk changes and creates missing ones around the player. Block
 * edits find their chunk by snapping the position to a chunk corner, and rebuild the neighbouring
 * chunk when the edited cell lies on a chunk face.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zalritor;
using Object = UnityEngine.Object;

// this manages all the chunks for one world

namespace Renvofen {

public class ChunkManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake; FallingBlock and other callers reach the manager through it, so it is only
    /// usable after Awake has run.
    /// </summary>
    public static ChunkManager s;

    /// <summary>
    /// Static and shared; init fills it from the object tagged Player, or creates a bare transform
    /// when there is none.
    /// </summary>
    public static Transform playerTF;

    public bool updateWithDelay = true;
    public bool buildGround = true;
    /// <summary>
    /// While false, chunkPool stays null and removed chunks are destroyed; removeChunk and
    /// generateChunk test this flag before touching the pool.
    /// </summary>
    private bool poolChunks;

    public TerrainProto tp;
    /// <summary>
    /// These three values are copied into tp in init and again at the start of every updateChunks,
    /// so inspector changes reach the terrain generator on the next update.
    /// </summary>
    public int perlinIterations = 32;
    public float altitudeCoef = 4;
    public float perlinScale = 4;
    public int seed;

	/// <summary>
	/// Width of the loaded region in chunks; it is halved for the loop range and for the build
	/// radius.
	/// </summary>
	[Range(4,128)]
    public int renderDist = 8;
    public GameObject chunkPrefab;
    int halfRenderDist;
    /// <summary>
    /// Measured in chunks and multiplied by Chunk.size before it is compared with a world distance.
    /// </summary>
    float destroyDist;

    // master dictionary of chunks
    Dictionary<Vector3, Chunk> chunks;
    private Dictionary<Vector3, Chunk> chunkPool;

    int3 prevInChunkPos = new int3(0, 0, 0); // position of playerTF, in chunk grid coords. Updating chunks should only happen when this changes.


    // local refs:
    Transform tf;
    UniCraft uc;

	[HideInInspector]
	public bool isBuildingChunkfab;


    void Awake() {
        s = this;
    }


    /// <summary>
    /// Needs UniCraft.s to be set up first, since it reads the world limits and terrain heights
    /// from it.
    /// </summary>
    public void init() {
        uc = UniCraft.s;

        chunks = new Dictionary<Vector3, Chunk>();
        if(poolChunks){
            chunkPool = new Dictionary<Vector3, Chunk>();
        }

        // In a finite world, renderDist is capped at worldSizeLimit.
        if (!uc.worldIsInfinite && renderDist > uc.worldSizeLimit) {
            print("Clamping renderDist to uc.worldSizeLimit: "+uc.worldSizeLimit);
            renderDist = uc.worldSizeLimit;
        }

        // Example: renderDist 8 gives halfRenderDist 4 and destroyDist 6; renderDist 5 gives 2.5,
        // which Mathf.RoundToInt rounds to the even value 2, so destroyDist is 4.
        halfRenderDist = Mathf.RoundToInt(renderDist / 2f);
        destroyDist = halfRenderDist + 2;

        tp.perlinIterations = perlinIterations;
	    tp.altitudeCoef = altitudeCoef;
	    tp.perlinScale = perlinScale;

        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if(playerObj){
            playerTF = playerObj.transform;
            // a player that starts in or under the ground is dropped onto it from above
            Vector3 start = playerTF.position;
            int ground = uc.getHeight(Mathf.RoundToInt(start.x), Mathf.RoundToInt(start.z));
            if(start.y < ground + 1){
                playerTF.position = new Vector3(start.x, ground + 20, start.z);
            }
        }
        tf = transform;
        // With no Player-tagged object, an empty transform is made at (0,15,0) and Camera.main is
        // moved there and parented to it, so the camera carries the point that chunks load around.
        if(playerTF == null){
            playerTF = new GameObject("playerTF").transform;
            playerTF.tag = "Player";
            playerTF.gameObject.layer = LayerMask.NameToLayer("Player");
            playerTF.position = new Vector3(0, 15, 0);

            Camera.main.transform.position = playerTF.position;
            Camera.main.transform.parent = playerTF;
        }

        // The first fill builds without delay; a finite world gets only this pass, because the
        // coroutine is started only for infinite worlds.
        updateChunks(false);
        if(uc.worldIsInfinite){
            StartCoroutine(chunkUpdater());
        }
    }

    /// <summary>
    /// Rebuilds the chunk's block data and, when meshes are enabled, redraws it; does nothing when
    /// no chunk is loaded there.
    /// </summary>
    public void rebuildChunkContaining(Vector3 pos){
        Chunk chunkToMod = getChunkContaining(pos);
        if(chunkToMod != null){
            chunkToMod.buildEveryBlock();
            if(UniCraft.s.buildMeshes){
                chunkToMod.redrawBlocks();
            }
        }
    }

    public void removeBlockAt(Vector3 pos, bool redraw){
        Chunk chunk = getChunkContaining(pos);
        // Local offset of the cell inside its chunk, 0 to Chunk.size-1 on each axis.
        Vector3 posInChunk = chunk ? pos - chunk.pos.v() : Vector3.zero;
        if(chunk){
            chunk.removeBlockAt(pos, redraw);

            // A cell on a chunk face also rebuilds the chunk across that face, and a corner cell
            // can rebuild up to three neighbours.
            if(posInChunk.y == Chunk.size - 1){
                rebuildChunkContaining(pos + Vector3.up);
            }
            if(posInChunk.y == 0){
                rebuildChunkContaining(pos + Vector3.down);
            }
            if(posInChunk.x == 0){
                rebuildChunkContaining(pos + Vector3.left);
            }
            if(posInChunk.x == Chunk.size - 1){
                rebuildChunkContaining(pos + Vector3.right);
            }
            if(posInChunk.z == 0){
                rebuildChunkContaining(pos + Vector3.back);
            }
            if(posInChunk.z == Chunk.size - 1){
                rebuildChunkContaining(pos + Vector3.forward);
            }
        }
        else{
            print("WARNING: missing chunk at: "+pos);
        }
    }

    /// <summary>
    /// The caller supplies the chunk; if it is null, a copy of blockPrefabs[0] is spawned loose at
    /// pos and a warning shows the chunk corner that was expected.
    /// </summary>
    public void addBlockAt(Vector3 pos, Block newBlock, Chunk chunk, bool redraw) {
        if(chunk == null){
            Instantiate(uc.blockPrefabs[0], pos, Quaternion.identity);
            print("WARNING: addBlockAt() no chunk: "+chunkInt3v(pos));
            return;
        }

        chunk.addBlockAt(pos, newBlock, redraw);
    }

    public Chunk getChunkContaining(Vector3 pos) {
        pos = chunkInt3v(pos);
        return getChunkAt(pos);
    }

    /// <summary>
    /// Floors each axis to a multiple of Chunk.size, so negative positions snap to the lower
    /// corner: for a size of 16, x = -1 gives floor(-0.0625) = -1, so -16, and x = 17 gives 16.
    /// </summary>
    public Vector3 chunkInt3v(Vector3 pos){
        pos.x = Mathf.FloorToInt(pos.x / Chunk.size) * Chunk.size;
        pos.y = Mathf.FloorToInt(pos.y / Chunk.size) * Chunk.size;
        pos.z = Mathf.FloorToInt(pos.z / Chunk.size) * Chunk.size;
        return pos;
    }

    /// <summary>
    /// Expects a corner that has already been snapped; returns null when nothing is stored under
    /// that key.
    /// </summary>
    public Chunk getChunkAt(Vector3 pos) {
        Chunk chunk;
        chunks.TryGetValue(pos, out chunk);
        return chunk;
    }


    public IEnumerator chunkUpdater() {
        while (true) {
            updateChunks(updateWithDelay);
            yield return new WaitForSeconds(0.2f);
        }
    }

    public void updateChunks(bool withDelay) {
        tp.perlinIterations = perlinIterations;
        tp.altitudeCoef = altitudeCoef;
        tp.perlinScale = perlinScale;

        // The rounded player position, not snapped; buildChunkAtRelativePos adds each offset to it
        // and then snaps the sum.
        int3 currentInChunkPos = new int3(playerTF.position);

        // only remove chunks if player has moved to a new chunk:
        if(uc.uniPlayer.inChunkPos != prevInChunkPos) {

            // remove the chunks that are too far from playerTF
            List<Chunk> chunksToRemove = new List<Chunk>();
            // Chunks are gathered first and removed afterwards, because removeChunk removes
            // entries from this dictionary, and a Dictionary cannot change while it is being
            // enumerated.
            foreach (Chunk chunk in chunks.Values) {

                // The distance runs from the player to the chunk's corner, in world units:
                // destroyDist chunks times Chunk.size.
                if (chunk != null && Vector3.Distance(playerTF.position, chunk.tf.position) > (destroyDist * Chunk.size)) {
	                chunksToRemove.Add(chunk);
                }
            }

            if (chunksToRemove.Count > 0) {
                foreach(Chunk chunk in chunksToRemove) {
	                removeChunk(chunk);
                }
            }

        }
        prevInChunkPos = uc.uniPlayer.inChunkPos;

        // A one-chunk world only ever builds the chunk at the origin.
        if (uc.worldSizeLimit == 1) {	// if world is 1 chunk
            buildChunkAtRelativePos(Vector3.zero, Vector3.zero, withDelay);

        } else {
            // y runs from the top down and stops before -halfRenderDist, while x and z include
            // both ends: halfRenderDist 4 gives y 4 to -3 and x, z -4 to 4. The pass ends at the
            // first abort request, leaving the remaining chunks for later updates.
            for (int y = halfRenderDist; y > -halfRenderDist; y--) {
                for (int x = -halfRenderDist; x <= halfRenderDist; x++) {
                    for (int z = -halfRenderDist; z <= halfRenderDist; z++) {
                        if (buildChunkAtRelativePos(new Vector3(x, y, z), currentInChunkPos.v(), withDelay)) {
                            return;
                        }

                    }
                }
            }
        }
    }

    // true if should abort
    bool buildChunkAtRelativePos(Vector3 chunkGridPos, Vector3 relativePos, bool withDelay = false){
        // In a finite world, offsets past worldSizeLimit on x or z are skipped without stopping
        // the loop; the test uses the offset from the player, not the absolute position.
        if(uc.worldIsInfinite == false){
            if(Mathf.Abs(chunkGridPos.x) > uc.worldSizeLimit || Mathf.Abs(chunkGridPos.z) > uc.worldSizeLimit ){
                print("aborting chunkGridPos outside worldSizeLimit: "+chunkGridPos);
                return false;
            }
        }

        Vector3 chunkRelativePos = new Vector3(chunkGridPos.x * Chunk.size, chunkGridPos.y * Chunk.size, chunkGridPos.z * Chunk.size);
        float chunkRelativeDistFromParent = chunkRelativePos.magnitude;

        // Only offsets within a sphere of radius renderDist/2 chunks are built. With renderDist 8,
        // (3,0,2) lies about 3.6 chunks away and is built, while (4,0,0) lies exactly 4 away and
        // is skipped.
        if (chunkRelativeDistFromParent < ((Chunk.size * renderDist) * 0.5f)) {
            chunkRelativePos += relativePos;
            chunkRelativePos = chunkInt3v(chunkRelativePos);
            Chunk chunk = getChunkAt(chunkRelativePos);
            if (chunk == null) {
				chunk = generateChunk(new int3(chunkRelativePos), withDelay);
                // With delayed building, a new chunk on the player's layer whose corner is at or
                // below the terrain height asks the caller to stop, so each such update builds at
                // most one of these chunks.
                if (uc.getHeight((int)chunkRelativePos.x, (int)chunkRelativePos.z) >= chunkRelativePos.y) {
                    if(withDelay && chunkGridPos.y == 0){
                        return true;
                    }
                }
            }
        }
        return false;
    }




    /// <summary>
    /// Blocks of chunks not marked player-influenced are removed from uc.blocks by position.
    /// Player-influenced chunks leave theirs in place.
    /// </summary>
    public void removeChunk(Chunk _chunk){
        if(!_chunk.isPlayerInfluenced){
            if(_chunk.blocks != null){
                // remove all blocks in chunk
                Block block;
                var blocks = _chunk.blocks;
                int sizeX = blocks.GetLength(0);
                int sizeY = blocks.GetLength(1);
                int sizeZ = blocks.GetLength(2);
                for (int x = 0; x < sizeX; x++) {
                    for (int y = 0; y < sizeY; y++) {
                        for (int z = 0; z < sizeZ; z++) {
                            block = blocks[x, y, z];
                            if(block != null){
                                uc.blocks.Remove(block.pos);
                            }
                        }
                    }
                }
            }
        }

        // remove chunk
        chunks.Remove(_chunk.pos.v());
        if(poolChunks){
            if(!chunkPool.ContainsKey(_chunk.pos.v())){
                chunkPool.Add(_chunk.pos.v(), _chunk);
                _chunk.setEnabled(false);
            }
        }
        else{
            Object.Destroy(_chunk.gameObject);
        }
    }


    /// <summary>
    /// A pooled chunk is reused only when pooling is on, the pool is not empty and nothing is
    /// pooled under this key; in that case the first pooled entry is taken and moved. Every other
    /// path instantiates chunkPrefab.
    /// </summary>
    public Chunk generateChunk(int3 pos, bool withDelay) {
        Chunk chunk = null;
        Transform chunkTF = null;
        if (poolChunks && chunkPool.Count > 0 && !chunkPool.TryGetValue(pos.v(), out chunk)) { // no chunk with that key
            if(chunk == null){
                chunk = chunkPool.First().Value;
                chunkPool.Remove(chunk.pos.v());
                chunkTF = chunk.transform;
                if (chunkTF == null) {
                    print("WARNING chunkTF==" + chunkTF + ":" + chunk.pos.v());
                }
            }
        }
        if (!chunkTF) {
            GameObject newChunk = Instantiate(chunkPrefab, pos.v(), Quaternion.identity);
            chunkTF = newChunk.transform;
            chunk = chunkTF.GetComponent<Chunk>();
        }

        chunkTF.name = pos.x + ":" + pos.y + ":" + pos.z + " Chunk";
        chunkTF.parent = uc.worldTF;
        chunkTF.position = pos.v();
        // Dictionary.Add throws on a duplicate key, so callers must check getChunkAt first, as
        // buildChunkAtRelativePos does.
        chunks.Add(pos.v(), chunk);

        chunk.buildBlocks(buildGround, withDelay);

        return chunk;
    }


	/// <summary>
	/// Builds a free-standing chunk at the origin that is not entered in chunks. isBuildingChunkfab
	/// stays true during addBlocks and redrawBlocks so that MeshGen.getData skips its
	/// terrain-height culling and draws the outer faces.
	/// </summary>
	public GameObject buildChunkfabFromBlocks(List<Block> connectedBlocks){
		print("buildChunkfabFromBlocks: "+connectedBlocks.Count);

		isBuildingChunkfab = true;
		GameObject chunkfabObj = Instantiate(chunkPrefab, Vector3.zero, Quaternion.identity);
		Chunk chunkfab = chunkfabObj.GetComponent<Chunk>();
		chunkfab.isChunkfab = true;
		chunkfabObj.name = "Chunkfab";
		chunkfabObj.transform.position = Vector3.zero;

		chunkfabObj.GetComponent<MeshCollider>().convex = true;


		chunkfab.addBlocks(connectedBlocks);
		chunkfab.redrawBlocks();

		chunkfabObj.isStatic = false;

		isBuildingChunkfab = false;

		return chunkfabObj;
	}
}


}
