/*
 * Shows the frame rate and two circuit timings as labels near the bottom-left of the screen.
 * Update averages frames over quarter-second windows. The circuit timings are static, so any code
 * can set them through the two setters, and every instance shows the same values.
 */
using UnityEngine;

public class TestFPSCounter : MonoBehaviour
{
    private int frameCount = 0;
    private float dt = 0.0f;
    private float fps = 0.0F;
    private float updateRate = 4.0f; //Update 4 times per second
    private GUIStyle style;
    private static float circuitRunTime;
    private static float circuitAnalyzeTime;

    private void Awake()
    {
        Texture2D background = Resources.Load("Black75") as Texture2D;
        style = new GUIStyle();
        style.normal.background = background;
        style.normal.textColor = Color.white;
    }

    void Update()
    {
        frameCount++;
        dt += Time.deltaTime;
        if (dt > 1.0f / updateRate)
        {
            fps = frameCount / dt;
            frameCount = 0;
            // Subtracting the window instead of zeroing keeps the overshoot: dt 0.27 gives one
            // reading and leaves 0.02 for the next window.
            dt -= 1.0f / updateRate;
        }
    }

    public static void SetCircuitRunTime(float t)
    {
        circuitRunTime = t;
    }

    public static void SetCircuitAnalyzeTime(float t)
    {
        circuitAnalyzeTime = t;
    }

    void OnGUI()
    {
        GUI.Label(new Rect(10, Screen.height - 280, 80, 20), "FPS " + fps.ToString("00"), style);
        GUI.Label(new Rect(10, Screen.height - 260, 200, 20), "Circuit run " + circuitRunTime.ToString("00"));
        GUI.Label(new Rect(10, Screen.height - 240, 200, 20), "Circuit analyze " + circuitAnalyzeTime.ToString("00"));
    }
}
