/*
 * Applies light or dark theme colors and sprites to the options screen: back panels, main and
 * description labels, the version text, arrow and button sprites, and the scroll bar.
 */
using Assets._CrimeStories._Scripts.AssetBundles;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsUILoader : MonoBehaviour
{
    public List<Image> arrows;
    public List<TextMeshProUGUI> mainLabels;
    public List<TextMeshProUGUI> descLabels;
    public List<Image> buttons;
    public List<Image> backs;
    public Image scroll;
    public TextMeshProUGUI version;
    public void LoadUI(bool isLight)
    {
        Color buttonColor = Color.white;
        bool result = ColorUtility.TryParseHtmlString(isLight ? "#EBEDED" : "#191919", out buttonColor);
        foreach (var item in backs)
        {
            item.color = buttonColor;
        }

        foreach (var item in mainLabels)
        {
            result = ColorUtility.TryParseHtmlString(isLight ? "#F5A000" : "#FFFFFF", out buttonColor);
            item.color = buttonColor;
        }
        foreach (var item in descLabels)
        {
            result = ColorUtility.TryParseHtmlString(isLight ? "#29284E" : "#737373", out buttonColor);
            item.color = buttonColor;
        }
        // version takes the last parsed color, which is the description color only when descLabels
        // is non-empty. Otherwise it falls back to the main-label color, or to the back color if
        // mainLabels is also empty.
        version.color = buttonColor;
        foreach (var item in arrows)
        {
            // Each callback captures its own item, because C# gives every foreach iteration a
            // fresh variable.
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.iconDown, isLight, (sprite) =>
            {
                item.sprite = sprite;
            });
        }
        foreach (var item in buttons)
        {
            ResourceManager.Instance.LoadUIMenu(UIMenuNames.midButton, isLight, (sprite) =>
            {
                item.sprite = sprite;
            });
        }
        result = ColorUtility.TryParseHtmlString(isLight ? "#F5A000" : "#71226D", out buttonColor);
        scroll.color = buttonColor;
    }
}
