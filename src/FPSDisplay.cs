/*
 * Averages the frame rate over roughly quarter-second windows and shows it, truncated, on an
 * assigned label.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSDisplay : MonoBehaviour
{
    private float frameCount = 0;
    private float dt = 0;
    private float fps = 0;
    private float updateRate = 4.0f;

    public Text fpsLabel;

    void Update()
    {
        frameCount++;
        dt += Time.deltaTime;
        if (dt > 1.0 / updateRate)
        {
            fps = frameCount / dt;
            frameCount = 0;
            // Subtracting instead of zeroing carries leftover time into the next window.
            dt -= 1.0f / updateRate;
        }

        if (fpsLabel)
        {
            fpsLabel.text = "FPS: " + (int)fps;
        }
    }
}
