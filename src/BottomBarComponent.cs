/*
 * Drives a bottom tab bar whose active and inactive icon lists are parallel, index for index.
 * ButtonClick shows only the chosen tab as active, and LoadUI swaps the inactive icons and the
 * background between light and dark sprite sets.
 */
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.AssetBundles;
using UnityEngine;
using UnityEngine.UI;

public class BottomBarComponent : MonoBehaviour
{
    public List<GameObject> activeIcons;
    public List<GameObject> inactiveIcons;

    public Image featuredIconInactive;
    public Image browseIconInactive;
    public Image myBooksIconInactive;
    public Image settingsIconInactive;
    public Image bottomBackground;

    /// <summary>
    /// Every pair is reset first, so only the chosen tab stays active; an index past the end of
    /// either list throws.
    /// </summary>
    public void ButtonClick(int index)
    {
        foreach (GameObject icon in activeIcons)
        {
            icon.SetActive(false);
        }
        foreach (GameObject icon in inactiveIcons)
        {
            icon.SetActive(true);
        }
        activeIcons[index].SetActive(true);
        inactiveIcons[index].SetActive(false);

    }

    public void LoadUI(bool isLight)
    {
        // The bottom background reuses the top bar sprite, and myBooksIconInactive loads the
        // friendsIconInactive sprite.
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.topBarBackground, isLight, (sprite) =>
        {
            bottomBackground.sprite = sprite;
        });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.featuredIconInactive, isLight, (sprite) =>
        {
            featuredIconInactive.sprite = sprite;
        });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.browseIconInactive, isLight, (sprite) =>
        {
            browseIconInactive.sprite = sprite;
        });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.friendsIconInactive, isLight, (sprite) =>
        {
            myBooksIconInactive.sprite = sprite;
        });
        ResourceManager.Instance.LoadUIMenu(UIMenuNames.optionIconInactive, isLight, (sprite) =>
        {
            settingsIconInactive.sprite = sprite;
        });
    }
}
