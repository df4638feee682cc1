using System.Linq;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Speech view of one slot: the speaker's portrait and name, and the line revealed by FadingText.
/// The next button gets its turn when the reveal ends.
/// </summary>
public class DialogueCharacterComponent : MonoBehaviour, IAnimateObject
{
    public Image Avatar;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Text;

    public void Init(Actor actor, Humor humor, Humor oldHumor, string text, bool sameCharacter, GameObject nextButton, bool shakeAvatar, bool shakeCloud, float timeInMs, bool shakeOnFinish, bool isChangingCharacterTypeInNarrative = false)
    {
        Show();
        // A new speaker takes the stage alone, so the other speech views leave it; this one is
        // queued first, so the hide queue never empties here.
        if (!sameCharacter)
        {
            foreach (var view in FlowManager.Instance.elementsToHide.OfType<DialogueCharacterComponent>().ToList())
            {
                if (view != this)
                {
                    view.Hide();
                }
            }
        }

        ReadedBook readedBook = FlowManager.Instance.readedBook;
        // A name chosen at runtime for this actor replaces the database name.
        var container = readedBook.ActorsNames.Where(x => x.TechnicalID == actor.TechnicalName).FirstOrDefault();
        Name.text = container != null ? container.CurrentName : actor.Name;

        // A customized actor shows its layer 1 look in the humor's pose; others their dialog image.
        var customization = readedBook.Actors.Where(x => x.TechnicalName == actor.TechnicalName).FirstOrDefault();
        if (customization != null)
        {
            ResourceManager.Instance.LoadCustomImage(actor.TechnicalName, customization.imageNameForLayer1, humor, s => { Avatar.sprite = s; });
        }
        else
        {
            ResourceManager.Instance.LoadDialogImage(actor.TechnicalName, humor.ToString(), s => { Avatar.sprite = s; });
        }

        Text.text = text;
        var fading = Text.GetComponent<FadingText>();
        fading.AfterAnimation = () => { nextButton.SetActive(true); };
        fading.RunAnimation();
    }

    public void Show()
    {
        if (!FlowManager.Instance.elementsToHide.Contains(this))
        {
            FlowManager.Instance.AddAnimationToQueQue(this);
        }
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        FlowManager.Instance.RemoveAnimationFromQueQue(this);
    }
}
