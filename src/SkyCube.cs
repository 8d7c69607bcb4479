/*
 * Each frame keeps this object centred on the main camera, scaled to a fraction of its far clip
 * distance.
 */
using UnityEngine;

public class SkyCube : MonoBehaviour {
    Transform tf;
    Camera cam;
    Transform camTF;
    public float farClipCoef = 0.05f;

    void Start () {
        tf = transform;
        cam = Camera.main;
        camTF = cam.transform;
    }

    void Update () {
        tf.position = camTF.position;
        tf.localScale = Vector3.one * cam.farClipPlane * farClipCoef;
    }
}
