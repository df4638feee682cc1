using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

/// <summary>
/// class - создание кредитов
/// </summary>
public class CreditsComponent : MonoBehaviour {

	public TextMeshProUGUI authors = null;
	public ScrollRect scroll = null;

	/// <summary>
	/// unity - когда включен скрипт
	/// </summary>
	public void OnEnable()
	{
		Show();
	}

	/// <summary>
	/// Показать окно с кредитами
	/// </summary>
	public void Show()
	{
		LocalizationManager.Instance.GetValueForKey("authorsForCredits", val => { authors.text = val; });

		// Requires a CanvasGroup on this object.
		GetComponent<CanvasGroup>().alpha = 1;
		// In ScrollRect, vertical normalized position 1 is the top, so reopening always starts the
		// list from the first author.
		scroll.verticalNormalizedPosition = 1;
	}

	public void Hide()
	{	
	}
}
