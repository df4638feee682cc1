/*
 * Adjusts this object's CanvasScaler once, on Awake, based on the screen's aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenScaler : MonoBehaviour {

    public ScreenScaler() {

    }

    private void Awake() {
        var canvasScaler = GetComponent<CanvasScaler>();
        float canvasRatio = canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y;
        float calibratedScreenRatio = (float)Screen.width / (float)Screen.height;

        // A screen narrower than the reference, e.g. 0.45 against 1080/1920 = 0.5625, matches
        // width; otherwise the inspector value stays.
        if (calibratedScreenRatio < canvasRatio) {
            canvasScaler.matchWidthOrHeight = 0f;
        }
    }
}
