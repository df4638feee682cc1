/*
 * Shows the app version once in Awake. Every 0.1 s it shows a frame rate taken from the last
 * frame's delta time, or blank text when enableFPS is off. The most recent Awake sets Instance.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FPSComponent : MonoBehaviour
{
    public TextMeshProUGUI fpsout;
    public TextMeshProUGUI version;
    public bool enableFPS = true;

    public static FPSComponent Instance { get; private set; }

    void Awake()
    {
        Instance = this;

        version.text = Application.version;
    }

    IEnumerator Start()
    {
        while (true)
        {
            if (this.enabled)
            {
                // For example, deltaTime 0.016 gives 62.5, floored to "62fps".
                fpsout.text = enableFPS
                    ? string.Format("{0}fps", (Mathf.FloorToInt(1 / Time.deltaTime)).ToString())
                    : string.Empty;
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    public void FPSSwitch(bool enable)
    {
        enableFPS = enable;
    }
}
