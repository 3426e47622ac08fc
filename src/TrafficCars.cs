/*
 * Drives a traffic car around a Spline at full throttle each physics step. Steering is the
 * sideways share of the direction to the current waypoint, and the target moves to the next
 * waypoint once within minDistance, wrapping to 0 after the last.
 */
using UnityEngine;
public class TrafficCars : Acar
{
    public Spline spline;
    public int currentPathObject;
    public float minDistance;
    protected override void Awake()
    {
        base.Awake();
    }
    protected override void Start()
    {
        base.Start();
        carRigidbody.isKinematic = false;
    }
    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        torqueInput = 1;
        GetSteer();
    }
    void GetSteer()
    {
        Vector3 target = transform.InverseTransformPoint(spline.path[currentPathObject].position);
        // Example: a waypoint at local (3, 0, 4) has magnitude 5, giving steer 0.6 to the right.
        steerInput = target.x / target.magnitude;
        if (target.magnitude <= minDistance)
        {
            currentPathObject++;
            if (currentPathObject >= spline.path.Count)
            {
                currentPathObject = 0;
            }
        }
    }
}
