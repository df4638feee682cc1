/*
 * Sets the grid's left padding once on wake, taking it from the aspectRatios entry whose
 * width/height ratio is nearest the main camera's aspect.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class AdjustPaddingToAspectRatio : MonoBehaviour
{
    [SerializeField]
    private GridLayoutGroup grid = null;

    [SerializeField]
    public List<SizeForAspectRatio> aspectRatios = null;


    private void Awake() {
        var aspectRatio = Camera.main.aspect;
        Debug.Log(aspectRatio);
        // Ties keep the later entry; aspect 1.78 against 16/9 and 4/3 picks 16/9.
        var newPadding = aspectRatios.Aggregate((x, y) => Mathf.Abs((x.AspectRatioW / x.AspectRatioH) - aspectRatio) < Mathf.Abs((y.AspectRatioW / y.AspectRatioH) - aspectRatio) ? x : y).padding;
        Debug.Log(newPadding);
        grid.padding.left = newPadding;
    }
}
[System.Serializable]
public class SizeForAspectRatio
{
    public float AspectRatioW;
    public float AspectRatioH;
    public int padding;
}
