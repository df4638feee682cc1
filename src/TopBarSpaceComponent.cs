/*
 * Sets this RectTransform's height to the part of the screen outside the safe area, scaled by the
 * height of transformForHeight.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopBarSpaceComponent : MonoBehaviour
{
    public RectTransform transformForHeight;

    //offset для ui сверху
    private void Start()
    {
        var height = transformForHeight.rect.height;
        // Example: with a 2400 px screen, a reference height of 1200 and a 2300 px safe area, the
        // multiplier is 4 and the offset is 100/4 = 25.
        var scaleMultiplier = Screen.height / height * 2;
        var calculatedOffset = (Screen.height - Screen.safeArea.height) / scaleMultiplier;

        if (calculatedOffset < 0) calculatedOffset = 0;

        (gameObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
            calculatedOffset);
    }
}
