/*
 * When localization loading runs, this puts the value for LocalizationKey into this object's
 * TextMeshProUGUI, showing X for a null or empty value; if there is no such label, nothing
 * happens.
 */
using UnityEngine;
using TMPro;

public class LocalizationComponent : MonoBehaviour 
{
    public string LocalizationKey;

    void Start()
    {
        LocalizationManager.Instance.RegisterLoadLocalizationAction(() =>
        {
            TextMeshProUGUI label = GetComponent<TextMeshProUGUI>();
            if (label != null)
            {
                LocalizationManager.Instance.GetValueForKey(LocalizationKey, val =>
                {
                    label.text = string.IsNullOrEmpty (val) ? "X" : val;
                });
            }
        });
    }
}
