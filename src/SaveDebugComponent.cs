/*
 * Debug row for one named save: it shows the name and forwards load or delete requests for that
 * save to CheatManager.
 */
using UnityEngine;
using TMPro;

public class SaveDebugComponent : MonoBehaviour
{
    public TextMeshProUGUI label;
    private string saveName;

    public void Init(string save)
    {
        saveName = save;
        label.text = save;
    }

    public void Load()
    {
        CheatManager.Instance.LoadSave(saveName);
    }

    public void Delete()
    {
        CheatManager.Instance.DeleteSave(saveName);
    }
}
