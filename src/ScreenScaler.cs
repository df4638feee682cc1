using UnityEngine;
using UnityEngine.UI;

public class ScreenScaler : MonoBehaviour {

    public ScreenScaler() {

    }

    private void Awake() {
        var scaleFactor = GetComponent<CanvasScaler>();
        float canvasRatio = scaleFactor.referenceResolution.x / scaleFactor.referenceResolution.y;
        float calibratedScreenRatio = (float)Screen.width / (float)Screen.height;

        // When the screen is narrower than the reference aspect, the canvas matches width so
        // content stays inside the screen; otherwise the inspector value is kept.
        if (calibratedScreenRatio < canvasRatio) {
            scaleFactor.matchWidthOrHeight = 0f;
        }
    }
}
