/*
 * Displays the device accelerometer's x value in a UI Text every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccelerationTest : MonoBehaviour
{
    public Text accelerationText;

    private void Update()
    {
        accelerationText.text = Input.acceleration.x + string.Empty;
    }
}
