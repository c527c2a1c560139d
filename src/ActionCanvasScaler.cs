using UnityEngine;
using UnityEngine.UI;

// Used to scale the UI canvas for different device resolutions
public class ActionCanvasScaler : MonoBehaviour {

    // Reference to the canvas scaler for the UI canvas
    public CanvasScaler canvasScaler;

    // Width and height of the UI
    public int refHeight = 750;
    public int refWidth = 750;

    void Start () {
        // Scales by the shorter side so 750 reference units fit it. Example: 1080 by 1920 portrait
        // gives 1080 / 750 = 1.44.
        if (Screen.height > Screen.width) {

            canvasScaler.scaleFactor = Screen.width * 1.0f / refWidth;

        } else {

            canvasScaler.scaleFactor = Screen.height * 1.0f / refHeight;

        }
	}

    // Updates the scale size based on the device resolution and height / width ratio
    void Update() {
        // Checked each frame so rotation and window resizes take effect.
        if (Screen.height > Screen.width) {

            canvasScaler.scaleFactor = Screen.width * 1.0f / refWidth;

        } else {

            canvasScaler.scaleFactor = Screen.height * 1.0f / refHeight;

        }
    }
}
