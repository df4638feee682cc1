/*
 * Shows a short approve/disapprove banner. Show picks an icon sprite, sets the text, activates the
 * canvas group and starts a coroutine that raises the banner in three equal phases: fade in, hold,
 * fade out. When the last phase ends, the banner is deactivated and
 * FlowManager.Instance.showApprovedIcon is cleared.
 */
using System.Collections;
using TMPro;
using Tweener;
using UnityEngine;
using UnityEngine.UI;

public class ApprovedAnimationComponent : MonoBehaviour
{
    private const string approveIconName = "approve_icon";
    private const string disapproveIconName = "disapprove_icon";
    private Vector3 startPosition;
    public CanvasGroup ApproveCanvas;
    public Image approveIcon;
    public TextMeshProUGUI approveText;
    public Canvas screenSize;
    
    public void Show(bool approve, string text, string imageName)
    {
        // An empty name, or one containing this literal, falls back to approve_icon or
        // disapprove_icon, chosen by the approve flag; the sprite is assigned whenever the loader
        // invokes its callback.
        if (!string.IsNullOrEmpty(imageName) && !imageName.Contains("0x0000000000000000"))
        {
            ResourceManager.Instance.LoadVarImage(imageName, (sr) =>
            {
                approveIcon.sprite = sr;
            });
        } else
        {
            ResourceManager.Instance.LoadUIElements(approve ? approveIconName : disapproveIconName, (sr) =>
            {
                approveIcon.sprite = sr;
            });
        } 

        ApproveCanvas.gameObject.SetActive(true);
        approveText.text = text;
        StartCoroutine(ApprovedAnimation());
    }

    private IEnumerator ApprovedAnimation()
    {
        float rateInit = 3.333333333f;
        float ti = 0;
        // Each phase moves the banner up by a tenth of the canvas height in world units, e.g. a
        // 1920-high canvas at scale 0.5 gives step 96, so the banner ends 288 above its start.
        float step = (screenSize.transform as RectTransform).rect.height * 0.1f * screenSize.transform.localScale.y;
        // Cached on the first run only, so a later Show starts from the original spot rather than
        // the +3 step position where the previous run ended.
        if(startPosition == Vector3.zero)
        {
            startPosition = ApproveCanvas.transform.position;
        }
        // At rate 2 each phase lasts about half a second, so the whole animation takes about 1.5
        // seconds.
        rateInit = 2;
        ti = 0;
        while(ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            ApproveCanvas.transform.position = Tween.Lerp(startPosition, new Vector3(startPosition.x, startPosition.y + step), ti);
            ApproveCanvas.alpha = Mathf.Lerp(0, 1, ti);
            yield return null;
        }
        rateInit = 2;
        ti = 0;
        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            ApproveCanvas.transform.position = Tween.Lerp(new Vector3(startPosition.x, startPosition.y + step), new Vector3(startPosition.x, startPosition.y + 2*step), ti);
            yield return null;
        }
        rateInit = 2;
        ti = 0;
        while (ti < 1)
        {
            ti += Time.deltaTime * rateInit;
            ApproveCanvas.transform.position = Tween.Lerp(new Vector3(startPosition.x, startPosition.y + 2*step), new Vector3(startPosition.x, startPosition.y + 3*step), ti);
            ApproveCanvas.alpha = Mathf.Lerp(1, 0, ti);
            yield return null;
        }
        ApproveCanvas.gameObject.SetActive(false);
        FlowManager.Instance.showApprovedIcon = false;
    }
}
