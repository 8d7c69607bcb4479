/*
 * Once a second, after one second, spaces this trail's vertices further apart and widens it as it
 * moves away from the main camera.
 */
using UnityEngine;

public class TrailRenderLOD : MonoBehaviour
{
    private TrailRenderer tr;
    private Transform tf;

    void Start()
    {
        this.tf = this.transform;
        this.tr = GetComponent<TrailRenderer>();

        InvokeRepeating("slowUpdate", 1.0f, 1.0f);
    }

    void slowUpdate()
    {
        float dist = Vector3.Distance(tf.position, Camera.main.transform.position);

        // At 100 units away, this gives a vertex distance of 3 and a width multiplier of 2.5.
        tr.minVertexDistance = 2.0f + dist * 0.01f;
        tr.widthMultiplier = 2.0f + dist * 0.005f;
    }
}
