// Builds the game's scene as the engine would load it: every object and field that src/ reads,
// under an inactive root that is activated last, so that Awake runs after the fields are set.
// Creation order is execution order. Art and sound are blank placeholders.
using System.Collections.Generic;
using Fenvaria;
using RevMobAds;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Holds what Host reads back after building: the root, the UI canvas, the Pages parent and the
/// Main component.
/// </summary>
public class Scene {
    public GameObject root, canvas, pages;
    public Main main;

    /// <summary>CONFIG_URL, COUPONS_URL and COUPONS_APP_ID point the game at its server; unset, the code's own defaults stay.</summary>
    public static Scene Build() {
        var s = new Scene();
        s.Create();
        s.root.SetActive(true);
        return s;
    }

    /// <summary>
    /// Returns null when the variable is unset; the fallbacks below and the synchronizer's url take
    /// that null as it is.
    /// </summary>
    static string Env(string name) { return System.Environment.GetEnvironmentVariable(name); }

    /// <summary>
    /// Every UI object gets a RectTransform so it can later be cast to one, as for the pages and
    /// Main's layer fields. Local layout is kept when the object is parented. Pass active as false
    /// for objects that start hidden.
    /// </summary>
    static GameObject Obj(string name, GameObject parent, bool active = true) {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, GameObject parent, string text = "") {
        var t = Obj(name, parent).AddComponent<Text>();
        t.text = text;
        return t;
    }

    static Button Btn(string name, GameObject parent, UnityAction onClick) {
        var b = Obj(name, parent).AddComponent<Button>();
        b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>A button that sends its own name to Main as a trigger.</summary>
    static Button Trig(string trigger, GameObject parent) {
        return Btn(trigger, parent, () => Main.instance.UiTrigger(trigger));
    }

    // On the parent: a view that hid its own object would no longer hear its key.
    static void ActiveOn(Store store, string key, GameObject target) {
        var v = target.transform.parent.gameObject.AddComponent<BoolToActiveView>();
        v.store = store; v.key = key; v.target = target;
    }

    /// <summary>
    /// With negate set, the button is interactable while the key is false: RemoveAds is disabled
    /// once love is true.
    /// </summary>
    static void InteractableOn(Store store, string key, Button button, bool negate = false) {
        var v = button.gameObject.AddComponent<BoolToInteractableView>();
        v.store = store; v.key = key; v.button = button; v.negate = negate;
    }

    static void StringOn(Store store, string key, Text label) {
        var v = label.gameObject.AddComponent<StringView>();
        v.store = store; v.key = key; v.label = label;
    }

    /// <summary>
    /// Adds the Toggle itself to the button's object, and Host.Show reads that Toggle back as on or
    /// off.
    /// </summary>
    static void ToggleOn(Store store, string key, Button button) {
        var v = button.gameObject.AddComponent<BoolToToggleView>();
        v.store = store; v.key = key; v.toggle = button.gameObject.AddComponent<Toggle>();
    }

    /// <summary>
    /// Each store gets its own object under root. Defaults come from a text resource of the given
    /// name, or there are none when the name is null, as for Session.
    /// </summary>
    Store NewStore(string name, string defaults, bool persistent) {
        var store = Obj(name, root).AddComponent<Store>();
        store.persistent = persistent;
        store.obfuscate = true;
        if (defaults != null) store.defaultsXml = Resources.Load<TextAsset>(defaults);
        return store;
    }

    /// <summary>
    /// Templates hang under the inactive Prefabs object, outside root, so they never run on their
    /// own. A negative lifetime adds no SelfDestruct, as for ContinueMarker.
    /// </summary>
    static GameObject Template(string name, GameObject prefabs, float lifetime) {
        var go = new GameObject(name);
        go.transform.SetParent(prefabs.transform, false);
        if (lifetime >= 0) go.AddComponent<SelfDestruct>().lifetime = lifetime;
        return go;
    }

    void Create() {
        root = new GameObject("Scene");
        // The root is made inactive before any component is added, so no component wakes while its
        // fields are still unset.
        root.SetActive(false);
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        var settings = NewStore("Settings", "Settings", true);
        var session = NewStore("Session", null, false);
        var config = NewStore("Config", "Config", false);
        // The synchronizer sits on the Config store's own object.
        var sync = config.gameObject.AddComponent<RemoteSynchronizer>();
        sync.url = Env("CONFIG_URL");

        var procedureManager = Obj("ProcedureManager", root).AddComponent<ProcedureManager>();
        var analytics = Obj("GoogleAnalytics", root).AddComponent<GoogleAnalyticsV4>();
        Obj("RevMob", root).AddComponent<RevMobGameObject>();
        Obj("AdColony", root).AddComponent<AdColonyHelper>();

        var cameraObject = Obj("Main Camera", root);
        // The tag lets Camera.main find this camera; ColorManager and Host.Show use it for the
        // background.
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        var mainCamera = cameraObject.AddComponent<MainCamera>();
        var track = Obj("Track", root).AddComponent<Track>();
        var player = Obj("Player", root).AddComponent<Player>();

        var colorManager = Obj("ColorManager", root).AddComponent<ColorManager>();
        // There are four themes, so ColorManager's index is taken modulo 4.
        colorManager.colors = new[] { new Color(0.35f, 0.05f, 0.05f), new Color(0.1f, 0.05f, 0.3f), new Color(0.05f, 0.25f, 0.1f), new Color(0.3f, 0.2f, 0.05f) };

        var coupons = Obj("Coupons", root).AddComponent<CouponManager>();
        coupons.store = settings;
        // Keeps the manager's own service address when COUPONS_URL is unset; the app id falls back
        // to zigzag.
        coupons.serviceUrl = Env("COUPONS_URL") ?? coupons.serviceUrl;
        coupons.appId = Env("COUPONS_APP_ID") ?? "zigzag";

        canvas = Obj("Canvas", root);
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);

        // Nag screens, then the ad manager that shows them
        var nag = Obj("NagScreen", canvas, false).AddComponent<NagScreen>();
        Label("NagText", nag.gameObject, "Enjoying the game? Remove the ads!");
        nag.countdownText = Label("NagCountdown", nag.gameObject);
        // The close button reports false and the action button reports true.
        nag.closeButton = Btn("NagClose", nag.gameObject, () => nag.ButtonClicked(false));
        nag.actionButton = Btn("NagAction", nag.gameObject, () => nag.ButtonClicked(true));
        nag.closeButtonTimeout = 2;
        var adManager = Obj("AdManager", root).AddComponent<AdManager>();
        // The nag screen must exist before the ad manager is given the array.
        adManager.nagScreens = new[] { nag };

        // Pages
        var menuLayer = Obj("MenuLayer", canvas);
        // Pages sit under MenuLayer, which Host.Show lists page by page rather than as a layer.
        pages = Obj("Pages", menuLayer);
        var pageSwitcher = pages.AddComponent<PageSwitcher>();
        var blankPage = Obj("BlankPage", pages);
        var titlePage = Obj("TitlePage", pages);
        var optionsPage = Obj("OptionsPage", pages);
        var couponsPage = Obj("CouponsPage", pages);
        var gameplayPage = Obj("GameplayPage", pages);
        var gameoverPage = Obj("GameoverPage", pages);
        // Runs after all six pages exist, so each one is sized to the screen.
        foreach (Transform page in pages.transform) ((RectTransform)page).sizeDelta = new Vector2(Screen.width, Screen.height);

        // Created here, inactive, because the title page's Feedback button binds feedback.Show and
        // needs the object to exist already.
        var feedback = Obj("FeedbackRequester", canvas, false).AddComponent<FeedbackRequester>();

        // The same settings key feeds this label and the one on the game over page.
        StringOn(settings, "highscore", Label("Highscore", titlePage));
        StringOn(settings, "credits", Label("Credits", titlePage));
        // Each button's name is the trigger it sends.
        foreach (var t in new[] { "Play", "Options", "RedeemCoupon", "Achievements", "Leaderboard", "facebook", "twitter", "googleplus", "ShowSite", "RateApp" }) Trig(t, titlePage);
        InteractableOn(session, "canShowRewardedVideo", Trig("ShowRewardedVideo", titlePage));
        InteractableOn(settings, "love", Trig("RemoveAds", titlePage), true);
        ActiveOn(session, "gpgConnected", Trig("SignOutFromGooglePlayGames", titlePage).gameObject);
        ActiveOn(session, "hasRecReplay", Trig("WatchReplays", titlePage).gameObject);
        Btn("Feedback", titlePage, feedback.Show);

        Trig("Back", optionsPage);
        var options = new Dictionary<string, string> {
            { "ToggleMusic", "music" }, { "ToggleEffects", "effects" }, { "ToggleControlsRighthanded", "controlsRighthanded" },
            { "ToggleControlsFullscreen", "controlsFullscreen" }, { "ToggleRecReplay", "recReplay" } };
        // Each options button pairs a trigger with a settings key, for example ToggleMusic with
        // music.
        foreach (var o in options) ToggleOn(settings, o.Value, Trig(o.Key, optionsPage));

        var couponsLabel = Label("CouponsLabel", couponsPage);
        var couponsField = Obj("CouponCode", couponsPage).AddComponent<InputField>();
        // RedeemCoupon also exists on the title page; Host finds only the copy on the visible
        // page.
        var redeem = Trig("RedeemCoupon", couponsPage);
        var getCoupon = Trig("GetCoupon", couponsPage);
        Trig("DebugResetCoupons", couponsPage);
        Trig("Back", couponsPage);

        Trig("Back", gameplayPage);
        var hellometer = Obj("Hellometer", gameplayPage).AddComponent<Image>();
        // The controls help starts hidden.
        var controlsHelp = Obj("ControlsHelp", gameplayPage, false);
        Label("ControlsHelpText", controlsHelp, "Tap anywhere to turn");

        StringOn(settings, "highscore", Label("Highscore", gameoverPage));
        StringOn(settings, "longestrun", Label("LongestRun", gameoverPage));
        Trig("PlayAgain", gameoverPage);
        InteractableOn(session, "canContinueRun", Trig("ContinuePlaying", gameoverPage));
        InteractableOn(session, "canShowRewardedVideo", Trig("ShowRewardedVideo", gameoverPage));
        // Both replay buttons follow hasRecReplay, and ToggleRecReplay below shares the options
        // page's key.
        ActiveOn(session, "hasRecReplay", Trig("WatchReplay", gameoverPage).gameObject);
        ActiveOn(session, "hasRecReplay", Trig("ShareReplay", gameoverPage).gameObject);
        ToggleOn(settings, "recReplay", Trig("ToggleRecReplay", gameoverPage));
        Trig("Back", gameoverPage);
        var thumbnail = Obj("Thumbnail", gameoverPage).AddComponent<RawImage>();

        // Layers over the pages
        var pauseLayer = Obj("PauseLayer", canvas, false);
        // The pause and quit layers start hidden, and each holds its own pair of trigger buttons.
        Trig("Resume", pauseLayer);
        Trig("Abort", pauseLayer);
        var quitLayer = Obj("QuitLayer", canvas, false);
        Label("QuitQuestion", quitLayer, "Quit the game?");
        Trig("ConfirmQuit", quitLayer);
        Trig("CancelQuit", quitLayer);

        // Unlike the pause and quit layers, this layer starts active, with the pre and post popups
        // shown and the fail popup hidden.
        var rewardedLayer = Obj("RewardedVideoLayer", canvas);
        var rewarded = rewardedLayer.AddComponent<RewardedVideoManager>();
        rewarded.layer = (RectTransform)rewardedLayer.transform;
        rewarded.prePopup = (RectTransform)Obj("PrePopup", rewardedLayer).transform;
        rewarded.prePopupText = Label("PrePopupText", rewarded.prePopup.gameObject);
        Btn("PrePopupOk", rewarded.prePopup.gameObject, rewarded.PrePopupOkButtonClicked);
        Btn("PrePopupCancel", rewarded.prePopup.gameObject, rewarded.PrePopupCancelButtonClicked);
        rewarded.postPopup = (RectTransform)Obj("PostPopup", rewardedLayer).transform;
        rewarded.postPopupText = Label("PostPopupText", rewarded.postPopup.gameObject);
        Btn("PostPopupOk", rewarded.postPopup.gameObject, rewarded.PostPopupOkButtonClicked);
        rewarded.failPopup = (RectTransform)Obj("FailPopup", rewardedLayer, false).transform;
        rewarded.failPopupText = Label("FailPopupText", rewarded.failPopup.gameObject);
        Btn("FailPopupOk", rewarded.failPopup.gameObject, rewarded.FailPopupOkButtonClicked);

        var message = Obj("AchievementMessage", canvas, false).AddComponent<AchievementMessage>();
        message.image = Obj("AchievementImage", message.gameObject).AddComponent<Image>();
        message.label = Label("AchievementLabel", message.gameObject);
        var move = message.label.gameObject.AddComponent<UiTransitionMove>();
        // The label moves between y 600 when open and y 1200 when closed, taking half a second
        // each way.
        move.openPosition = new Vector2(0, 600);
        move.closePosition = new Vector2(0, 1200);
        move.openDuration = move.closeDuration = 0.5f;
        // The label starts hidden once its transition is attached.
        message.label.gameObject.SetActive(false);

        // The question page starts shown; the negative and positive pages start hidden.
        feedback.questionPage = Obj("QuestionPage", feedback.gameObject);
        Btn("QuestionYes", feedback.questionPage, feedback.QuestionYesButtonClicked);
        Btn("QuestionNo", feedback.questionPage, feedback.QuestionNoButtonClicked);
        feedback.negativeFeelingPage = Obj("NegativeFeelingPage", feedback.gameObject, false);
        Btn("NegativeYes", feedback.negativeFeelingPage, feedback.NegativeFeelingYesButtonClicked);
        Btn("NegativeNo", feedback.negativeFeelingPage, feedback.NegativeFeelingNoButtonClicked);
        feedback.positiveFeelingPage = Obj("PositiveFeelingPage", feedback.gameObject, false);
        Btn("PositiveYes", feedback.positiveFeelingPage, feedback.PositiveFeelingYesButtonClicked);
        Btn("PositiveNo", feedback.positiveFeelingPage, feedback.PositiveFeelingNoButtonClicked);

        // Main, then the managers whose first notices it listens to
        main = Obj("Main", root).AddComponent<Main>();
        var achievements = Obj("Achievements", root).AddComponent<AchievementsManager>();
        achievements.store = settings;
        // Gems needs ten Gem triggers; the other two complete on their first trigger.
        achievements.achievements = new[] {
            new Achievement { id = "gems", googlePlayId = "ACHIEVEMENT_ID_GEMS", trigger = "Gem", count = 10 },
            new Achievement { id = "eye", googlePlayId = "ACHIEVEMENT_ID_EYE_OF_EVIL", trigger = "EyeOfEvil", count = 1 },
            new Achievement { id = "soul", googlePlayId = "ACHIEVEMENT_ID_IMMORTAL_SOUL", trigger = "ImmortalSoul", count = 1 } };

        // All of Main's references are set while root is still inactive.
        var m = main;
        m.player = player; m.mainCamera = mainCamera; m.track = track;
        m.settings = settings; m.session = session; m.config = config;
        m.procedureManager = procedureManager; m.adManager = adManager; m.coupons = coupons;
        m.iabManager = Obj("IABManager", root).AddComponent<IABManager>();
        m.socialManager = Obj("SocialManager", root).AddComponent<SocialManager>();
        m.achievementsManager = achievements; m.colorManager = colorManager;
        m.menuLayer = (RectTransform)menuLayer.transform; m.pageSwitcher = pageSwitcher;
        m.blankPage = (RectTransform)blankPage.transform; m.titlePage = (RectTransform)titlePage.transform;
        m.optionsPage = (RectTransform)optionsPage.transform; m.gameplayPage = (RectTransform)gameplayPage.transform;
        m.gameoverPage = (RectTransform)gameoverPage.transform; m.couponsPage = (RectTransform)couponsPage.transform;
        m.pauseLayer = (RectTransform)pauseLayer.transform; m.quitLayer = (RectTransform)quitLayer.transform;
        m.rewardedVideoLayer = (RectTransform)rewardedLayer.transform;
        m.hellometer = hellometer; m.achievementMessage = message;
        // A blank 64×64 sprite with its pivot in the centre.
        m.kingOfHellAchievementIcon = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        m.gameplayPageControlsHelpLayer = controlsHelp;
        m.couponsPageLabel = couponsLabel; m.couponsPageInputField = couponsField;
        m.couponsPageRedeemButton = redeem; m.couponsPageGetButton = getCoupon;
        m.feedbackRequester = feedback;
        // These templates remove themselves after lifetimes of 1 and 2.5; the continue marker gets
        // no lifetime.
        m.gemCollect = Template("GemCollect", prefabs, 1);
        m.floatingText = Template("FloatingText", prefabs, 2.5f);
        m.floatingText.AddComponent<FloatingText>();
        m.continueMarker = Template("ContinueMarker", prefabs, -1);
        m.continueMarker.tag = "ContinueMarker";
        m.ghostHowl = new AudioClip("ghostHowl");
        m.danger1 = new AudioClip("danger1");
        m.evilLaugh = new AudioClip("evilLaugh");
        m.thumbnailImage = thumbnail; m.thumbnailWidth = 256;
        m.googleAnalytics = analytics;
        m.rewardedVideoManager = rewarded;
    }
}
