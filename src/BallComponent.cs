/*
 * A ball indicator made of an empty outline and a fill overlay; Create loads both sprites, then
 * Activate and TurnOff show or hide only the fill.
 */
using Assets._CrimeStories._Scripts.AssetBundles;
using UnityEngine;
using UnityEngine.UI;

public class BallComponent : MonoBehaviour
{
    private const string emptyPostfix = "circle";
    private const string fillPostfix = "circle_white";
    public Image emptyBall;
    public Image fill;

    /// <summary>
    /// The Images get their sprites only in these loader callbacks, so call this before showing the
    /// ball.
    /// </summary>
    public void Create()
    {
        ResourceManager.Instance.LoadUIElements(emptyPostfix, (sprite) =>
        {
            emptyBall.sprite = sprite;
        });
        ResourceManager.Instance.LoadUIElements(fillPostfix, (sprite) =>
        {
            fill.sprite = sprite;
        });
        
    }

    public void Activate()
    {
        fill.gameObject.SetActive(true);
    }

    public void TurnOff()
    {
        fill.gameObject.SetActive(false);
    }
}
