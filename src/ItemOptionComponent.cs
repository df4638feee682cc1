/*
 * Sets up one option of a radial menu: it loads a humor-based background sprite, records a
 * zero-based index and the click callback, rotates itself to its slot on the circle, and
 * counter-rotates the button so the button stays upright.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemOptionComponent : MonoBehaviour
{
    public Image itemImage;
    public GameObject buttonObject;
    private Action<int>ClickAction;
    public int index;
    const string backgroundPostfix = "background";       
    public GameObject Shadow;
    public void Init(float pos, float max, Action<int>onClick, bool isPremium, PixelCrushers.DialogueSystem.Humor background)
    {
        // Angry has no separate look and uses the Cheerful background sprite.
        if (background == PixelCrushers.DialogueSystem.Humor.Angry)
        {
           background = PixelCrushers.DialogueSystem.Humor.Cheerful;
        }
        ResourceManager.Instance.LoadUIElements(string.Format("{0}_{1}", background, backgroundPostfix), s =>
        {
                buttonObject.GetComponent<Image>().sprite = s;           
        });
        // pos is one-based, so pos 1 reports index 0 to the callback.
        index = (int)pos - 1;
        ClickAction = onClick;
        float angle = 0;
        // Adds 360/max once per slot. For example, pos 2 of max 4 gives 180, and the even-count
        // offset below turns that into 90.
        for (int i = 0; i < pos; i++)
        {
            angle = angle + (360 / max);
        }
        if (max%2 == 0)
        {
            angle -= 90f;
        }

        gameObject.transform.Rotate(new Vector3(0.0f, 0.0f, angle));
        buttonObject.transform.Rotate(new Vector3(0.0f, 0.0f, -angle));

        if (max >= 3)
        {
            buttonObject.transform.localScale = new Vector3(1f,1f);
        }
        if (max >= 5)
        {
            buttonObject.transform.localPosition = new Vector3 (255,0,0);
        }
    }

    public void OnClick()
    {
      ClickAction(index);  
    }

}
