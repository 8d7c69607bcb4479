/*
 * Unity component exposing an array of door hinge audio clips.
 */
using UnityEngine;

public class GameAudio : MonoBehaviour
{
    public AudioClip[] doorHingeClips;
}
