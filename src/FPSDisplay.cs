/*
 * Shows a smoothed frame time and frame rate in the top-left corner, averaging frame times across
 * frames so the numbers do not flicker.
 */
using UnityEngine;
public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;

    void Update()
    {
        // Closes a tenth of the gap each frame: at an average of 0.020 s, a 0.030 s frame gives
        // 0.021 s.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);

        GUI.Label(rect, text, style);

        GUI.Label(new Rect(0.0f * Screen.width, 0.01f * Screen.height, 0.1f * Screen.width, 0.1f * Screen.height), text);
    }
}
