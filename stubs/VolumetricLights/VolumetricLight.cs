// Stand-in for the Volumetric Lights asset's VolumetricLight: a light's volumetric effect, switched on and off through enabled; nothing is drawn.
using UnityEngine;

public class VolumetricLight : MonoBehaviour {
}
