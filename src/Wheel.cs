/*
 * Pairs a wheel collider with its visual transform and type; Steer is another name for Front.
 */
using System;
using UnityEngine;

[Serializable]
public struct Wheel
{
    public string name;
    public WheelCollider collider;
    public Transform transform;
    public WheelType type;
}
public enum WheelType
{
    Front,
    Steer = Front,
    Rear
};
