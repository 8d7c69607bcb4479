/*
 * Moves a dropped physics block until it becomes a grid block. FixedUpdate counts fall time and,
 * once the body is kinematic or asleep, steps a rounded goal cell down until something solid lies
 * under it, then eases the object toward that cell. A contact with an object tagged Renvofen after
 * the first second snaps it at once and fills the column beneath. Both paths end in lockIntoPlace,
 * which adds a player-created block with the material, type and rotation given to init and
 * destroys this object, or waits while no chunk is loaded there.
 */
using UnityEngine;

namespace Renvofen {
public class FallingBlock : MonoBehaviour {

    byte material;
    BlockType type;
    byte rot;
    Vector3 origPos;

    Vector3 goalPos;
    Quaternion goalRot;

    Rigidbody rb;
    Transform tf;
    float timeFalling;
    bool lockToRenvofen;


    void Awake(){
        rb = GetComponent<Rigidbody>();
        tf = transform;
        gameObject.layer = 0; // default layer to avoid self collision
        origPos = transform.position;
        transform.localScale = new Vector3(transform.localScale.x*0.97f, transform.localScale.y*0.97f, transform.localScale.z*0.97f);
    }


    public void init(byte material, BlockType type, byte rot){
        this.material = material;
        this.type = type;
        this.rot = rot;
    }

    void OnCollisionStay(Collision col){
        if(rb.isKinematic == true)
            return;

        // Contacts during the first second of falling are ignored.
        if(timeFalling < 1)
            return;

        if(col.collider.tag == "Renvofen"){
            rb.isKinematic = true;
            lockToRenvofen = true;

            // The target is the cell nearest to the current position.
            goalPos = new int3(transform.position).v();
            goalRot = Block.RotationTypes[rot];

            UniCraft.s.alterHeightToTouch(goalPos);


            // fill the column below with blocks
            int y = 0;
            Vector3 pos = goalPos;
            // y goes from 1 to goalPos.y-1: a goal at y 5 fills cells 1 to 4 where no solid block
            // exists, and y 0 is never filled.
            while(y++ < goalPos.y-1) {
                Block newBlock = new Block();
                newBlock.isPlayerCreated = true;
                pos = new Vector3(goalPos.x, y, goalPos.z);
                if(UniCraft.s.getSolidBlock(pos) == null) {
                    UniCraft.s.addBlock(pos, Quaternion.identity, ref newBlock, false, false);
                }
            }

            tf.position = goalPos;
            tf.rotation = goalRot;

            lockIntoPlace();
            return;
        }

        // After 0.3 s, a block that is nearly still (squared speed under 0.1) and touches the
        // UniShape layer turns kinematic, which FixedUpdate then treats as landed.
        if(timeFalling > 0.3f){
            if(rb.velocity.sqrMagnitude < 0.1f){
                if(col.collider.gameObject.layer == LayerMask.NameToLayer("UniShape")){
                    rb.isKinematic = true;
                }
            }
        }
    }

    void FixedUpdate(){

        timeFalling += Time.deltaTime;
        print(timeFalling);

        if(rb.isKinematic || rb.IsSleeping()){
            // A zero goal means none has been set yet, so the rounded position and the stored
            // rotation are taken once.
            if(goalPos.magnitude == 0){
                goalPos = transform.position.RoundToInts();
                goalRot = Block.RotationTypes[rot];
            }

            // check gridPos has solid blocks below:
			Block blockBelow = UniCraft.s.getSolidBlockBelow(goalPos);
			Chunk chunk = ChunkManager.s.getChunkContaining(goalPos);

            // Steps the goal down one cell per physics step until a solid block is below it,
            // stopping at the chunk's bottom layer; with no chunk loaded there the goal stays and
            // lockIntoPlace waits for the chunk.
            if(blockBelow == null && chunk != null && goalPos.y > chunk.pos.y){
                goalPos += Vector3.down;
            }
            else{
                // Closes 10% of the gap each physics step and locks once within 0.1 units.
                tf.position = Vector3.Lerp(tf.position, goalPos, 0.1f);
                tf.rotation = Quaternion.Lerp(tf.rotation, goalRot, 0.1f);

                if(Vector3.Distance(tf.position, goalPos) < 0.1f){
                    lockIntoPlace();
                }
            }
        }
    }



    /// <summary>
    /// Returns without destroying the object when no chunk is loaded at the goal, so FixedUpdate
    /// tries again on the next step.
    /// </summary>
    void lockIntoPlace(){
        Chunk chunk = ChunkManager.s.getChunkContaining(goalPos);
        if(chunk == null){
            print("WARNING: chunk not available:"+tf.position);
            return;
        }

        Block block = new Block(material, type);
        block.isPlayerCreated = true;

        UniCraft.s.addBlock(goalPos, goalRot, ref block, false, false);
        if(UniCraft.s.buildMeshes){
            chunk.queueRedraw();
        }

        Destroy(gameObject);
    }


}
}
