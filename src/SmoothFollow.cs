using UnityEngine;

/// <summary>
/// Chase camera that trails its target at a set distance and height, with damped rotation and
/// height.
/// </summary>
public class SmoothFollow : MonoBehaviour
{
    // The target we are following
    public Transform target;
    // The distance in the x-z plane to the target
    public float distance = 10.0f;
    // the height we want the camera to be above the target
    public float height = 5.0f;
    public float heightDamping = 2.0f;
    public float rotationDamping = 3.0f;
    public bool rotate;
    #region Singleton
    public static SmoothFollow Instance;
    void Awake()
    {
        Instance = this;
    }
    #endregion
    // Use this for initialization
    void Start()
    {
        // The camera follows the thief first; Prepare switches it to the player after the head
        // start.
        target = AiCar.Instance.transform;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Calculate the current rotation angles
        var wantedRotationAngle = target.eulerAngles.y;
        var wantedHeight = target.position.y + height;

        var currentRotationAngle = transform.eulerAngles.y;
        var currentHeight = transform.position.y;

        // Damp the rotation around the y-axis
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);
        // Damp the height
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);
        // Convert the angle into a rotation
        var currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);
        // Set the position of the camera on the x-z plane to:
        // distance meters behind the target
        transform.position = target.position;
        transform.position -= currentRotation * Vector3.forward * distance;
        transform.position = new Vector3(transform.position.x, currentHeight, transform.position.z);
        // Always look at the target
        if (!rotate)
        {
            transform.LookAt(new Vector3(target.position.x, transform.position.y, target.position.z));
        }
        else
        {
            transform.LookAt(target);
        }
    }
    public GameObject arrow;
}
