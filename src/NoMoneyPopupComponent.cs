/*
 * Popup for lacking diamonds; AddMoney grants 10, syncs and saves, then closes it.
 */
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NoMoneyPopupComponent : MonoBehaviour
{
    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void AddMoney()
    {
        ModelManager.Instance.AddDiamond(10);
        // Copied after the grant so Dialogue System Lua scripts read the new total before the game
        // is saved.
        DialogueLua.SetVariable("GlobalData.Diamonds", ModelManager.Instance.Model.Diamonds);
        ModelManager.Instance.SaveGame(false);
        gameObject.SetActive(false);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
