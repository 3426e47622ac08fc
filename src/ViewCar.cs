/*
 * Holds acceleration, top speed and handling values for one car.
 */
using UnityEngine;

public class ViewCar : MonoBehaviour
{
    public float acceleration;
    public float topSpeed;
    public float handling;
}
