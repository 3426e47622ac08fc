/*
 * Makes an object trail a NavMeshAgent: each frame it eases toward the agent, faces it, and spins
 * the wheel transforms by the agent's squared desired speed.
 */
using System.Collections.Generic;
using UnityEngine;

public class AiCarTest : MonoBehaviour
{
    public NavMeshAgent target;
    public float rotationSPeed;
    public float moveSpeed;
    public List<Transform> wheels;

    private void Start()
    {

    }
    private void Update()
    {
        transform.position = Vector3.Lerp(transform.position, target.transform.position, moveSpeed * Time.deltaTime);

        transform.LookAt(target.transform);

        foreach (Transform wheel in wheels)
        {
            wheel.Rotate(target.desiredVelocity.sqrMagnitude * Time.deltaTime * Vector3.right);
        }
    }
}
