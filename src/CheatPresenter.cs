using Assets._CrimeStories._Scripts.Managers;
using PixelCrushers.DialogueSystem;
using SuperBlur;
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class CheatPresenter : MonoBehaviour
{
    public GameObject Console;
    public TMP_InputField inputForSave;
    public GameObject SavesContainer;
    public GameObject SavePrefab;
    public TextMeshProUGUI infoLabel;
    public Slider skipSlider;
    public TextMeshProUGUI skipLabel;
    public TMP_InputField interpolation;
    public TMP_InputField downsample;
    public TMP_InputField iterations;
    public Toggle gammaToggle;
    public Toggle blurToggle;

    private readonly List<IDisposable> binds = new List<IDisposable>();

    protected void Awake()
    {
        Destroy(gameObject);
    }

    protected virtual void OnDestroy()
    {
        Unbind();
    }

    private void Bind()
    {
        binds.Add(InitGameBehaviour.AllManagersInitialized
            .Where((a) => a == true)
            .Subscribe((_) =>
            {
                Register();
            }));
    }

    private void Unbind()
    {
        for (int i = binds.Count - 1; i >= 0; i--)
        {
            binds[i].Dispose();
            binds.RemoveAt(i);
        }
    }
    private void Update()
    {
        if (!Console.gameObject.activeInHierarchy)
        {
            if (Input.GetKeyDown(KeyCode.C) || Input.touchCount == 3)
            {
                ShowConsole();
            }
        }
        else
        {
            if (Input.GetKeyDown(KeyCode.C))
            {
                TurnOff();
            }
        }
    }

    public void ShowConsole()
    {
        SetMessage($"Hello in cheat machine!");
        CreateSavesInContainer();
        Console.SetActive(true);
    }

    public void TurnOff()
    {
        Console.SetActive(false);
    }

    private void Register()
    {
        CheatManager.Instance.Presenter = this;
    }

    public void Save()
    {
        string name = inputForSave.text;
        if (string.IsNullOrEmpty(name)) name = "temp_save";
        CheatManager.Instance.CreateNewSave(name);
        CreateSavesInContainer();
    }

    public void CreateSavesInContainer()
    {
        foreach (Transform child in SavesContainer.transform)
        {
            Destroy(child.gameObject);
        }

        if (ModelManager.Instance.Saves != null)
        {
            foreach (var save in ModelManager.Instance.Saves)
            {
                SaveDebugComponent saveComp = Instantiate(SavePrefab, SavesContainer.transform).GetComponent<SaveDebugComponent>();
                saveComp.Init(save);
            }
        }
    }

    public void SetMessage(string message)
    {
        infoLabel.text = message;
    }

    public void SetNextScene()
    {
        CheatManager.Instance.SetNextScene();
    }

    public void SetPreviousScene()
    {
        CheatManager.Instance.SetPreviousScene();
    }

    public void ChangeDiamonds(int amount)
    {
        CheatManager.Instance.ChangeDiamonds(amount);
    }

    public void ChangeTickets(int amount)
    {
        CheatManager.Instance.ChangeTickets(amount);
    }

    public void AlwaysDownloadBundle(bool alwaysDownload)
    {
        AssetBundleManager.instance.AlwaysBundleDownload = alwaysDownload;
    }

    public void OnSkipTypeChange()
    {
        CheatManager.Instance.SetSkipMode((int)skipSlider.value);

        switch ((int)skipSlider.value)
        {
            case 4:
                skipLabel.text = "Chapter skipping (random choices).";
                break;
            case 3:
                skipLabel.text = "Skip to choice (without scene changes).";
                break;
            case 2:
                skipLabel.text = "Skip to choice.";
                break;
            case 1:
                skipLabel.text = "Fast dialogues.";
                break;
            case 0:
                skipLabel.text = "No skipping";
                break;
        }
    }

    public void OpenAd()
    {
        CheatManager.Instance.OpenAd();
    }

    public void MoveSceneLeft()
    {
        CheatManager.Instance.MoveScene(Directions.Left, Directions.Right);
    }

    public void MoveSceneRigth()
    {
        CheatManager.Instance.MoveScene(Directions.Right, Directions.Left);
    }

    public void SetBluesize(int size)
    {
        if (size == 0)
        {
            MainCameraManager.Instance.superBlurFast.kernelSize = BlurKernelSize.Small;
        }
        if (size == 1)
        {
            MainCameraManager.Instance.superBlurFast.kernelSize = BlurKernelSize.Medium;
        }
        if (size == 2)
        {
            MainCameraManager.Instance.superBlurFast.kernelSize = BlurKernelSize.Big;
        }
    }
    public void SetBlurInterplation()
    {
        string strInput = interpolation.text;
        float input = 0;
        float.TryParse(strInput, out input);
        if (input > 1000)
        {
            input = 1000;
        }
        MainCameraManager.Instance.superBlurFast.interpolation = input / 1000;
    }
    public void SetBlurDownsample()
    {
        string strInput = downsample.text;
        int input = 0;
        int.TryParse(strInput, out input);
        if (input > 4)
        {
            input = 4;
        }
        MainCameraManager.Instance.superBlurFast.downsample = input;
    }
    public void SetBlurIterations()
    {
        string strInput = iterations.text;
        int input = 0;
        int.TryParse(strInput, out input);
        if (input > 8)
        {
            input = 8;
        }
        MainCameraManager.Instance.superBlurFast.iterations = input;
    }
    public void ToggleGamma()
    {
        MainCameraManager.Instance.superBlurFast.gammaCorrection = gammaToggle.isOn;
    }
    public void ToggleBlur()
    {
        MainCameraManager.Instance.superBlurFast.enabled = blurToggle.isOn;
    }
}
