/*
 * Holds an ordered list of waypoint transforms that traffic cars follow, and in Awake, in play and
 * edit mode, replaces a null or empty list with a new empty one.
 */
using System.Collections.Generic;
using UnityEngine;
[ExecuteInEditMode]
public class Spline : MonoBehaviour
{
    public List<Transform> path;
    public Color RayColor = Color.white;
    public Color SphereColor = Color.white;
    public bool Duplicate;
    public bool Add;
    public float DuplicationDelta = 3f;
    public float PosDelta = 3f;
    public Vector3 RotationDelta;
    [HideInInspector]
    public int Current;
    void Awake()
    {
        if (path == null || path.Count == 0)
        {
            path = new List<Transform>();
        }
    }

}
