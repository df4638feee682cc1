/*
 * Shows a Dialogue System Lua variable as a number next to an icon. Init hides the object, writes
 * the current value and loads the background, circle and icon sprites. The object becomes visible,
 * if shouldShow is true, only once the icon has loaded. UpdateVariable rewrites the number and
 * pulses the circle when the shown text changes.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VariableComponent : MonoBehaviour
{
    //паттерны поиска ресурсов
    private const string backgroundPostfix = "backgroun_zmienna";
    private const string circlePostfix = "icon_background_zmienna";

    //компоненты компонента
    public Image background;
    public Image circle;

    //иконка компонента
    public Image icon;

    //текст компонента
    public TextMeshProUGUI text;
    private string variableName;

    //инициализация компонента
    public void Init(string variableName, bool shouldShow)
    {
        // The object stays hidden until the icon callback below sets it to shouldShow.
        gameObject.SetActive(false);
        this.variableName = variableName;
        text.text = DialogueLua.GetVariable(variableName).AsFloat.ToString();

        ResourceManager.Instance.LoadUIElements(backgroundPostfix, s => { background.sprite = s; });

        ResourceManager.Instance.LoadUIElements(circlePostfix, s => { circle.sprite = s; });

        // The icon key is the part after the first dot, so a name like Group.Coins loads Coins.
        // The name must contain a dot, or [1] throws.
        var callNameSplit = variableName.Split('.');
        ResourceManager.Instance.LoadVarImage(callNameSplit[1], s =>
        {
            icon.sprite = s;
            gameObject.SetActive(shouldShow);
        });
    }

    /// <summary>
    ///     Обновление числа
    /// </summary>
    public void UpdateVariable()
    {
        var oldValue = text.text;
        text.text = DialogueLua.GetVariable(variableName).AsFloat.ToString();
        // The comparison is on the formatted text, so only a change visible in ToString starts the
        // pulse.
        if (oldValue != text.text)
            StartCoroutine(UpdateAnimation());
    }

    //анимация комопнента переменных
    private IEnumerator UpdateAnimation()
    {
        // There are four pulses. Each grows to 1.2 in 0.3 s, then returns with BackOut in 0.35 s,
        // for about 2.6 s in total.
        for (var i = 0; i < 4; i++)
        {
            var rateInit = 10f / 3f;
            var ti = 0f;
            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                circle.gameObject.transform.localScale =
                    Tweener.Tween.Lerp(Vector3.one, new Vector3(1.2f, 1.2f), ti);
                yield return null;
            }

            rateInit = 10f / 3.5f;
            ti = 0f;
            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                circle.gameObject.transform.localScale =
                    Tweener.Tween.Lerp(new Vector3(1.2f, 1.2f), Vector3.one, ti, Tweener.Easing.BackOut);
                yield return null;
            }
        }
    }
}
