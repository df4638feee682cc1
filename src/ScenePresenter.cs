/*
 * Drives the story background: it loads scene bundles under a panning container, fades them in and
 * out through a full-screen mask sprite, tints them through a shared material, toggles camera
 * blur, and plays audio, particles and feedback animations when dialogue actions fire. Once all
 * managers report initialized, RegisterFunctions hooks the handlers into FlowManager. Most
 * handlers read FlowManager.Instance.currentDialogue.Value and copy what they change into
 * readedBook, so LoadSavedEnviroment can rebuild the same look later. Scene swaps are deferred: a
 * handler adds a callback to AfterHideAction and then calls RunHideAnimation. Many coroutines
 * finish by calling NextDialogue to advance the story.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._CrimeStories._Scripts.AssetBundles;
using PixelCrushers.DialogueSystem;
using Tweener;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using ManagerBase = Assets._CrimeStories._Scripts.ManagerBase;

/// <summary>
/// Handles the cheat scene-change and move callbacks and the premium and flash particle switches.
/// It also adds itself as an event observer when ManagerBase raises OnPreInit.
/// </summary>
public class ScenePresenter : MonoBehaviour,
    CheatManager.IOnChangeScene,
    CheatManager.IOnMoveScene,
    FlowManager.IOnPremiumParticlesEnabled,
    FlowManager.IOnFlashParticlesEnabled,
    IEventObserver
{
    /// <summary>
    /// The mask's alpha is always the inverse of Alpha, so it fully covers the scene when Alpha is
    /// 0. Its sprite is swapped for a captured frame while a blended scene change runs.
    /// </summary>
    [SerializeField]
    private SpriteRenderer fadeMask;

    /// <summary>
    /// Container that is panned horizontally. New scene bundles are instantiated as its children
    /// and scaled to its rect height.
    /// </summary>
    public RectTransform scene;
    public Image background;
    /// <summary>
    /// One sixteenth of this rect's width is the step used for speaker offsets and edge margins
    /// when positioning the scene.
    /// </summary>
    public RectTransform canvasGroup;
    public AspectRatioFitter aspectRatioFitter;
    public GameObject particleContainer;

    public GameObject premiumParticles;
    public GameObject flashParticles;
    public GameObject approveAnimation;
    public GameObject disapproveAnimation;
    public GameObject premiumAnimation;

    public GameObject confettiParticle;
    /// <summary>
    /// Renders into the texture created in Start. It stays inactive except while RTImage captures a
    /// frame.
    /// </summary>
    public Camera renderCamera;
    public CanvasGroup uiCanvas;

    public PressButton rightArrow;
    public PressButton leftArrow;
    public SceneBundle wardrobe;

    /// <summary>
    /// Shared material given to scene sprites. "_Color" holds the tint and "_EffectAmount" blends
    /// it in from 0 (off) to 1 (full).
    /// </summary>
    public Material saturationMaterial;

    /// <summary>
    /// Subscriptions disposed in OnDestroy through Unbind.
    /// </summary>
    private readonly List<IDisposable> binds = new List<IDisposable>();

    /// <summary>
    /// Scene position saved when arrow or item browsing starts, so BackToPreviousStateAnimation can
    /// pan back to it afterwards.
    /// </summary>
    private Vector3 actualScenePosition;

    /// <summary>
    /// Particles currently spawned, keyed by the dialogue's particle id. RunParticle uses presence
    /// in this map to toggle a particle off.
    /// </summary>
    private Dictionary<string, GameObject> particles = new Dictionary<string, GameObject>();
    /// <summary>
    /// Fade duration in seconds for ShowSceneAnimation. ChangeBackgroundColorAndSpeed overrides it
    /// from a positive TimeInMS, and going back to the shop resets it to 1.
    /// </summary>
    private float hideTime = 1f;
    private SceneBundle SceneBundle { get; set; }
    /// <summary>
    /// Scene visibility from 0 (masked) to 1 (shown). It starts at 0, so the mask covers everything
    /// until a scene fades in.
    /// </summary>
    private float Alpha { get; set; }
    private float NAlpha => 1f - Alpha;
    /// <summary>
    /// Kept so that a new tint or blur transition can stop the previous one first, and two never
    /// fight over the material or camera.
    /// </summary>
    private Coroutine satCoroutine;
    private Coroutine blurCoroutine;

    /// <summary>
    /// Subscribes to OnPreInit here, ahead of manager initialization, so the observer registration
    /// is not missed. Handler registration waits for the initialized signal in Bind.
    /// </summary>
    protected void Awake()
    {
        ManagerBase.OnPreInit += ManagerBase_OnPreInit;
        Alpha = 0f;
        Bind();
    }
    
    /// <summary>
    /// The old target texture is released before it is replaced with a screen-sized one that has a
    /// 24-bit depth buffer. The camera is then disabled so it renders only on demand.
    /// </summary>
    protected void Start()
    {
        SetMaskScale();
        if (renderCamera.targetTexture != null)
        {
            renderCamera.targetTexture.Release();
        }
        renderCamera.targetTexture = new RenderTexture(Screen.width, Screen.height, 24);
        renderCamera.gameObject.SetActive(false);
        // Arrow presses pan the scene through MoveRightButton and MoveLeftButton.
        rightArrow.OnPress = MoveRightButton;
        leftArrow.OnPress = MoveLeftButton;
    }

    void ManagerBase_OnPreInit(Action<IEventObserver> addEventObserver, Action<IMethodObserver> addMethodObserver)
    {
        addEventObserver(this);
    }

    protected virtual void OnDestroy()
    {
        Unbind();
    }

    /// <summary>
    /// Where(a =&gt; a) drops false values, so RegisterFunctions runs only when
    /// AllManagersInitialized emits true.
    /// </summary>
    private void Bind()
    {
        binds.Add(InitGameBehaviour.AllManagersInitialized
            .Where(a => a)
            .Subscribe(_ =>
            {
                RegisterFunctions();
            }));
    }

    /// <summary>
    /// Iterating backwards lets RemoveAt run without shifting the items not yet visited. The
    /// FlowManager unsubscribe is skipped when its instance is null.
    /// </summary>
    private void Unbind()
    {
        for (var i = binds.Count - 1; i >= 0; i--)
        {
            binds[i].Dispose();
            binds.RemoveAt(i);
        }
        if (FlowManager.Instance != null)
        {
            FlowManager.Instance.BackToShopAction -= BackToMenu;
            FlowManager.Instance.ShowWardrobeAction -= WardrobeAction;
        }
    }

    /// <summary>
    /// Maps dialogue action keys to handlers. Five keys share MoveSceneToActor and two share
    /// PremiumAnimation.
    /// </summary>
    private void RegisterFunctions()
    {
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_SCENE, ChangeScene);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_Animation, AnimateScene);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_ParticleBackground, RunParticle);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_AudioScene, PlayAudio);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_EndScene, HideScene);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_Actor1Focus, MoveSceneToActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_Actor2Focus, MoveSceneToActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_PhoneText, MoveSceneToActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_NoFocus, MoveSceneToActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_PhoneIndicator, MoveSceneToActor);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_SceneTremble, ShakeScene);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_CorrectAnswer, ApproveAnimation);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_ArrowScene, ShowSceneWithArrows);

        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_SaturateBackground, SaturateBackground);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_ShowItemScene, ShowSceneWithItems);

        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_PREMIUMOFFER, PremiumAnimation);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_PremiumEnd, PremiumAnimation);

        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_ConfettiParticle, ShowConfetti);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_BlurScene, BlurBackground);
        FlowManager.Instance.RegisterAction(ArticyFunction.ANIMBLE_ModifyBackground, ModifyBackground);

        // Assigned rather than added, so this handler replaces any previously set restore
        // delegate.
        FlowManager.Instance.LoadSavedEnviroment = LoadSavedEnviroment;

        FlowManager.Instance.BackToShopAction += BackToMenu;
        FlowManager.Instance.ShowWardrobeAction += WardrobeAction;
    }

    /// <summary>
    /// Runs blur first, then tint with nextScene true, so the tint coroutine is what advances the
    /// dialogue.
    /// </summary>
    private void ModifyBackground()
    {
        BlurBackground();
        SaturateBackground(true);
    }

    /// <summary>
    /// Returns early when the saved blur flag already matches the request, so repeating the same
    /// toggle never restarts the transition. The flag is saved before the coroutine starts, and the
    /// duration comes from SaturateTimeInMS (for example, 500 gives 0.5 s).
    /// </summary>
    private void BlurBackground()
    {
        var currentDialogue = FlowManager.Instance.currentDialogue.Value;
        var blur = FlowManager.Instance.readedBook.blur;
        if (blur == currentDialogue.BlurBackgroundToggle)
        {
            return;
        }
        FlowManager.Instance.readedBook.blur = currentDialogue.BlurBackgroundToggle;

        var time = currentDialogue.SaturateTimeInMS / 1000f;

        if (this.blurCoroutine != null)
        {
            StopCoroutine(blurCoroutine);
        }

        if (currentDialogue.BlurBackgroundToggle)
        {
            this.blurCoroutine = StartCoroutine(MainCameraManager.Instance.ToggleBlur(true, time));
        }
        else
        {
            this.blurCoroutine = StartCoroutine(MainCameraManager.Instance.ToggleBlur(false, time));
        }
    }

    private void SaturateBackground()
    {
        SaturateBackground(true);
    }

    /// <summary>
    /// The colour string is saved even when empty, so a restore knows whether any tint was active.
    /// An empty colour fades the tint out, and any other colour fades it in.
    /// </summary>
    private void SaturateBackground(bool nextScene = true)
    {
        var currentDialogue = FlowManager.Instance.currentDialogue.Value;
        var actualColor = Color.white;
        FlowManager.Instance.readedBook.ActualSceneColor = currentDialogue.SaturateColor;

        // Converts milliseconds to seconds, for example 1500 to 1.5.
        var time = currentDialogue.SaturateTimeInMS / 1000f;

        if (this.satCoroutine != null)
        {
            StopCoroutine(this.satCoroutine);
        }

        if (!string.IsNullOrEmpty(currentDialogue.SaturateColor))
        {
            Debug.Log("Saturation color: " + currentDialogue.SaturateColor);
            ColorUtility.TryParseHtmlString(currentDialogue.SaturateColor, out actualColor);
            this.satCoroutine = StartCoroutine(this.SaturateCoroutine(actualColor, time, nextScene));
        }
        else
        {
            this.satCoroutine = StartCoroutine(this.TurnOffSaturation(time, nextScene));
        }

    }

    /// <summary>
    /// Always lerps the effect from 1 down to 0, whatever the current value, at 1/time per second.
    /// With time 2 at 60 fps, each frame adds about 0.0083, so the fade takes about 120 frames.
    /// </summary>
    private IEnumerator TurnOffSaturation(float time, bool nextScene = true)
    {
        var rateInit = 1 / time;
        var ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            this.saturationMaterial.SetFloat("_EffectAmount", Mathf.Lerp(1f, 0f, ti));
            yield return null;
        }
        saturationMaterial.SetFloat("_EffectAmount", 0);
        if (nextScene)
        {
            FlowManager.Instance.NextDialogue(null);
        }
    }

    /// <summary>
    /// The colour is set immediately. If the tint is already mostly on (above 0.5), the effect
    /// first fades 1 to 0 and then 0 to 1, so the whole change takes about twice the given time.
    /// Mathf.Lerp clamps its factor, so the last frame lands exactly on 1.
    /// </summary>
    private IEnumerator SaturateCoroutine(Color color, float time, bool nextScene = true)
    {
        var rateInit = 1 / time;
        var ti = 0f;

        Debug.Log("Saturation color: " + color);

        this.saturationMaterial.SetColor("_Color", color);
        if (saturationMaterial.GetFloat("_EffectAmount") > 0.5)
        {
            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                this.saturationMaterial.SetFloat("_EffectAmount", Mathf.Lerp(1f, 0f, ti));
                yield return null;
            }

            ti = 0;
        }

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            this.saturationMaterial.SetFloat("_EffectAmount", Mathf.Lerp(0f, 1f, ti));
            yield return null;
        }
        if (nextScene)
        {
            FlowManager.Instance.NextDialogue(null);
        }
    }

    /// <summary>
    /// Deferred: the arrow view starts only after the hide animation has finished.
    /// </summary>
    private void ShowSceneWithArrows()
    {
        FlowManager.Instance.AfterHideAction += ShowSceneWithArrowsAfterHide;
    }

    /// <summary>
    /// Saves the current position for the return pan and shows the arrow UI. It then queues a
    /// helper that carries this presenter; BackToPreviousState receives that helper and removes it
    /// from the queue when the return pan ends.
    /// </summary>
    private void ShowSceneWithArrowsAfterHide()
    {
        Debug.Log("Show scene for arrow XXXXXXXXXX");

        actualScenePosition = scene.transform.localPosition;

        this.uiCanvas.gameObject.SetActive(true);

        var helper = new BackToPreviousPositionSceneHelper(this);
        FlowManager.Instance.AddAnimationToQueQue(helper);
    }

    private void ShowSceneWithItems()
    {
        FlowManager.Instance.AfterHideAction += ShowSceneWithItemsAfterHide;
    }

    /// <summary>
    /// Same as the arrow view, but also makes every item in the scene glow once a scene bundle
    /// exists.
    /// </summary>
    private void ShowSceneWithItemsAfterHide()
    {
        actualScenePosition = scene.transform.localPosition;

        this.uiCanvas.gameObject.SetActive(true);

        var helper = new BackToPreviousPositionSceneHelper(this);
        FlowManager.Instance.AddAnimationToQueQue(helper);
        StartCoroutine(WaitForSceneAndGlowItems());
    }

    /// <summary>
    /// Waits one frame at a time because SceneBundle may still be null while a new scene is
    /// loading.
    /// </summary>
    private IEnumerator WaitForSceneAndGlowItems()
    {
        while (SceneBundle == null)
        {
            yield return null;
        }

        SceneBundle.GlowAllItems();
    }

    private void ShowConfetti()
    {
        this.confettiParticle.GetComponent<ParticleSystem>().Play();
    }

    /// <summary>
    /// Both animations are deactivated first, so the chosen one is activated afresh. The scale
    /// stretches the animation to the canvas; for example, a 1080x1920 canvas and a 540x960
    /// animation give a scale of (2, 2). Both animations use the approve animation's rect. A
    /// RewardValue of 0 or less shows the disapprove animation, and nothing shows when
    /// ShowApproveParticle is false.
    /// </summary>
    private void ApproveAnimation()
    {
        approveAnimation.SetActive(false);
        disapproveAnimation.SetActive(false);
        var heightConstant = canvasGroup.rect.height / (approveAnimation.transform as RectTransform).rect.height;
        var widthConstant = canvasGroup.rect.width / (approveAnimation.transform as RectTransform).rect.width;

        approveAnimation.transform.localScale = new Vector2(widthConstant, heightConstant);
        disapproveAnimation.transform.localScale = new Vector2(widthConstant, heightConstant);

        var currentDialogue = FlowManager.Instance.currentDialogue.Value;
        var rewardValue = currentDialogue.RewardValue;
        if (currentDialogue.ShowApproveParticle)
        {
            if (rewardValue > 0)
            {
                approveAnimation.SetActive(true);
            }
            else
            {
                disapproveAnimation.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Same canvas-stretch scaling as ApproveAnimation, and it is gated by the same
    /// ShowApproveParticle flag.
    /// </summary>
    private void PremiumAnimation()
    {
        premiumAnimation.SetActive(false);
        var heightConstant = canvasGroup.rect.height / (premiumAnimation.transform as RectTransform).rect.height;
        var widthConstant = canvasGroup.rect.width / (premiumAnimation.transform as RectTransform).rect.width;

        premiumAnimation.transform.localScale = new Vector2(widthConstant, heightConstant);

        var currentDialogue = FlowManager.Instance.currentDialogue.Value;
        if (currentDialogue.ShowApproveParticle)
        {
            premiumAnimation.SetActive(true);
        }
    }

    /// <summary>
    /// ReadPixels reads from RenderTexture.active, so the camera's target is made active for the
    /// read and the previous target is restored afterwards. The camera is left enabled, and the
    /// caller owns the returned texture.
    /// </summary>
    private Texture2D RTImage()
    {
        var camera = this.renderCamera;
        this.renderCamera.gameObject.SetActive(true);
        var oldActive = RenderTexture.active;
        RenderTexture.active = camera.targetTexture;

        camera.Render();

        var image = new Texture2D(camera.targetTexture.width, camera.targetTexture.height);
        image.ReadPixels(new Rect(0, 0, camera.targetTexture.width, camera.targetTexture.height), 0, 0);
        image.Apply();
        RenderTexture.active = oldActive;

        return image;
    }

    /// <summary>
    /// Uniform scale that makes the sprite's height match the scene rect. For example, a 1920 rect
    /// and a 19.2-unit sprite give 100.
    /// </summary>
    private void SetMaskScale()
    {
        var screenHeight = scene.rect.height;
        var spriteHeight = fadeMask.sprite.bounds.size.y;
        var fitConstant = screenHeight / spriteHeight;
        fadeMask.transform.localScale = new Vector2(fitConstant, fitConstant);
    }

    /// <summary>
    /// The mask alpha is the inverse of the value given: SetAlpha(0.25) makes the mask 0.75 opaque.
    /// </summary>
    private void SetAlpha(float alpha)
    {
        Alpha = alpha;
        var color = fadeMask.color;
        color.a = NAlpha;
        fadeMask.color = color;
    }

    /// <summary>
    /// The SoundEffect flag decides which pair of readedBook fields record the url and loop
    /// setting. An empty url, or one containing the marker string, stops that channel and clears
    /// the saved url. The dialogue advances right away, without waiting for the clip to load.
    /// </summary>
    private void PlayAudio()
    {
        var url = FlowManager.Instance.currentDialogue.Value.Audio;
        var loop = FlowManager.Instance.currentDialogue.Value.LoopAudio;
        var fade = FlowManager.Instance.currentDialogue.Value.FadeAudio;
        var isSoundEffect = FlowManager.Instance.currentDialogue.Value.SoundEffect;
        if (isSoundEffect)
        {
            if (!string.IsNullOrEmpty(url) && !url.Contains("0x0000000000000000"))
            {
                FlowManager.Instance.readedBook.ActualSoundEffect = url;
                FlowManager.Instance.readedBook.LoopSoundEffect = loop;

                ResourceManager.Instance.LoadAudio(url, clip => SoundManager.Instance.PlayEfxClip(isSoundEffect, clip, loop, fade));
            }
            else
            {
                FlowManager.Instance.readedBook.ActualSoundEffect = string.Empty;
                SoundManager.Instance.StopMusic(isSoundEffect, fade);
            }
        } else
        {
            if (!string.IsNullOrEmpty(url) && !url.Contains("0x0000000000000000"))
            {
                FlowManager.Instance.readedBook.ActualAudio = url;
                FlowManager.Instance.readedBook.LoopAudio = loop;

                ResourceManager.Instance.LoadAudio(url, clip => SoundManager.Instance.PlayEfxClip(isSoundEffect, clip, loop, fade));
            }
            else
            {
                FlowManager.Instance.readedBook.ActualAudio = string.Empty;
                SoundManager.Instance.StopMusic(isSoundEffect, fade);
            }
        }
        FlowManager.Instance.NextDialogue(null);
    }

    private void MoveSceneToActor()
    {
        // Skipped in texting mode and for lines without text.
        if (!FlowManager.Instance.isInTextingMode && !string.IsNullOrEmpty(FlowManager.Instance.currentDialogue.Value.DialogueText))
        {
            var actor =
                FlowManager.Instance.actualDatabase.actors.Where(x => x.id == FlowManager.Instance.currentDialogue.Value.ActorID)
                    .FirstOrDefault();
            if (actor != null)
            {
                // Created on demand so the Exists check below never runs on a null list.
                if (FlowManager.Instance.readedBook.actorsFlip == null)
                {
                    FlowManager.Instance.readedBook.actorsFlip = new List<int>();
                }
                var flip = FlowManager.Instance.readedBook.actorsFlip.Exists(x => x == actor.id);

                // An actor is flipped when its id is in actorsFlip. A Main actor that is not
                // flipped, or an NPC that is, pans the scene Left; every other case stays Center.
                Directions direction = Directions.Center;
                if ((actor.Type == ActorType.Main && !flip) || (actor.Type == ActorType.NPC && flip))
                {
                    direction = Directions.Left;
                }
                else if ((actor.Type == ActorType.NPC && !flip) || (actor.Type == ActorType.Main && flip))
                {
                    direction = Directions.Center;
                }

                // SpeakerDeviation is stored as an int and cast back here. The scene moves and the
                // new value is saved only when the direction changes.
                var lastDeviation = (Directions)FlowManager.Instance.readedBook.SpeakerDeviation;
                if(lastDeviation != direction)
                {
                    StartCoroutine(Move(lastDeviation, direction));
                    FlowManager.Instance.readedBook.SpeakerDeviation = (int)direction;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the background from readedBook. The tint is applied at full strength and the blur
    /// instantly, with no fade. The scene is then shown at its saved position without advancing the
    /// dialogue. With no saved scene, the state is cleared and the mask fades in. Music and sound
    /// effects restart with fade enabled.
    /// </summary>
    private void LoadSavedEnviroment()
    {
        var actual = FlowManager.Instance.readedBook;
        if (!string.IsNullOrEmpty(actual.ActualScene))
        {
            ResourceManager.Instance.LoadScene(actual.ActualScene, sceneBundle =>
            {
                if (sceneBundle)
                {
                    var newScene = Instantiate(sceneBundle, scene);
                    newScene.SetScale(this.scene.rect.height);
                    newScene.SetMaterialForSprites(this.saturationMaterial);

                    if (!string.IsNullOrEmpty(actual.ActualSceneColor))
                    {
                        Color actualColor = Color.white;
                        ColorUtility.TryParseHtmlString(actual.ActualSceneColor, out actualColor);
                        saturationMaterial.SetColor("_Color", actualColor);
                        saturationMaterial.SetFloat("_EffectAmount", 1f);
                    }

                    if (actual.blur)
                    {
                        this.blurCoroutine = StartCoroutine(MainCameraManager.Instance.ToggleBlur(true, 0));
                    }

                    // Passes shouldGoNext false because this restores the scene rather than
                    // advancing it, and checkSaturation false because the tint was already applied
                    // above.
                    StartCoroutine(ShowSceneAnimation(newScene, (Directions)actual.ActualScenePosition, (Directions)actual.SpeakerDeviation, newScene.Ratio, false, false));
                }
            });
        }
        else
        {
            if (SceneBundle)
            {
                Destroy(SceneBundle.gameObject);
            }
            FlowManager.Instance.readedBook.ActualScene = String.Empty;
            FlowManager.Instance.readedBook.ActualSceneColor = String.Empty;
            FlowManager.Instance.readedBook.ActualScenePosition = 0;
            StartCoroutine(HideSceneAnimation());
        }
        // Saved urls that are empty or contain the marker string are cleared instead of loaded.
        if (!string.IsNullOrEmpty(FlowManager.Instance.readedBook.ActualAudio) && !FlowManager.Instance.readedBook.ActualAudio.Contains("0x0000000000000000"))
        {
            ResourceManager.Instance.LoadAudio(FlowManager.Instance.readedBook.ActualAudio, clip => SoundManager.Instance.PlayEfxClip(false, clip, FlowManager.Instance.readedBook.LoopAudio, true));
        }
        else
        {
            FlowManager.Instance.readedBook.ActualAudio = string.Empty;
        }

        if (!string.IsNullOrEmpty(FlowManager.Instance.readedBook.ActualSoundEffect) && !FlowManager.Instance.readedBook.ActualSoundEffect.Contains("0x0000000000000000"))
        {
            ResourceManager.Instance.LoadAudio(FlowManager.Instance.readedBook.ActualSoundEffect, clip => SoundManager.Instance.PlayEfxClip(true, clip, FlowManager.Instance.readedBook.LoopSoundEffect, true));
        }
        else
        {
            FlowManager.Instance.readedBook.ActualSoundEffect = string.Empty;
        }
    }

    private void HideScene()
    {
        StartCoroutine(BackToShopWithDelay());
    }

    /// <summary>
    /// Stops every coroutine on this component, then builds the wardrobe once the hide animation
    /// has finished.
    /// </summary>
    private void WardrobeAction()
    {
        StopAllCoroutines();
        FlowManager.Instance.AfterHideAction += () => ShowWardrobe();
        FlowManager.Instance.RunHideAnimation(false);
    }

    private void BackToMenu()
    {
        StopAllCoroutines();
        StartCoroutine(BackToShopWithDelay());
    }

    /// <summary>
    /// Yields one frame before adding the hide callback and another before starting the hide. The
    /// callback turns the mask black at the current visibility, resets hideTime to 1, removes all
    /// particles and fades the scene out.
    /// </summary>
    private IEnumerator BackToShopWithDelay()
    {
        yield return null;
        FlowManager.Instance.AfterHideAction += () =>
        {
            Color maskColor = Color.black;
            maskColor.a = NAlpha;
            fadeMask.color = maskColor;
            hideTime = 1;
            this.particles.Clear();
            foreach (Transform child in particleContainer.transform) {
                Destroy(child.gameObject);
            }
            StartCoroutine(HideSceneAnimation());
        };
        yield return null;
        FlowManager.Instance.RunHideAnimation(false);
    }

    /// <summary>
    /// A positive TimeInMS sets the fade speed (2500 gives 2.5 s); otherwise the previous speed
    /// stays. A BackColor that is empty or fails to parse falls back to black. The alpha is kept at
    /// NAlpha, so only the mask's hue changes, not how much of the scene it covers.
    /// </summary>
    private void ChangeBackgroundColorAndSpeed()
    {
        var currentDialogue = FlowManager.Instance.currentDialogue.Value;
        if (currentDialogue.TimeInMS > 0)
        {
            hideTime = currentDialogue.TimeInMS / 1000f;
        }
        var actualColor = Color.black;
        if (!string.IsNullOrEmpty(currentDialogue.BackColor) && ColorUtility.TryParseHtmlString(currentDialogue.BackColor, out actualColor))
        {
            actualColor.a = NAlpha;
            fadeMask.color = actualColor;
        }
        else
        {
            actualColor = Color.black;
            actualColor.a = NAlpha;
            fadeMask.color = actualColor;
        }
    }

    /// <summary>
    /// Unlike ChangeScene, the wardrobe gets no saturation material and nothing about it is written
    /// to readedBook.
    /// </summary>
    private void ShowWardrobe()
    {
        var newScene = Instantiate(wardrobe, scene);
        newScene.SetScale(this.scene.rect.height);

        particles.Clear();
        foreach (Transform child in particleContainer.transform)
        {
            Destroy(child.gameObject);
        }

        StartCoroutine(ShowSceneAnimation(newScene, Directions.Center, Directions.Center, newScene.Ratio, false, false));
        if (GetComponent<Animation>() != null)
        {
            Destroy(GetComponent<Animation>());
        }
    }

    /// <summary>
    /// The mask colour and speed are set now, and the swap happens after the hide animation. An
    /// Image containing the marker string means no scene: all saved scene state, including blur, is
    /// cleared and the fade-out advances the dialogue.
    /// </summary>
    private void ChangeScene()
    {
        ChangeBackgroundColorAndSpeed();
        FlowManager.Instance.AfterHideAction += () =>
        {
            if (!FlowManager.Instance.currentDialogue.Value.Image.Contains("0x0000000000000000"))
            {
                ResourceManager.Instance.LoadScene(FlowManager.Instance.currentDialogue.Value.Image, s =>
                {
                    if (s)
                    {
                        var newScene = Instantiate(s, scene);
                        newScene.SetScale(this.scene.rect.height);
                        newScene.SetMaterialForSprites(this.saturationMaterial);

                        // Records the scene id, start point and speaker offset so
                        // LoadSavedEnviroment can rebuild the same view.
                        FlowManager.Instance.readedBook.ActualScene = FlowManager.Instance.currentDialogue.Value.Image;
                        FlowManager.Instance.readedBook.ActualScenePosition = (int)FlowManager.Instance.currentDialogue.Value.StartPoint;
                        var direction = FlowManager.Instance.currentDialogue.Value.SpeakerDeviation;
                        // Right and the enum's default value are saved as Center.
                        if (direction == Directions.Right || direction == default(Directions))
                        {
                            direction = Directions.Center;
                        }
                        FlowManager.Instance.readedBook.SpeakerDeviation = (int)direction;

                        // Particles belong to the old scene, so they are removed before the new
                        // one is shown.
                        particles.Clear();
                        foreach (Transform child in particleContainer.transform)
                        {
                            Destroy(child.gameObject);
                        }
                        // BlendScenes picks a cross-fade from a captured frame instead of fading
                        // out and back in.
                        if (!FlowManager.Instance.currentDialogue.Value.BlendScenes)
                        {
                            StartCoroutine(ShowSceneAnimation(newScene, FlowManager.Instance.currentDialogue.Value.StartPoint,
                                FlowManager.Instance.currentDialogue.Value.SpeakerDeviation, newScene.Ratio, true, true));
                        }
                        else
                        {
                            StartCoroutine(ShowSceneAnimationWithBlend(newScene, FlowManager.Instance.currentDialogue.Value.StartPoint,
                                FlowManager.Instance.currentDialogue.Value.SpeakerDeviation, newScene.Ratio, true, true));
                        }
                    }
                });
                // This runs right after the load request, before the load callback has run.
                if (GetComponent<Animation>() != null)
                {
                    Destroy(GetComponent<Animation>());
                }
            }
            else
            {
                if (SceneBundle)
                {
                    Destroy(SceneBundle.gameObject);
                }
                FlowManager.Instance.readedBook.ActualScene = String.Empty;
                FlowManager.Instance.readedBook.ActualSceneColor = String.Empty;
                FlowManager.Instance.readedBook.ActualScenePosition = 0;
                FlowManager.Instance.readedBook.SpeakerDeviation = 0;
                FlowManager.Instance.readedBook.blur = false;
                StartCoroutine(HideSceneAnimation(true));
            }
        };

        FlowManager.Instance.RunHideAnimation(false);
    }

    /// <summary>
    /// After the hide animation, pans to the dialogue's To point over 3 seconds and saves the new
    /// position and offset.
    /// </summary>
    private void AnimateScene()
    {
        FlowManager.Instance.AfterHideAction += () =>
        {
            FlowManager.Instance.readedBook.ActualScenePosition = (int)FlowManager.Instance.currentDialogue.Value.To;
            var direction = FlowManager.Instance.currentDialogue.Value.SpeakerDeviation;
            if (direction == Directions.Right || direction == default(Directions))
            {
                direction = Directions.Center;
            }
            FlowManager.Instance.readedBook.SpeakerDeviation = (int)direction;
            StartCoroutine(MoveSceneAnimation(direction, FlowManager.Instance.currentDialogue.Value.To));
        };

        FlowManager.Instance.RunHideAnimation(false);
    }

    /// <summary>
    /// Toggles a particle: if its id is already spawned, the particle is destroyed; otherwise it is
    /// loaded and placed. The dialogue advances without waiting for the load.
    /// </summary>
    private void RunParticle()
    {
        GameObject particleFromDic;
        var dialog = FlowManager.Instance.currentDialogue.Value;
        if (particles.TryGetValue(dialog.Particle, out particleFromDic))
        {
            particles.Remove(dialog.Particle);
            Destroy(particleFromDic);
        }
        else
        {
            ResourceManager.Instance.LoadParticle(dialog.Particle, p =>
            {
                if (particles.ContainsKey(dialog.Particle))
                {
                    return;
                }
                particleFromDic = Instantiate(p.gameObject, particleContainer.transform);

                // Positions are given in thousandths of the main sprite's size, centred on it. For
                // a width of 2000 and X of 250: 500 - 1000 = -500. Y is flipped so that 0 is the
                // top edge: for a height of 1000 and Y of 200: 1000 - 200 - 500 = 300.
                var posX = SceneBundle.MainSpriteRect.width * dialog.ParticleXPosition / 1000 - SceneBundle.MainSpriteRect.width / 2;
                var posY = SceneBundle.MainSpriteRect.height - SceneBundle.MainSpriteRect.height * ((float)dialog.ParticleYPosition / 1000) - SceneBundle.MainSpriteRect.height / 2;
                particleFromDic.transform.localPosition = new Vector3(posX, posY);

                // The id is added only when loading finishes, so a second call before that is
                // stopped by the check at the top of this callback instead of spawning a duplicate.
                particles.Add(dialog.Particle, particleFromDic);
            });
        }
        FlowManager.Instance.NextDialogue(null);
    }

    /// <summary>
    /// Waits for the end of the frame, then sets the shared material's shader to the one found by
    /// its own name.
    /// </summary>
    private IEnumerator ReApllyShader(GameObject particles)
    {
        yield return new WaitForEndOfFrame();
        particles.GetComponent<Renderer>().sharedMaterial.shader = Shader.Find(particles.GetComponent<Renderer>().material.shader.name);
    }

    /// <summary>
    /// Pans by (from - to) times one sixteenth of the canvas width over about 0.2 s (rate 5) with
    /// QuadInOut easing. For example, a difference of 1 on a 1080-wide canvas moves the scene by
    /// 67.5. The last line snaps to the exact target.
    /// </summary>
    private IEnumerator Move(Directions from, Directions to)
    {
        var rateInit = 5f;
        var rate = 0f;
        var lastPosition = scene.transform.localPosition;
        var difference = (int)from - (int)to;
        var multiplier = difference * (this.canvasGroup.rect.width / 16);

        while (rate < 1f)
        {
            rate += Time.deltaTime * rateInit;
            scene.transform.localPosition = Tween.Lerp(lastPosition, new Vector3(lastPosition.x + multiplier, scene.transform.localPosition.y, 0f), rate, Easing.QuadInOut);
            yield return null;
        }
        scene.transform.localPosition = new Vector3(lastPosition.x + multiplier, scene.transform.localPosition.y, 0f);
    }

    /// <summary>
    /// Always fades over 1 second, whatever hideTime is. It then destroys the scene, clears the
    /// tint and turns blur off instantly. It waits for the end of the frame before optionally
    /// advancing.
    /// </summary>
    private IEnumerator HideSceneAnimation(bool shouldGoNext = false)
    {
        var rateInit = 1f;
        var ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            SetAlpha(Mathf.Lerp(1f, 0f, ti));
            yield return null;
        }

        if (SceneBundle)
        {
            Destroy(SceneBundle.gameObject);
        }

        this.saturationMaterial.SetFloat("_EffectAmount", 0f);
        this.blurCoroutine = StartCoroutine(MainCameraManager.Instance.ToggleBlur(false, 0));
        yield return new WaitForEndOfFrame();

        if (shouldGoNext)
        { 
            FlowManager.Instance.NextDialogue(null);
        }
    }

    /// <summary>
    /// If the scene is mostly visible (Alpha above 0.5), it first fades out over hideTime. It then
    /// swaps in the new bundle while fully masked, places it, and fades it in.
    /// </summary>
    private IEnumerator ShowSceneAnimation(SceneBundle newScene, Directions startFrom, Directions speakerDeviation, float ratio, bool shouldGoNext = true, bool checkSaturation = false)
    {
        var rateInit = 1 / hideTime;
        var ti = 0f;
        float deviation = 0f;

        if (Alpha > 0.5f)
        {
            while (ti < 1f)
            {
                ti += Time.deltaTime * rateInit;
                SetAlpha(Mathf.Lerp(1f, 0f, ti));
                yield return null; ;
            }
        }

        // A speaker offset of plus or minus one sixteenth of the canvas width shifts whichever
        // start point is chosen.
        switch (speakerDeviation)
        {
            case Directions.Left:
                deviation = -(this.canvasGroup.rect.width / 16);
                break;
            case Directions.Center:
                deviation = 0;
                break;
            case Directions.Right:
                deviation = (this.canvasGroup.rect.width / 16);
                break;
        }

        // With checkSaturation, the current dialogue's blur and tint start without advancing, and
        // they run alongside the fade-in.
        if (checkSaturation)
            this.BlurBackground();
        if (checkSaturation)
        {
            this.SaturateBackground(false);
        }

        aspectRatioFitter.aspectRatio = ratio;
        float startXPosition = 0f;
        // Left aligns the scene's left edge with the canvas, plus a one-sixteenth margin. For a
        // 3000-wide scene and a 1080-wide canvas: -1500 + 540 + 67.5 = -892.5, before any offset.
        // Right mirrors this.
        switch (startFrom)
        {
            case Directions.Left:
                startXPosition = -scene.rect.width / 2 + canvasGroup.rect.width / 2 + canvasGroup.rect.width / 16 + deviation;
                break;
            case Directions.Center:
                startXPosition = deviation;
                break;
            case Directions.Right:
                startXPosition = scene.rect.width / 2 - canvasGroup.rect.width / 2 - canvasGroup.rect.width / 16 + deviation;
                break;
        }

        // Forces the mask fully opaque before the swap, so destroying the old bundle is never
        // visible.
        SetAlpha(0);

        if (SceneBundle)
        {
            Destroy(SceneBundle.gameObject);
        }

        SceneBundle = newScene;
        SceneBundle.gameObject.SetActive(true);
        scene.transform.localPosition = new Vector3(startXPosition, scene.transform.localPosition.y, 0);

        ti = 0f;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            SetAlpha(Mathf.Lerp(0f, 1f, ti));
            yield return null; ;
        }
        SetAlpha(1f);


        if (shouldGoNext)
        {
            FlowManager.Instance.NextDialogue(null);
        }
    }

    /// <summary>
    /// Unlike most handlers, shaking does not advance the dialogue.
    /// </summary>
    private void ShakeScene()
    {
        StartCoroutine(ShakeSceneAnimation());
    }

    /// <summary>
    /// Lasts TimeInMS. Each frame it moves the bundle itself, not the panned container, by up to
    /// plus or minus 5 in x and 2.5 in y from where it started. The inner check skips the offset on
    /// the final step, and the start position is restored afterwards.
    /// </summary>
    private IEnumerator ShakeSceneAnimation()
    {
        var shakeTime = FlowManager.Instance.currentDialogue.Value.TimeInMS / 1000f;
        var shakeAmount = 2.5f;
        var rateInit = 1 / shakeTime;
        var ti = 0f;
        var startPosition = SceneBundle ? SceneBundle.transform.localPosition : Vector3.zero;
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            if (ti < 1f)
            {
                var modX = UnityEngine.Random.Range(-shakeAmount, shakeAmount) * 2;
                var modY = UnityEngine.Random.Range(-shakeAmount, shakeAmount);
                if (SceneBundle)
                {
                    SceneBundle.transform.localPosition = new Vector3(startPosition.x + modX, startPosition.y + modY);
                }
                yield return null;
            }
        }
        if (SceneBundle)
        {
            SceneBundle.transform.localPosition = startPosition;
        }
    }

    /// <summary>
    /// The current view is captured into the mask sprite with a white colour, so the old scene
    /// stays on screen as a still image. The new bundle is swapped in underneath, and fading the
    /// mask out reveals it. The mask's previous sprite, scale and colour are restored afterwards.
    /// </summary>
    private IEnumerator ShowSceneAnimationWithBlend(SceneBundle newScene, Directions startFrom, Directions speakerDeviation, float ratio, bool shouldGoNext = true, bool checkSaturation = false)
    {
        var rateInit = 1 / hideTime;
        var ti = 0f;
        float deviation = 0f;
        
        var previous = this.fadeMask.color;
        var prevSprite = this.fadeMask.sprite;
        var tex = RTImage();

        fadeMask.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        fadeMask.color = Color.white;
        SetMaskScale();
        aspectRatioFitter.aspectRatio = ratio;

        // deviation
        switch (speakerDeviation)
        {
            case Directions.Left:
                deviation = -(this.canvasGroup.rect.width / 16);
                break;
            case Directions.Center:
                deviation = 0;
                break;
            case Directions.Right:
                deviation = (this.canvasGroup.rect.width / 16);
                break;
        }

        // startPoint
        float startXPosition = 0f;
        switch (startFrom)
        {
            case Directions.Left:
                startXPosition = -scene.rect.width / 2 + canvasGroup.rect.width / 2 + canvasGroup.rect.width / 16 + deviation;
                break;
            case Directions.Center:
                startXPosition = deviation;
                break;
            case Directions.Right:
                startXPosition = scene.rect.width / 2 - canvasGroup.rect.width / 2 - canvasGroup.rect.width / 16 + deviation;
                break;
        }

        SetAlpha(0);

        if (SceneBundle)
        {
            Destroy(SceneBundle.gameObject);
        }

        // Blur and tint are started here without advancing, so they run alongside the cross-fade.
        if (checkSaturation)
            this.BlurBackground();
        SceneBundle = newScene;
        SceneBundle.gameObject.SetActive(true);
        scene.transform.localPosition = new Vector3(startXPosition, scene.transform.localPosition.y, 0);

        ti = 0f;
        if (checkSaturation)
        {
            this.SaturateBackground(false);
        }
        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            SetAlpha(Mathf.Lerp(0f, 1f, ti));

            yield return null;
        }
        // The capture camera is switched off only after the blend; RTImage switches it on. The
        // captured texture and its sprite are destroyed once the blend ends.
        this.renderCamera.gameObject.SetActive(false);
        SetAlpha(1f);
        Destroy(fadeMask.sprite);
        Destroy(tex);
        fadeMask.sprite = prevSprite;
        SetMaskScale();
        fadeMask.color = previous;

        if (shouldGoNext)
        {
            FlowManager.Instance.NextDialogue(null);
        }
    }

    /// <summary>
    /// Turns off the item glow and pans back to the position saved when browsing began.
    /// </summary>
    public void BackToPreviousState(BackToPreviousPositionSceneHelper helper)
    {
        this.SceneBundle.TurnOffGlowItems();

        StartCoroutine(BackToPreviousStateAnimation(helper));
    }

    /// <summary>
    /// Moves the scene 10 units left and clamps it where its right edge meets the canvas edge. For
    /// a 3000-wide scene and a 1080-wide canvas, that limit is -960. The right arrow hides once the
    /// limit is reached.
    /// </summary>
    public void MoveRightButton()
    {
        float minPos = -scene.rect.width / 2 + canvasGroup.rect.width / 2;
        var newPosition = scene.transform.localPosition.x - 10f;
        this.leftArrow.gameObject.SetActive(true);
        this.rightArrow.gameObject.SetActive(newPosition > minPos);

        if (newPosition < minPos)
        {
            newPosition = minPos;
        }

        scene.transform.localPosition = new Vector3(newPosition, scene.transform.localPosition.y);
    }

    /// <summary>
    /// Mirror of MoveRightButton: it moves 10 units right, clamps at +960 in the same example, and
    /// hides the left arrow at the limit.
    /// </summary>
    public void MoveLeftButton()
    {
        float maxPos = scene.rect.width / 2 - canvasGroup.rect.width / 2;
        var newPosition = scene.transform.localPosition.x + 10f;
        this.leftArrow.gameObject.SetActive(newPosition < maxPos);
        this.rightArrow.gameObject.SetActive(true);

        if (newPosition > maxPos)
        {
            newPosition = maxPos;
        }

        scene.transform.localPosition = new Vector3(newPosition, scene.transform.localPosition.y);
    }

    /// <summary>
    /// Hides the arrow UI, pans back over 1 second, and then removes the helper from the animation
    /// queue.
    /// </summary>
    private IEnumerator BackToPreviousStateAnimation(BackToPreviousPositionSceneHelper helper)
    {
        this.uiCanvas.gameObject.SetActive(false);

        Debug.Log("Hide scene for arrow XXXXXXXXXX");

        var actualPosition = scene.transform.localPosition;
        var endPosition = this.actualScenePosition;

        var rateInit = 1f;
        var ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            // The return target is the actualScenePosition saved when the scene was shown.
            scene.transform.localPosition = Vector3.Lerp(actualPosition, new Vector3(endPosition.x, scene.transform.localPosition.y, 0), ti);
            yield return null; ;
        }

        FlowManager.Instance.RemoveAnimationFromQueQue(helper);
    }

    /// <summary>
    /// Uses the same target formulas as ShowSceneAnimation, but pans from the current position over
    /// 3 seconds (rate 1/3), snaps to the target, and then advances the dialogue.
    /// </summary>
    private IEnumerator MoveSceneAnimation(Directions speakerDeviation, Directions endPoint)
    {
        float endXPosition = 0f;
        float deviation = 0f;

        var actualPosition = scene.transform.localPosition;

        switch (speakerDeviation)
        {
            case Directions.Left:
                deviation = -(this.canvasGroup.rect.width / 16);
                break;
            case Directions.Center:
                deviation = 0;
                break;
            case Directions.Right:
                deviation = (this.canvasGroup.rect.width / 16);
                break;
        }

        switch (endPoint)
        {
            case Directions.Left:
                endXPosition = -scene.rect.width / 2 + canvasGroup.rect.width / 2 + canvasGroup.rect.width / 16 + deviation;
                break;
            case Directions.Center:
                endXPosition = deviation;
                break;
            case Directions.Right:
                endXPosition = scene.rect.width / 2 - canvasGroup.rect.width / 2 - canvasGroup.rect.width / 16 + deviation;
                break;
        }

        var rateInit = 1f / 3f;
        var ti = 0f;

        while (ti < 1f)
        {
            ti += Time.deltaTime * rateInit;
            scene.transform.localPosition = Vector3.Lerp(actualPosition, new Vector3(endXPosition, scene.transform.localPosition.y, 0), ti);
            yield return null; ;
        }

        scene.transform.localPosition = new Vector3(endXPosition, scene.transform.localPosition.y, 0);

        FlowManager.Instance.NextDialogue(null);
    }

    /// <summary>
    /// Called through FlowManager's premium particle interface.
    /// </summary>
    public void EnableParticles(bool enable)
    {
        this.premiumParticles.SetActive(enable);
    }

    public void EnableFlashParticles(bool enable)
    {
        this.flashParticles.SetActive(enable);
    }

    private Coroutine chateScenePosition;

    /// <summary>
    /// Loads the given bundle and shows it at the saved position and offset without advancing. It
    /// records nothing in readedBook and applies no saturation material.
    /// </summary>
    public void CheatChangeScene(BundleInfo bundle)
    {
        if (this.chateScenePosition != null)
        {
            StopCoroutine(this.chateScenePosition);
        }


        ResourceManager.Instance.LoadScene(bundle, sceneBundle =>
        {
            if (sceneBundle)
            {
                var newScene = Instantiate(sceneBundle, scene);
                newScene.SetScale(this.scene.rect.height);

                Debug.LogFormat("CHEAT Change scene {0}", bundle);
                StartCoroutine(ShowSceneAnimation(newScene, (Directions)FlowManager.Instance.readedBook.ActualScenePosition,
                    (Directions)FlowManager.Instance.readedBook.SpeakerDeviation, newScene.Ratio, false, false));
            }
        });
    }

    /// <summary>
    /// Pans between two directions using the same one-sixteenth step as speaker moves.
    /// </summary>
    public void CheatMoveScene(Directions from, Directions to)
    {
        StartCoroutine(Move(from, to));

    }
}
