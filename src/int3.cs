/*
 * Integer grid position; the Vector3 constructor rounds each axis with Mathf.RoundToInt, so (2.6,
 * -0.4, 1.5) becomes (3, 0, 2), and v() converts it back.
 */
using UnityEngine;

// builtin support for local (3D, int) coordinates.

public class int3{
    public int x, y, z;

    public int3(int _x, int _y, int _z){
        x = _x;
        y = _y;
        z = _z;
    }

    public int3(Vector3 v){
        x = Mathf.RoundToInt(v.x);
        y = Mathf.RoundToInt(v.y);
        z = Mathf.RoundToInt(v.z);
    }

    public Vector3 v(){
        return new Vector3(x, y, z);
    }
}
