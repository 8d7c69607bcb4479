#pragma warning disable 618, 168, 414 //Turn off "obsolete" warnings and also UNUSED variable warnings

using UnityEngine;

namespace Zalritor {
/// <summary>
/// A ground creature that takes the client as its target when it starts, is pushed along world Z
/// while far from it and says ouch when it bumps into something.
/// </summary>
public class Minion : MonoBehaviour
{
    public float speed = 10f;
    public string nickname = "Minion";

    public AudioClip[] ouchClips;

    [HideInInspector] public Transform tf;
    [HideInInspector] public Rigidbody rb;
    int id;
    public static int cID = 1;
    PlayerEntity curEntity;
    Player player;
    int cFrame;
    float timeOfLastBounce;

    [SerializeField]
    bool onGround;
    bool headingTowardGoal;
    bool withinGoal;

    AudioSource audioSrc;
    static float lastOuchClipTime;


    public void Awake()
    {
        tf = transform;
        rb = GetComponent<Rigidbody>();
        curEntity = GetComponent<PlayerEntity>();
        audioSrc = GetComponent<AudioSource>();

        curEntity.init();


        player = gameObject.AddComponent<Player>();

        // The static counter starts at 1 and is raised first, so the first minion gets id 2.
        cID++;
        id = cID;
        player.init(false, cID, cID, 1, true);
        player.nickname = nickname + " " + cID;
        curEntity.insertPlayer(player);

        // Each later minion is slower by one unit, back to full speed each time the id reaches a
        // multiple of it, so the speed stays above zero.
        speed -= id % speed;

        tag = "Minion";
    }

    void Start() {
        curEntity.assignTarget(Game.s.client.gameObject);
        player.assignTeam(Game.s.client.enemyTeamName, false);
    }

    void OnCollisionEnter(Collision col) {
        sayOuch();
    }

    void OnDestroy() {
        StopAllCoroutines();
    }


    void sayOuch() {
        // The timestamp is static, so all minions share one 0.2 second gap and overlapping hits do
        // not stack sounds.
        if (Time.time - lastOuchClipTime < 0.2f) return;

        audioSrc.PlayOneShot(ouchClips[Random.Range(0,ouchClips.Length)]);
        audioSrc.pitch = Random.Range(0.8f,1.6f);

        lastOuchClipTime = Time.time;
    }


    void FixedUpdate() {
        if (!curEntity.targetTF) return;

        cFrame++;

        // Force is applied only every other physics step.
        if (cFrame % 2 == 0) return;

        var sqrDist = Vector3.SqrMagnitude( tf.position - curEntity.targetTF.position );
        // Squared distance, so pushing starts beyond 4 units; the multiplier stays 1 until the
        // squared distance passes 1000 and caps at 3 from 3000.
        if (sqrDist > 16) {
            rb.AddForce(0,0,rb.mass * speed * Mathf.Clamp(sqrDist*0.001f, 1, 3));
        }
    }
}
}
