/*
 * Keeps one scene-wide camera component that fades a blur effect by animating its interpolation
 * between 0 and 0.5. Awake leaves the blur disabled with fixed quality settings. ToggleBlur
 * returns a coroutine that the caller must run before anything changes.
 */
using System.Collections;
using UnityEngine;

public class MainCameraManager : MonoBehaviour {

  public static MainCameraManager Instance;
  
  [SerializeField] public SuperBlur.SuperBlurFast superBlurFast;
	
  private void Awake()
  {
    if (Instance == null)
    {
      Instance = this;
    }
    else
    {
      // Removes only this component, not its GameObject, and the blur setup below still runs.
      Destroy(this);
    }
    
    superBlurFast.enabled = false;
    
    this.superBlurFast.downsample = 1;
    this.superBlurFast.iterations = 2;
    this.superBlurFast.interpolation = 0f;
  }
  
  public IEnumerator ToggleBlur(bool toggle, float time)
  {
    if (toggle)
      return this.TurnOnBlur(time);

    return this.TurnOffBlur(time);
  }
  
  private IEnumerator TurnOnBlur(float time)
  {
    if (time == 0)
    {
      this.superBlurFast.interpolation = 0.5f;
      this.superBlurFast.enabled = true;
    }
    else
    {
      // For time = 0.5 the rate is 2, so at 60 frames per second ti reaches 1 after about 30
      // frames. Lerp clamps ti, so the last frame lands exactly on 0.5.
      float rateInit = 1f / time;

      float ti = 0f;

      this.superBlurFast.interpolation = 0;
      this.superBlurFast.enabled = true;
      while (ti < 1)
      {
        ti += Time.deltaTime * rateInit;
        this.superBlurFast.interpolation = Mathf.Lerp(0f, 0.5f, ti);
        yield return null;
      }
    }
  }
  
  private IEnumerator TurnOffBlur(float time)
  {
    if (time == 0)
    {
      this.superBlurFast.interpolation = 0f;
      this.superBlurFast.enabled = false;
    }
    else
    {
      float rateInit = 1f / time;

      float ti = 0f;

      while (ti < 1)
      {
        ti += Time.deltaTime * rateInit;
        this.superBlurFast.interpolation = Mathf.Lerp(0.5f, 0f, ti);
        yield return null;
      }

      this.superBlurFast.interpolation = 0f;

      this.superBlurFast.enabled = false;
    }
  }
}
