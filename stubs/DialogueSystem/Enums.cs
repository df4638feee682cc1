// Stand-in for the Dialogue System's enums as this project's Articy import extends them (PixelCrushers), written for this project; not the vendor's code.
namespace PixelCrushers.DialogueSystem
{
    // Names that complete each other in the code share one value.
    public enum ArticyFunction
    {
        BookEnd = 1,
        ChapterEnd = BookEnd,
        ANIMBLE_EndScene = BookEnd,
        Continue,
        PaidOption = Continue,
        ShowOnlyScene,
        ANIMBLE_ArrowScene = ShowOnlyScene,
        ShowSceneWithItems,
        ANIMBLE_ShowItemScene = ShowSceneWithItems,
        RewardedChoice,
        ANIMBLE_CorrectAnswer = RewardedChoice,
        ShowDialog,
        ANIMBLE_Actor1Focus = ShowDialog,
        ShowDialog2,
        ANIMBLE_Actor2Focus = ShowDialog2,
        ShowDialog3,
        ANIMBLE_NoFocus = ShowDialog3,
        ShowDialogWithShake,
        ANIMBLE_SceneTremble = ShowDialogWithShake,
        ANIMBLE_Animation,
        ANIMBLE_AudioScene,
        ANIMBLE_BlurScene,
        ANIMBLE_ConfettiParticle,
        ANIMBLE_ModifyBackground,
        ANIMBLE_PREMIUMOFFER,
        ANIMBLE_ParticleBackground,
        ANIMBLE_PhoneIndicator,
        ANIMBLE_PhoneText,
        ANIMBLE_PremiumEnd,
        ANIMBLE_SCENE,
        ANIMBLE_SaturateBackground,
        AddCharacter,
        Background,
        BrowserArticle,
        BrowserClose,
        BrowserOpen,
        ChangeActorName,
        Choice,
        ChooseCustomizationConfig,
        ChooseCustomizationConfigCameo,
        Condition,
        CustomizationConfig,
        ShowCharacter,
        CustomizationConfigCameo,
        ShowCharacterWithFade,
        CustomizationConfigUnlock,
        DocumentImage,
        EnableWardrobe,
        FlipCharacter,
        HideBackground,
        HideCharacter,
        HideCharacterWithFade,
        Minigame,
        NameInput,
        Notification,
        Popup,
        RemoveCharacter,
        RemoveCharacterAfterThis,
        RemoveCharacterAndEnableWardrobe,
        RemoveHumorsOnChangeScene,
        RemoveVariable,
        Select,
        SetBoolVariable,
        SetCharacterCustomization,
        SetCharacterCustomizationInList,
        SetUPInputText,
        ShowBackground,
        ShowCharacterWithoutFade,
        ShowDialogAndRemoveAll,
        ShowDialogDontShowFragmentSceneInTheLeft,
        ShowDialogDontShowFragmentSceneInTheRight,
        ShowDialogFirstPersonByDefaultNoFragment,
        ShowDialogInTexting,
        ShowDialogInTheBottomDontShowFragment,
        ShowDialogInTheBottomShakeOnFinishDontShowFragment,
        ShowDialogNoFragmentAnimations,
        ShowDialogRemoveEmotionsNoShake,
        ShowDialogRemoveEmotionsShake,
        ShowDialogRemoveEmotionsShakeNoShake,
        ShowDialogTimerEvent,
        ShowDialogWithShakeAndTimeEvent,
        ShowDialogWithoutMenu,
        ShowLoginScreen,
        ShowMenu,
        ShowWhiteBackground,
        Skip,
        TextingEnd,
        TextingStart,
        Wardrobe,
        hasPreviousBook,
        previousBook
    }

    // Functions cast into ArticyFunction; their numbers follow ArticyFunction's own.
    public enum Functions
    {
        HideIcons = ArticyFunction.previousBook + 1,
        ShowGift
    }

    public enum Humor
    {
        None,
        Joyful,
        Happy,
        Light,
        Angry,
        Cheerful
    }

    public enum ActorType
    {
        Main,
        PC = Main,
        NPC,
        Other,
        Player,
        Car
    }

    // One step apart, Left above Center above Right, as the scene pans count them; 0 is unset.
    public enum Directions
    {
        Right = 1,
        Center,
        Left
    }
}
