using UnityEngine;

public class SmoothLookAt : MonoBehaviour
{

    // The object we should rotate to
    private Transform target;
    // The speed at which we should rotate
    public float Damping;
    // Whether to rotate smoothly instead of snapping
    public bool Smooth;
    #region Singleton
    public static SmoothLookAt Instance;
    void Awake()
    {
        Instance = this;
    }
    #endregion
    void Start()
    {
        // The target is fixed to the thief car at Start.
        target = AiCar.Instance.transform;
    }
    void LateUpdate()
    {
        if (Smooth)
        {
            // Look at and dampen the rotation
            var rotation = Quaternion.LookRotation(target.position - transform.position);
            // Damping times deltaTime sets the share of the turn done per frame; a Damping of 0
            // never turns.
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * Damping);
        }
        else
        {
            // Simple look at
            transform.LookAt(target);
        }
    }
}
