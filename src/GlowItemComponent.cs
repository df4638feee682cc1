/*
 * Makes a scene item collectable while it glows. StartGlow pulses the glow sprite's alpha. A click
 * during the glow records the item as collected in FlowManager's book, stores its ID in the
 * current dialogue's Lua variable and advances the dialogue, then a bounce plays before the item
 * hides. Items already collected hide themselves whenever they are enabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;

public class GlowItemComponent : MonoBehaviour
{
    private bool glowEnabled = false;

    public SpriteRenderer glowImage;

    [SerializeField] private string itemID = string.Empty;

    void Start()
    {
        // OnMouseDown fires only on objects with a collider, so a trigger box is added.
        gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        glowImage.color = new Color(1, 1, 1, 0);
        glowImage.material = new Material(Shader.Find("Sprites/Default"));
    }

    void Update()
    {
    }

    private void OnEnable()
    {
        if (glowImage != null)
        {
            glowImage.color = new Color(1, 1, 1, 0);
        }

        if (FlowManager.Instance.readedBook.CollectedItems.Any(x => x == itemID))
        {
            gameObject.SetActive(false);
        }
    }

    public void StartGlow()
    {
        glowEnabled = true;
        StartCoroutine(StartGlowAnimation());
    }

    public void StopGlow()
    {
        // The pulse loop checks the flag only between full pulses, so the current fade in and out
        // finishes before the glow returns to transparent.
        glowEnabled = false;
    }

    private void OnMouseDown()
    {
        // Clearing the flag first makes later clicks during the bounce do nothing, and it also
        // ends the glow loop.
        if (glowEnabled)
        {
            glowEnabled = false;
            StartCoroutine(HideAnimation());
        }
    }

    IEnumerator HideAnimation()
    {
        // The item is recorded and the dialogue advanced before the bounce plays, so the dialogue
        // moves on at once.
        FlowManager.Instance.readedBook.CollectedItems.Add(itemID);
        DialogueLua.SetVariable(FlowManager.Instance.currentDialogue.Value.VariableName, itemID);
        FlowManager.Instance.NextDialogue();
        // A rate of 10 / 2.25 ≈ 4.4 makes each half of a bounce last about 0.225 s, so the two
        // grow-and-shrink cycles take roughly 0.9 s.
        float rateInit = 10 / 2.25f;
        float ti = 0;
        Vector3 currentScale = gameObject.transform.localScale;
        for (int i = 0; i < 2; i++)
        {
            ti = 0;
            while (ti < 1)
            {
                ti += Time.deltaTime * rateInit;
                gameObject.transform.localScale =
                    Tweener.Tween.Lerp(currentScale, currentScale * 1.2f, ti);
                yield return null;
            }

            ti = 0;
            while (ti < 1)
            {
                ti += Time.deltaTime * rateInit;
                gameObject.transform.localScale =
                    Tweener.Tween.Lerp(currentScale * 1.2f, currentScale, ti);
                yield return null;
            }
        }

        gameObject.SetActive(false);
    }

    IEnumerator StartGlowAnimation()
    {
        // At rate 1 each fade takes about one second, so a full pulse lasts about two seconds.
        float rateInit = 1;
        float ti = 0;
        while (glowEnabled)
        {
            ti = 0;
            while (ti < 1)
            {
                ti += Time.deltaTime * rateInit;
                glowImage.color = new Color(1, 1, 1, Mathf.Lerp(0, 1, ti));
                yield return null;
            }

            ti = 0;
            while (ti < 1)
            {
                ti += Time.deltaTime * rateInit;
                glowImage.color = new Color(1, 1, 1, Mathf.Lerp(1, 0, ti));
                yield return null;
            }
        }

        glowImage.color = new Color(1, 1, 1, 0);
    }
}
