/*
 * Runs the game's top level as a singleton MonoBehaviour. Persistent values (high score, longest
 * run, credits, the premium flag) live in the settings store, per-launch flags in the session
 * store, and remote tuning in the config store; config and settings changes are applied again as
 * the stores report them. Screen flow is a stack of nested ObjectState classes driven by one
 * ObjectStateMachine, which Update feeds an Update trigger every frame and a Back trigger on
 * Escape, and which UI buttons reach through UiTrigger and Trigger. The menu pushes the title
 * page, from which play, options, coupons and quit states are entered, and a run cycles from
 * PlayState to GameoverState and back, possibly through a video ad, an ad wait or a continue
 * countdown. Billing, coupon, social and recording callbacks write into the stores, and the nested
 * states read those values back through the static instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Xml.Linq;

/// <summary>
/// Guarantees the AudioSource that Awake fetches, which PlayGhostHowl and the King of Hell sounds
/// play through.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class Main : MonoBehaviour {
    /// <summary>
    /// Seconds between Everyplay thumbnail captures while a recording runs; Update schedules each
    /// capture this far after the previous one.
    /// </summary>
    public float thumbnailInterval = 5.0f;
    public Player player;
    public MainCamera mainCamera;
    public Track track;
    
    [Header("Stores")]
    public Fenvaria.Store settings;
    public Fenvaria.Store session;
    public Fenvaria.Store config;

    [Header("Managers")]
    public Fenvaria.ProcedureManager procedureManager;
    public Fenvaria.AdManager adManager;
    public Fenvaria.IABManager iabManager;
    public Fenvaria.CouponManager coupons;
    public Fenvaria.SocialManager socialManager;
    public Fenvaria.AchievementsManager achievementsManager;
    public ColorManager colorManager;
        
    [Header("Ui")]
    public RectTransform menuLayer;
    public Fenvaria.PageSwitcher pageSwitcher;
    public RectTransform blankPage;
    public RectTransform titlePage, optionsPage, gameplayPage, gameoverPage;
    public RectTransform pauseLayer;
    public RectTransform quitLayer;
    public RectTransform rewardedVideoLayer;
    public Image hellometer;
    public AchievementMessage achievementMessage;
    public Sprite kingOfHellAchievementIcon;
    public GameObject gameplayPageControlsHelpLayer;
    /// <summary>
    /// Set after the fullscreen-controls help layer has been shown for its five seconds; nothing
    /// sets it back to false, so DoActuallyPlay shows that layer at most once while this object
    /// lives.
    /// </summary>
    private bool gameplayHelpShown = false;

    [Header("Ui / Coupons Page")]
    public RectTransform couponsPage;
    public Text couponsPageLabel;
    public InputField couponsPageInputField;
    public Button couponsPageRedeemButton;
    public Button couponsPageGetButton;
    
    [Header("Ui / Feedback Requester")]
    public FeedbackRequester feedbackRequester;

    [Header("Fx")]
    public GameObject ombraExplodes1;
    public GameObject ombraExplodes2;
    public GameObject gemCollect;
    public GameObject floatingText;
    public GameObject sparksFx1;
    public GameObject sparksFx2;
    
    [Header("Prefabs")]
    public GameObject continueMarker;

    [Header("Audio Clips")]
    public AudioClip ghostHowl;
    public AudioClip danger1;
    public AudioClip evilLaugh;
    
    [Header("Everyplay")]
    public RawImage thumbnailImage;
    /// <summary>
    /// Width in pixels of the thumbnail texture. Its height is derived from the screen's
    /// short-to-long side ratio in OnReadyForRecording.
    /// </summary>
    public int thumbnailWidth;
    
    [Header("Google Analytics")]
    public GoogleAnalyticsV4 googleAnalytics;

    [Header("Rewarded Video")]
    public RewardedVideoManager rewardedVideoManager;
    
    /// <summary>
    /// Persisted in the settings store with 0 as the default; the private setter leaves
    /// UpdateHighscore as the only writer, and it only ever raises the value.
    /// </summary>
    public int highscore {
        get { return settings.Get<int>("highscore", 0); }
        private set { settings.Set<int>("highscore", value); }
    }
    
    /// <summary>
    /// Keeps the maximum: a score of 120 against a stored 150 leaves 150, while 180 replaces it.
    /// </summary>
    public void UpdateHighscore(int score) {
        if (score > highscore) {
            highscore = score;
        }
    }    
    
    public int longestrun {
        get { return settings.Get<int>("longestrun", 0); }
        private set { settings.Set<int>("longestrun", value); }
    }
    
    /// <summary>
    /// Same rule for distance: GameoverState passes the run's meters rounded to an int, and only a
    /// longer run overwrites the stored value.
    /// </summary>
    public void UpdateLongestRun(int meters) {
        if (meters > longestrun) {
            longestrun = meters;
        }
    }
    
    /// <summary>
    /// Counts PlayAgain presses made while ads are on; GameoverState considers the video ad only
    /// when this reaches a multiple of three.
    /// </summary>
    private int Video_Ad_Hits = 0;
    /// <summary>
    /// Set true once VideoAdState starts a video, and nothing in this class clears it, so the
    /// every-third-press video is offered at most once per lifetime of this object.
    /// </summary>
    private bool Video_Ad_Already_Showed = false;
    
    /// <summary>
    /// Persistent continue currency. Both GiveCredits and TakeCredits recompute canContinueRun
    /// after changing it.
    /// </summary>
    public int credits {
        get { return settings.Get<int>("credits", 0); }
        private set { settings.Set<int>("credits", value); }
    }
    
    public void GiveCredits(int n) {
        credits += n;
        UpdateCanContinueRun();
    }

    public void TakeCredits(int n) {
        credits -= n;
        UpdateCanContinueRun();
    }

    /// <summary>
    /// Continues spent in the run in progress; PlayState resets it to 0 when a fresh run starts,
    /// and ContinueRunState increments it.
    /// </summary>
    private int continuesUsedDuringCurrentRun;

    /// <summary>
    /// Kept in the session store rather than as a field, so it describes the current launch only.
    /// </summary>
    public bool canContinueRun {
        get { return session.Get<bool>("canContinueRun", false); }
        private set { session.Set<bool>("canContinueRun", value); }
    }

    /// <summary>
    /// True while the continues used stay below the config's MaxContinuesPerRun, which defaults to
    /// 0 and so makes this false when the key is unset. With a maximum of 2, 0 or 1 continues used
    /// gives true and 2 gives false.
    /// </summary>
    public void UpdateCanContinueRun() {
        canContinueRun = continuesUsedDuringCurrentRun < config.Get<int>("MaxContinuesPerRun", 0);
    }

    /// <summary>
    /// Cached copy of rewardedVideoManager.CanRun(), held in the session store; it is refreshed on
    /// menu entry and at game over.
    /// </summary>
    public bool canShowRewardedVideo {
        get { return session.Get<bool>("canShowRewardedVideo", false); }
        set { session.Set<bool>("canShowRewardedVideo", value); }
    }

    public void UpdateCanShowRewardedVideo() {
        canShowRewardedVideo = rewardedVideoManager.CanRun();
    }
    
    /// <summary>
    /// Stack of ObjectState screens. It is created in Awake, first entered with MenuState at the
    /// end of Start, and then fed by Update and Trigger.
    /// </summary>
    private Fenvaria.ObjectStateMachine<Main> machine;
    
    /// <summary>
    /// Flips the persistent recReplay flag that DoActuallyPlay reads before starting a recording,
    /// logs the new value, and clears the session's hasRecReplay flag, which GameoverState sets
    /// after it stops a recording.
    /// </summary>
    private void ToggleRecReplay() {
        bool b = !settings.Get<bool>("recReplay", false);
        googleAnalytics.LogEvent("App", "Everyplay.Enabled", b ? "true" : "false", 0);
        settings.Set<bool>("recReplay", b);
        session.Set<bool>("hasRecReplay", false);
    }
    
    /// <summary>
    /// Assigned in Awake; the nested state classes reach this object only through it.
    /// </summary>
    public static Main instance {
        get; private set;
    }
    
    public Texture2D thumbnailTexture {
        get; private set;
    }
    
    public bool thumbnailIsPortrait {
        get; private set;
    }
    
    public AudioSource audioSource {
        get; private set;
    }
    
    public void PlayGhostHowl() {
        audioSource.PlayOneShot(ghostHowl);
    }
    
    /// <summary>
    /// Time.time after which Update takes the next thumbnail. Because it starts at 0, the first
    /// capture happens on the first frame a recording is active.
    /// </summary>
    private float _thumbnailTime;

    /// <summary>
    /// Publishes instance before anything else, so later uses of Main.instance resolve to this
    /// object. It then resets the session flags for recording and sign-in for this launch and hooks
    /// the four Everyplay events.
    /// </summary>
    void Awake() {
        instance = this;
        // Translations load here, before any state calls Tr.anslate.
        Tr.LoadFromTextAsset("Language");
        
        machine = new Fenvaria.ObjectStateMachine<Main>(this);
        
        audioSource = this.GetComponent<AudioSource>();
        
        session.Set<bool>("readyForRecording", false);
        session.Set<bool>("hasRecReplay", false);
        session.Set<bool>("gpgConnected", false);

        Everyplay.ReadyForRecording += OnReadyForRecording;
        Everyplay.RecordingStarted += OnRecordingStarted;
        Everyplay.RecordingStopped += OnRecordingStopped;
        Everyplay.ThumbnailTextureReady += OnThumbnailReady;
        
        SocialNetworksUtils.facebookName = "ExampleGames";
        SocialNetworksUtils.facebookPageId = "FACEBOOK_PAGE_ID";
        SocialNetworksUtils.twitterName = "ExampleGames";
        
        // The player stays inactive through the menus; DoActuallyPlay activates it when a run
        // begins.
        player.gameObject.SetActive(false);
    }

    void Start() {
        // Compared against the stored app.version. Any saved value below it, such as 0 on a fresh
        // install, runs the upgrade block: controlsFullscreen is reset to false and 200 is stored,
        // so later launches take the else branch.
        const int VERSION_NUMBER = 200;
        
        int curVersion = settings.Get<int>("app.version", 0);
        
        if (curVersion < VERSION_NUMBER) {
            print("[u] Upgrading from version " + curVersion + " to " + VERSION_NUMBER);
            settings.Set<bool>("controlsFullscreen", false);
            settings.Set<int>("app.version", VERSION_NUMBER);
        }
        else {
            print("[u] App has not been updated");
        }
        
        // Subscribed before the full ApplyConfig and ApplySettings passes below; after that, each
        // changed key is applied again on its own through the handlers.
        config.changed += HandleConfigChanged;
        settings.changed += HandleSettingsChanged;

        instance.googleAnalytics.LogEvent("App", "Boot", string.Empty, 0);
        
        Debug.Log("[i] Starting AdManager");
        // Sets adManager.haveAds from the stored premium flag before the boot event is logged as
        // premium or free.
        CheckLove();
        if (settings.Get<bool>("love", false))
        {
            instance.googleAnalytics.LogEvent("App", "BootPremium", string.Empty, 0);
        }
        else
        {
            instance.googleAnalytics.LogEvent("App", "BootFree", string.Empty, 0);
        }

        iabManager.notify += HandleIABManagerNotify;
        achievementsManager.notify += HandleAchievementsManagerNotify;
        socialManager.notify += HandleSocialManagerNotify;
        
        ApplyConfig();
        ApplySettings();
        // The state machine starts only after the configuration, settings and manager
        // subscriptions are in place.
        machine.Enter(new MenuState());
    }

    /// <summary>
    /// Reports once achievement data has loaded, so the unlock loop in
    /// ReportProgressesAndScoresToSocialManager has achievements to walk.
    /// </summary>
    void HandleAchievementsManagerNotify(Fenvaria.AchievementsManager.Message what, object[] args)
    {
        if (what == Fenvaria.AchievementsManager.Message.Loaded)
        {
            ReportProgressesAndScoresToSocialManager();
        }
    }

    /// <summary>
    /// On connect, the event is labelled auto if gpgLoginAtStartup was already true and manual
    /// otherwise. The flag is then set, so MenuState signs in automatically on later launches. On
    /// disconnect only the session flag is cleared, and the startup preference stays.
    /// </summary>
    void HandleSocialManagerNotify(Fenvaria.SocialManager.Message what, object[] args) {
        if (what == Fenvaria.SocialManager.Message.Connected) {
            instance.googleAnalytics.LogEvent("App", "GPG.Connected", settings.Get<bool>("gpgLoginAtStartup", false) ? "auto" : "manual", 0);
            settings.Set<bool>("gpgLoginAtStartup", true);
            session.Set<bool>("gpgConnected", true);
            ReportProgressesAndScoresToSocialManager();
        }
        else if (what == Fenvaria.SocialManager.Message.Disconnected) {
            session.Set<bool>("gpgConnected", false);
        }
    }

    /// <summary>
    /// Sends the stored high score and unlocks each achievement that has a Google Play id and
    /// hasBeenAchieved set. It runs on connect, on achievements load and at every game over, so the
    /// same values can be reported more than once.
    /// </summary>
    void ReportProgressesAndScoresToSocialManager()
    {
        Debug.Log("[i] Reporting progresses and scores to social manager...");
            
        // Scores

        long score = settings.Get<int>("highscore", 0);
        // A stored score of 0, meaning none yet, is not reported. The int is widened to long for
        // ReportScore.
        if (score > 0)
        {
            socialManager.ReportScore("LEADERBOARD_ID_HIGHSCORE", score);

            // The second leaderboard receives the same score only while player.isKingOfHell is
            // true at the time of the report.
            if (instance.player.isKingOfHell)
            {
                socialManager.ReportScore("LEADERBOARD_ID_KING_OF_HELL", score);
            }
        }

        // Achievements

        foreach (var achievement in achievementsManager.achievements)
        {
            if (!String.IsNullOrEmpty(achievement.googlePlayId) && achievement.hasBeenAchieved)
            {
                socialManager.UnlockAchievement(achievement.googlePlayId);
            }
        }
    }
    
    /// <summary>
    /// The persistent love flag marks a premium purchase or redeemed coupon; ads are on exactly
    /// when it is false or absent.
    /// </summary>
    void CheckLove() {
        bool love = settings.Get<bool>("love", false);
        if (!love) {
            adManager.haveAds = true;
        } else {
            adManager.haveAds = false;
        }
    }

    void HandleConfigChanged(string key) {
        ApplyConfig(key);
    }

    /// <summary>
    /// A null key applies every config entry handled here and is used once from Start. A named key
    /// runs only its matching branch, and other keys do nothing beyond the log line. Each Get
    /// default applies when the store lacks the key; for example, changeDistance falls back to 250.
    /// </summary>
    void ApplyConfig(string key = null) {
        bool all = (key == null);

        if (all) {
            Debug.Log("[i] Applying remote configuration from Config store");
        }
        else {
            Debug.Log("[i] Config key " + key + " changed");
        }

        if (all || key == "SocialNetworksUtils.facebookUseKatanaFacewebModalUriScheme") {
            SocialNetworksUtils.facebookUseKatanaFacewebModalUriScheme = config.Get<bool>("SocialNetworksUtils.facebookUseKatanaFacewebModalUriScheme", false);
        }

        if (all || key == "adconf") {
            // The ad manager is reconfigured from the XML element, then Refill runs so ads load
            // under the new settings.
            adManager.Configure(config.Get<XElement>("adconf", null));
            adManager.Refill();
        }

        if (all || key == "ColorManager.offset") {
            colorManager.offset = config.Get<int>("ColorManager.offset", 0);
        }

        if (all || key == "ColorManager.changeDaily") {
            colorManager.changeDaily = config.Get<bool>("ColorManager.changeDaily", true);
        }

        if (all || key == "ColorManager.changeDistance") {
            colorManager.changeDistance = config.Get<float>("ColorManager.changeDistance", 250);
        }
    }

    void HandleSettingsChanged(string key) {
        ApplySettings(key);
    }
    
    /// <summary>
    /// Like ApplyConfig, a null key means everything. The effects flag defaults to false, so the
    /// listener is muted (volume 0) until the option is switched on, and volume 1 once it is.
    /// </summary>
    void ApplySettings(string key = null) {
        bool all = (key == null);
        
        if (all || key == "effects") {
            AudioListener.volume = settings.Get<bool>("effects", false) ? 1f : 0f;
        }
        else if (all || key == "love") {
            // A change to love re-evaluates whether ads are shown.
            CheckLove();
        }
    }

    /// <summary>
    /// Turns billing events into the love flag. Writing love to the settings store reaches
    /// CheckLove through HandleSettingsChanged when the store reports the change.
    /// </summary>
    void HandleIABManagerNotify(Fenvaria.IABManager.Message what, params object[] args) {
        if (what == Fenvaria.IABManager.Message.InventoryRefreshed) {
            // A refreshed inventory with a premium purchase sets love. Without one, the flag is
            // left as it is rather than cleared.
            if (iabManager.inventory != null) {
                OnePF.Purchase premium = iabManager.inventory.GetPurchase("premium");
                instance.googleAnalytics.LogEvent("App", "HandleIABManagerNotify.InventoryRefreshed", string.Empty, 0);

                if (premium != null) {
                    instance.googleAnalytics.LogEvent("App", "HandleIABManagerNotify.InventoryRefreshed.HasPremium", string.Empty, 0);
                    settings.Set<bool>("love", true);
                } else {
                    instance.googleAnalytics.LogEvent("App", "HandleIABManagerNotify.InventoryRefreshed.HasNoPremium", string.Empty, 0);
                }
            } else {
                instance.googleAnalytics.LogEvent("App", "HandleIABManagerNotify.InventoryRefreshed.ErrorNoInventory", string.Empty, 0);
            }
        }
        else if (what == Fenvaria.IABManager.Message.PurchaseSucceeded) {
            // Purchase and consume messages carry the sku as their first argument; only the
            // premium sku changes state, and others are logged and ignored.
            string sku = (string)args[0];
            Debug.Log("[i] Purchase succeeded, sku: " + sku);
            Debug.Log("[i] inventory now: " + iabManager.inventory);
            googleAnalytics.LogEvent("App", "IAP Purchase Succeeded", sku, 0);

            if (sku == "premium") {
                settings.Set<bool>("love", true);
            } else {
                Debug.LogWarning("[!] Purchased unhandled sku " + sku + ", ignoring");
            }
        }
        else if (what == Fenvaria.IABManager.Message.PurchaseFailed) {
            string sku = (string)args[0];
            googleAnalytics.LogEvent("App", "IAP Purchase Failed", sku, 0);
            Debug.Log("[i] Purchase failed, sku: " + sku);
        }
        else if (what == Fenvaria.IABManager.Message.ConsumeSucceeded) {
            string sku = (string)args[0];
            Debug.Log("[i] Consume succeeded, sku: " + sku);
            googleAnalytics.LogEvent("App", "IAP Consume Succeeded", sku, 0);

            // Consuming premium clears love, which turns ads back on.
            if (sku == "premium") {
                settings.Set<bool>("love", false);
            } else {
                Debug.LogWarning("[!] Consumed unhandled sku " + sku + ", ignoring");
            }
        }
        else if (what == Fenvaria.IABManager.Message.ConsumeFailed) {
            string sku = (string)args[0];
            googleAnalytics.LogEvent("App", "IAP Consume Failed", sku, 0);
            Debug.Log("[i] Consume failed, sku: " + sku);
        }
        else {
            // Any other message type is only logged to analytics.
            instance.googleAnalytics.LogEvent("App", "HandleIABManagerNotify.UnhandledCase", what.ToString(), 0);
        }
    }
    
    /// <summary>
    /// Creates the thumbnail target texture once, on the first ready callback. Dividing the short
    /// screen side by the long one keeps the ratio at or below 1 in either orientation: on
    /// 1920x1080 it is 1080/1920 = 0.5625, so a thumbnailWidth of 320 gives a 320x180 texture.
    /// </summary>
    void OnReadyForRecording(bool b) {
        print("Everyplay ready for recording ->" + b);
        session.Set<bool>("readyForRecording", b);
        
        if (thumbnailTexture == null) {
            float rev_aspect = Mathf.Min(Screen.width, Screen.height) / (float)Mathf.Max(Screen.width, Screen.height);
            int thumbnailHeight = (int)(thumbnailWidth * rev_aspect);
            thumbnailTexture = new Texture2D(thumbnailWidth, thumbnailHeight, TextureFormat.ARGB32, false);
            thumbnailTexture.wrapMode = TextureWrapMode.Clamp;
            Debug.Log("[i] EveryplayHelper: thumbnail texture size: " + thumbnailWidth + "x" + thumbnailHeight);
            // Handing the texture to Everyplay makes later TakeThumbnail calls render into it; the
            // same texture is shown in thumbnailImage.
            Everyplay.SetThumbnailTargetTexture(thumbnailTexture);
            thumbnailImage.texture = thumbnailTexture;
        }
    }

    void OnRecordingStarted() {
    }

    /// <summary>
    /// Portrait thumbnails are displayed rotated -90 degrees about z and scaled to 0.75, and
    /// landscape ones reset to identity. SetNativeSize then sizes the image to the texture's pixel
    /// dimensions.
    /// </summary>
    void OnRecordingStopped() {
        if (thumbnailIsPortrait) {
            thumbnailImage.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
            thumbnailImage.transform.localRotation = Quaternion.AngleAxis(-90f, Vector3.forward);
        } else {
            thumbnailImage.transform.localScale = new Vector3(1f, 1f, 1f);
            thumbnailImage.transform.localRotation = Quaternion.identity;
        }
        
        thumbnailImage.texture = thumbnailTexture;
        thumbnailImage.SetNativeSize();
    }

    /// <summary>
    /// Only records the texture and its orientation; OnRecordingStopped applies them to the
    /// on-screen image.
    /// </summary>
    void OnThumbnailReady(Texture2D texture, bool portrait) {
        thumbnailTexture = texture;
        thumbnailIsPortrait = portrait;
    }

    /// <summary>
    /// Every frame the active state receives an Update trigger; ContinueRunState uses this to time
    /// its countdown.
    /// </summary>
    void Update() {
        machine.Trigger("Update");

        if (Input.GetKeyDown(KeyCode.Escape)) {
            machine.Trigger("Back");
        }

        // Captures at most once per thumbnailInterval: with an interval of 5, a capture at 12.0
        // schedules the next one for after 17.0.
        if (Everyplay.IsRecording() && Time.time > _thumbnailTime) {
            Everyplay.TakeThumbnail();
            _thumbnailTime = Time.time + thumbnailInterval;
        }
    }
    
    /// <summary>
    /// Single-string entry point for UI events; it logs the name and delegates to Trigger with no
    /// arguments.
    /// </summary>
    public void UiTrigger(string trigger) {
        Debug.Log("uitrigger:" + trigger);
        Trigger(trigger);
    }

    /// <summary>
    /// Handles app-wide actions here whatever the current state is, then always forwards the
    /// trigger and its arguments to the state machine, so states also see these names (for example
    /// RedeemCoupon and ToggleRecReplay).
    /// </summary>
    public void Trigger(string trigger, params object[] args) {
        if (trigger == "Achievements") {
            instance.googleAnalytics.LogEvent("App", "GPG.ShowAchievements", string.Empty, 0);
            socialManager.ShowAchievementsUI();
        }
        else if (trigger == "Leaderboard") {
            instance.googleAnalytics.LogEvent("App", "GPG.ShowLeaderboards", string.Empty, 0);
            socialManager.ShowLeaderboardUI();
        }
        else if (trigger == "SignOutFromGooglePlayGames") {
            instance.googleAnalytics.LogEvent("App", "GPG.SignOut", string.Empty, 0);
            socialManager.Logout();
        }
        else if (trigger == "RateApp") {
            instance.googleAnalytics.LogEvent("App", "Rate", string.Empty, 0);
            Application.OpenURL("market://details?id=com.example.ZigZagInHell");
        }
        else if (trigger == "RemoveAds") {
            instance.googleAnalytics.LogEvent("App", "RemoveAds", string.Empty, 0);
            Debug.Log("[i] Clicked RemoveAds button");
            // The purchase flow starts only when the premium flag is not already set.
            if (!settings.Get<bool>("love", false)) {
                iabManager.Purchase("premium");
            }
        }
        else if (trigger == "facebook") {
            instance.googleAnalytics.LogEvent("App", "Social.VisitProfile", "facebook", 0);
            SocialNetworksUtils.OpenFacebook();
        }
        else if (trigger == "twitter") {
            instance.googleAnalytics.LogEvent("App", "Social.VisitProfile", "twitter", 0);
            SocialNetworksUtils.OpenTwitter();
        }
        else if (trigger == "googleplus") {
            instance.googleAnalytics.LogEvent("App", "Social.VisitProfile", "googleplus", 0);
            Application.OpenURL("http://google.com/+ExampleGames");
        }
        else if (trigger == "ShowSite") {
            instance.googleAnalytics.LogEvent("App", "OpenURL", "http://www.examplegames.example", 0);
            Application.OpenURL("http://www.examplegames.example");
        }
        else if (trigger == "DebugResetCoupons") {
            // Consumes every coupon and clears the premium flag, which turns ads back on through
            // the settings change handler.
            coupons.ConsumeAllCoupons();
            settings.Set<bool>("love", false);
        }

        machine.Trigger(trigger, args);
    }

    /// <summary>
    /// A continue keeps the track as it is and resets only the player, with cont passed through; a
    /// new run resets the track first.
    /// </summary>
    public void Reset(bool cont = false) {
        if (!cont) {
            track.Reset();
        }
        player.Reset(cont);
    }
    
    /// <summary>
    /// Spawns the text 5 units above the point, grows it from 0.01 to 0.3 over 0.3 s, moves it to 6
    /// units above over 2 s with ease-out, and fades its alpha to 0 over 2.3 s.
    /// </summary>
    public void DoFloatingText(string text, Vector3 where)
    {
        GameObject o = GameObject.Instantiate(instance.floatingText);
        o.transform.position = where + 5f * Vector3.up;
        o.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        o.SetActive(true);

        FloatingText ft = o.GetComponent<FloatingText>();
        ft.text = text;

        LeanTween.scale(o, new Vector3(0.3f, 0.3f, 1f), 0.3f);
        LeanTween.move(o, where + 6f * Vector3.up, 2f).setEase(LeanTweenType.easeOutQuad);
        LeanTween.alpha(o, 0f, 2.3F);
    }
    
    /// <summary>
    /// Root state: shows the menu layer, hides the gameplay and pause layers, refreshes the
    /// rewarded-video flag, then pushes the title page.
    /// </summary>
    class MenuState : Fenvaria.ObjectState<Main> {
        public override void OnEnter(params object[] args) {
            instance.menuLayer.gameObject.SetActive(true);
            instance.gameplayPage.gameObject.SetActive(false);
            instance.pauseLayer.gameObject.SetActive(false);

            instance.UpdateCanShowRewardedVideo();
        
            Enter(new TitlePageState());
            
            // Automatic sign-in runs only after an earlier connect has set gpgLoginAtStartup. A
            // failed login clears the flag, so the next launch does not try again on its own.
            if (instance.settings.Get<bool>("gpgLoginAtStartup", false)) {
                instance.socialManager.Login((bool ok) => {
                    if (!ok) {
                        instance.settings.Set<bool>("gpgLoginAtStartup", false);
                    }
                });
            }
        }

        public override void OnResume(Fenvaria.ObjectState<Main> prevState, object retval) {
            instance.menuLayer.gameObject.SetActive(true);
        }

        /// <summary>
        /// Opens the Everyplay UI for WatchReplays and returns false in every case.
        /// </summary>
        public override bool OnTrigger(string trigger, params object[] args) {
            if (trigger == "WatchReplays") {
                instance.googleAnalytics.LogEvent("App", "Everyplay.WatchReplays", string.Empty, 0);
                Everyplay.Show();
            }

            return false;
        }
    }

    class TitlePageState : Fenvaria.ObjectState<Main> {
        /// <summary>
        /// Belongs to this state object. MenuState creates a new TitlePageState on each entry, so
        /// the howl plays on the first show after each menu entry, not on returns from pushed
        /// states.
        /// </summary>
        private bool _firstShow = true;
        
        public override void OnEnter(params object[] args) {
            instance.pageSwitcher.Show(instance.titlePage, true, delegate() {
                instance.adManager.Enter ("homescreen");
                
                if (_firstShow) {
                    _firstShow = false;
                    instance.PlayGhostHowl();
                }

                instance.googleAnalytics.LogScreen("Homescreen");
            });
        }

        /// <summary>
        /// Leaves the homescreen ad placement whenever another state is pushed on top.
        /// </summary>
        public override void OnSuspend(Fenvaria.ObjectState<Main> nextState) {
            instance.adManager.Leave ();
        }

        /// <summary>
        /// Re-enters the homescreen placement only when the state returning control is
        /// GameoverState; returns from other states show the page without it.
        /// </summary>
        public override void OnResume(Fenvaria.ObjectState<Main> prevState, object retval) {
            instance.pageSwitcher.Show(instance.titlePage, false, delegate() {
                if (prevState is GameoverState) {
                    instance.adManager.Enter("homescreen");
                }
            });
        }
        
        public override bool OnTrigger(string trigger, params object[] args) {
            if (trigger == "Play") {
                Enter(new PlayState());
            }
            else if (trigger == "Options") {
                Enter(new OptionsPageState());
                return true;
            }
            else if (trigger == "Back") {
                Enter(new ConfirmQuitState());
                return true;
            }
            else if (trigger == "RedeemCoupon") {
                instance.googleAnalytics.LogEvent("App", "ClickedRedeemCoupon", "TitlePage", 0);
                Enter(new CouponsPageState());
                return true;
            }
            else if (trigger == "ShowRewardedVideo") {
                instance.googleAnalytics.LogEvent("App", "ClickedShowRewardedVideo", "TitlePage", 0);
                
                // Availability is checked again at click time instead of trusting the cached
                // canShowRewardedVideo.
                if (instance.rewardedVideoManager.CanRun()) {
                    instance.rewardedVideoManager.Run();
                }
                
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Each entry resets the label to its call to action and empties the input field.
    /// </summary>
    class CouponsPageState : Fenvaria.ObjectState<Main> {
        public override void OnEnter(params object[] args) {
            instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.cta");
            instance.couponsPageInputField.text = string.Empty;
            
            instance.pageSwitcher.Show(instance.couponsPage, true, delegate() {
                instance.googleAnalytics.LogScreen("Coupons");
            });
        }
        
        public override void OnExit() {
        }

        public override bool OnTrigger(string trigger, params object[] args) {
            if (trigger == "GetCoupon") {
                instance.googleAnalytics.LogEvent("App", "GetCoupon", string.Empty, 0);
                
                // The URL comes from remote config; when the key is unset the Get returns null and
                // nothing opens.
                string s = instance.config.Get<string>("Coupons.GetCouponUrl", null);
                
                if (s != null) {
                    Debug.Log("[i] Get coupon, opening url " + s);
                    Application.OpenURL(s);
                }
                
                return true;
            }
            else if (trigger == "RedeemCoupon") {
                string code = instance.couponsPageInputField.text;
                Debug.Log("[i] Redeem coupon code: [" + code + "]");

                // An empty code is ignored; otherwise RedeemState is pushed and reports its result
                // through the page label.
                if (!String.IsNullOrEmpty(code)) {
                    Enter(new RedeemState(code));
                }
                
                return true;
            }
            else if (trigger == "Back") {
                Exit();
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Subscribes to the three outcomes on entry and unsubscribes on exit, so handlers never
    /// outlive the state. Every outcome ends the state, and only a completed video grants 3
    /// credits, which also recomputes canContinueRun.
    /// </summary>
    class ChartboostRewardedVideoState : Fenvaria.ObjectState<Main> {
        public override void OnEnter(params object[] args) {
            print("RewardedVideoState entered");
            ChartboostSDK.Chartboost.didCompleteRewardedVideo += Chartboost_didCompleteRewardedVideo;
            ChartboostSDK.Chartboost.didCloseRewardedVideo += Chartboost_didCloseRewardedVideo;
            ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += Chartboost_didFailToLoadRewardedVideo;
            print("calling showRewardedVideo");
            ChartboostSDK.Chartboost.showRewardedVideo(ChartboostSDK.CBLocation.MainMenu);
        }

        public override void OnExit() {
            print("RewardedVideoState exiting");
            ChartboostSDK.Chartboost.didCompleteRewardedVideo -= Chartboost_didCompleteRewardedVideo;
            ChartboostSDK.Chartboost.didCloseRewardedVideo -= Chartboost_didCloseRewardedVideo;
            ChartboostSDK.Chartboost.didFailToLoadRewardedVideo -= Chartboost_didFailToLoadRewardedVideo;
        }

        void Chartboost_didFailToLoadRewardedVideo(ChartboostSDK.CBLocation arg1, ChartboostSDK.CBImpressionError arg2) {
            print("Failed to load rewarded video, error:" + arg2.ToString());
            Exit();
        }

        void Chartboost_didCloseRewardedVideo(ChartboostSDK.CBLocation obj) {
            print("Rewarded video closed");
            Exit();
        }

        void Chartboost_didCompleteRewardedVideo(ChartboostSDK.CBLocation arg1, int arg2) {
            print("Rewarded video completed");
            instance.GiveCredits(3);
            Exit();
        }
    }

    /// <summary>
    /// Redeems one code: first a local check, then an asynchronous request whose outcome arrives
    /// through CouponManager events.
    /// </summary>
    class RedeemState : Fenvaria.ObjectState<Main> {
        public readonly string code;

        public RedeemState(string code) {
            this.code = code;
        }

        public override void OnEnter(params object[] args) {
            instance.googleAnalytics.LogEvent("App", "RedeemCoupon", code, 0);

            instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.wait");

            // A local error ends the state at once through HandleRedeemFailed, without subscribing
            // to the manager's events.
            var error = instance.coupons.CanRedeem(code);
            
            if (error != Fenvaria.CouponManager.Error.Ok) {
                HandleRedeemFailed(code, error);
            }
            else {
                instance.coupons.redeemSuccess += HandleRedeemSuccess;
                instance.coupons.redeemFailed += HandleRedeemFailed;
                instance.coupons.Redeem(code);
            }
        }
        
        /// <summary>
        /// Removing a handler that was never added has no effect on a C# event, so this also covers
        /// the early-failure path.
        /// </summary>
        public override void OnExit() {
            instance.coupons.redeemSuccess -= HandleRedeemSuccess;
            instance.coupons.redeemFailed -= HandleRedeemFailed;
        }
        
        /// <summary>
        /// A remove-ads payload sets the premium flag; any other payload only changes the label.
        /// The message stays visible after exit because CouponsPageState resets the label only in
        /// OnEnter.
        /// </summary>
        void HandleRedeemSuccess(string code, string payload) {
            if (payload == "remove-ads") {
                instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.ads-removed");
                instance.settings.Set<bool>("love", true);
            }
            else {
                instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.no-payload");
            }

            Exit();
        }
        
        /// <summary>
        /// Each known error has its own label. Any other value, including failures that are not one
        /// of these four, gets the network-or-server text.
        /// </summary>
        void HandleRedeemFailed(string code, Fenvaria.CouponManager.Error error) {
            if (error == Fenvaria.CouponManager.Error.AlreadyRedeemed) {
                instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.already-redeemed");
            }
            else if (error == Fenvaria.CouponManager.Error.InvalidCode) {
                instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.invalid");
            }
            else if (error == Fenvaria.CouponManager.Error.Unknown) {
                instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.unknown");
            }
            else if (error == Fenvaria.CouponManager.Error.Expired) {
                instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.expired");
            }
            else {
                instance.couponsPageLabel.text = Tr.anslate(".coupons-page.label.network-or-server-error");
            }

            Exit();
        }
    }
    
    /// <summary>
    /// The quit dialog layer is visible exactly while this state is active. Only ConfirmQuit and
    /// CancelQuit are consumed.
    /// </summary>
    class ConfirmQuitState : Fenvaria.ObjectState<Main> {
        public override void OnEnter(params object[] args) {
            instance.quitLayer.gameObject.SetActive(true);
        }
        
        public override void OnExit() {
            instance.quitLayer.gameObject.SetActive(false);
        }

        public override bool OnTrigger(string trigger, params object[] args) {
            if (trigger == "ConfirmQuit") {
                Application.Quit();
                return true;
            }
            else if (trigger == "CancelQuit") {
                Exit();
                return true;
            }

            return false;
        }
    }
    
    /// <summary>
    /// Each toggle flips a boolean setting whose absent value reads as false, and the store's
    /// change reaches ApplySettings for effects. Only Back returns true.
    /// </summary>
    class OptionsPageState : Fenvaria.ObjectState<Main> {
        public override void OnEnter(params object[] args) {
            instance.pageSwitcher.Show(instance.optionsPage, true, delegate() {
                instance.googleAnalytics.LogScreen("Options");
            });
        }

        public override bool OnTrigger(string trigger, params object[] args) {
            if (trigger == "Back") {
                Exit();
                return true;
            } else if (trigger == "ToggleMusic") {
                instance.settings.Set<bool>("music", !instance.settings.Get<bool>("music", false));
            } else if (trigger == "ToggleEffects") {
                instance.settings.Set<bool>("effects", !instance.settings.Get<bool>("effects", false));
            } else if (trigger == "ToggleControlsRighthanded") {
                instance.settings.Set<bool>("controlsRighthanded", !instance.settings.Get<bool>("controlsRighthanded", false));
            } else if (trigger == "ToggleRecReplay") {
                instance.ToggleRecReplay();
            } else if (trigger == "ToggleControlsFullscreen") {
                instance.settings.Set<bool>("controlsFullscreen", !instance.settings.Get<bool>("controlsFullscreen", false));
            }
            return false;
        }
    }

    class PlayState : Fenvaria.ObjectState<Main> {
        /// <summary>
        /// _startTime marks when play began. _continue selects a resumed run over a fresh one,
        /// _paused tracks the pause overlay, and _aborting marks a player-requested end.
        /// </summary>
        float _startTime;
        bool _continue;
        bool _paused;
        bool _aborting;

        public PlayState(bool cont = false) {
            _continue = cont;
        }
        
        public override void OnEnter(params object[] args) {
            // The hellometer starts empty for every run, continued or not.
            instance.colorManager.playGhostHowlOnThemeChange = true;
            instance.hellometer.fillAmount = 0f;

            // Play starts only after the gameplay page has finished showing. A continue first
            // pushes ContinueRunState and starts play from OnResume; a fresh run zeroes the
            // continues used and recomputes canContinueRun.
            instance.pageSwitcher.Show(instance.gameplayPage, true, delegate() {
                if (_continue) {
                    // continue game
                    Enter(new ContinueRunState());
                }
                else {
                    // new game
                    instance.continuesUsedDuringCurrentRun = 0;
                    instance.UpdateCanContinueRun();
                    
                    DoActuallyPlay();
                }
            });
        }

        /// <summary>
        /// Only the end of the continue countdown starts play here.
        /// </summary>
        public override void OnResume(Fenvaria.ObjectState<Main> prevState, object retval) {
            if (prevState is ContinueRunState) {
                DoActuallyPlay();
            }
        }
        
        /// <summary>
        /// Order matters: recording starts first, then the start time is taken, the world is reset
        /// (keeping the track on a continue), the needed track parts are built, and the player is
        /// activated.
        /// </summary>
        void DoActuallyPlay() {
            instance.googleAnalytics.LogScreen("Play");
            
            if (Everyplay.IsRecordingSupported()) {
                if (instance.settings.Get<bool>("recReplay", false)) {
                    Everyplay.StartRecording();
                }
            }

            _startTime = Time.time;

            instance.Reset(_continue);
            instance.track.CreateNeededParts();
            
            instance.player.gameObject.SetActive(true);
            
            // The help layer appears only with fullscreen controls and only until it has been
            // shown once; a five-second sequence then hides it and sets gameplayHelpShown.
            if (instance.settings.Get<bool>("controlsFullscreen", false) && !instance.gameplayHelpShown) {
                instance.gameplayPageControlsHelpLayer.SetActive(true);

                Fenvaria.ProcedureSequence p = new Fenvaria.ProcedureSequence(
                    new Fenvaria.ProcedureWaitForSeconds(5.0f),
                    new Fenvaria.ProcedureAction(delegate() {
                        instance.gameplayPageControlsHelpLayer.SetActive(false);
                        instance.gameplayHelpShown = true;
                    })
                );
                
                p.Start();
            }
        }

        public override void OnExit() {
        }

        /// <summary>
        /// Calls are idempotent. A time scale of 0 freezes scaled time, and with it the game, while
        /// the pause layer is up.
        /// </summary>
        void Pause() {
            if (_paused) {
                return;
            }

            instance.pauseLayer.gameObject.SetActive(true);
            _paused = true;
            Time.timeScale = 0f;
        }

        void Unpause() {
            if (!_paused) {
                return;
            }

            instance.pauseLayer.gameObject.SetActive(false);
            _paused = false;
            Time.timeScale = 1f;
        }

        /// <summary>
        /// _aborting is set before the player dies, so a Died trigger arriving meanwhile is not
        /// turned into a move to GameoverState. Unpause runs first so the time scale is back to 1
        /// before leaving.
        /// </summary>
        void Abort() {
            _aborting = true;
            this.Unpause();
            instance.player.Die(0);
            Exit();
        }

        /// <summary>
        /// Died moves to game over unless aborting; KingOfHell plays two sounds, the second at half
        /// volume, and shows the achievement banner for 5 seconds; Back toggles the pause.
        /// </summary>
        public override bool OnTrigger(string trigger, params object[] args) {
            if (trigger == "Died") {
                if (!_aborting) {
                    GoTo(new GameoverState());
                    return true;
                }
            }
            else if (trigger == "KingOfHell") {
                instance.audioSource.PlayOneShot(instance.evilLaugh);
                instance.audioSource.PlayOneShot(instance.danger1, 0.5F);
                instance.achievementMessage.Show(5.0f, Tr.anslate(".KING-OF-HELL"), instance.kingOfHellAchievementIcon);
            }
            else if (trigger == "Resume") {
                Unpause();
                return true;
            } else if (trigger == "Abort") {
                Abort();
                return true;
            } else if (trigger == "Back") {
                if (!_paused) {
                    Pause();
                } else {
                    Unpause();
                }
                return true;
            }

            return false;
        }
    }
    
    /// <summary>
    /// Spends one continue and one credit on entry, points the camera at the player's safe
    /// position, marks that spot, and counts down 3 seconds before returning to PlayState.
    /// </summary>
    class ContinueRunState : Fenvaria.ObjectState<Main> {
        float _endTime;
        
        public override void OnEnter(params object[] args) {
            ++instance.continuesUsedDuringCurrentRun;
            instance.TakeCredits(1);
            
            _endTime = Time.time + 3f;
        
            Player.SafePosition sp = instance.player.GetSafePosition();
            
            instance.mainCamera.cameraMode = MainCamera.Mode.TrackTarget;
            instance.mainCamera.target = sp.position;

            // Place marker to indicate the continue spot
            
            GameObject c = GameObject.Instantiate(instance.continueMarker);
            // Parenting with worldPositionStays false and then setting the world position keeps
            // the marker attached to its track part, 0.05 above the safe spot.
            c.transform.SetParent(sp.trackPart.gameObject.transform, false);

            Vector3 at = sp.position;
            at.y += 0.05f;
            c.transform.position = at;
        }

        /// <summary>
        /// Returns true for every Update trigger. On the first frame past _endTime it exits; for
        /// example, entering at 10.0 exits on the first frame after 13.0.
        /// </summary>
        public override bool OnTrigger(string trigger, params object[] args) {
            if (trigger == "Update") {
                if (Time.time > _endTime) {
                    Exit();
                    return true;
                } else {
                    return true;
                }
            }

            return false;
        }
        
        public override void OnExit() {
        }
    }

    /// <summary>
    /// Wraps up a run: removes continue markers, finalises any recording, saves records, reports to
    /// the social manager and analytics, then shows the gameover page.
    /// </summary>
    class GameoverState : Fenvaria.ObjectState<Main> {
        public override void OnEnter(params object[] args) {
            // Remove continue markers from play state
            
            GameObject[] gs = GameObject.FindGameObjectsWithTag("ContinueMarker");
            
            // Every object tagged ContinueMarker from this run is destroyed, including those
            // parented to track parts.
            foreach (GameObject g in gs) {
                Destroy(g);
            }
            
            instance.googleAnalytics.LogScreen("Gameover");
            
            if (Everyplay.IsRecording()) {
                Everyplay.StopRecording(); // Critical to enqueue native stop call before Everyplay.SetMetadata
                                           // The recording will probablay be processed after Everyplay.SetMetadata is called
                                           // but Everyplay plugin for Unity holds the metadata until it's needed
                                           
                Everyplay.SetMetadata("score", instance.player.score);
                Everyplay.SetMetadata("distance", Mathf.RoundToInt(instance.player.meters));
                
                instance.session.Set<bool>("hasRecReplay", true);
            }

            // Records are updated before the social report below, so the leaderboard receives a
            // new high score in the same pass.
            instance.UpdateHighscore(instance.player.score);
            instance.UpdateLongestRun(Mathf.RoundToInt(instance.player.meters));
                                     
            instance.ReportProgressesAndScoresToSocialManager();

            // The distance is rounded to whole meters for the analytics value; 152.6 becomes 153.
            long dist = Mathf.RoundToInt(instance.player.meters);
            instance.googleAnalytics.LogEvent("Game", "Run.Distance", string.Empty, dist);

            instance.UpdateCanShowRewardedVideo();
            
            instance.pageSwitcher.Show(instance.gameoverPage, true);
        }
        
        public override bool OnTrigger(string trigger, params object[] args) {
            if (trigger == "PlayAgain") {
                // With ads on, presses 1 and 2 go to the gameover ad placement. Press 3 shows the
                // video ad if none has been shown yet and AdColony has one ready, and otherwise
                // also falls back to the placement. If the ad manager is not idle after Enter,
                // play waits for the ad unit to close.
                if (instance.adManager.haveAds) {
                    instance.Video_Ad_Hits++;
                    
                    if (!instance.Video_Ad_Already_Showed && instance.Video_Ad_Hits % 3 == 0 && AdColonyHelper.instance.CanShowVideo()) {
                        GoTo(new VideoAdState()); // Show adcolony video
                    } else {
                        instance.adManager.Enter("gameover"); // Launch advertisement
                        if (!instance.adManager.isIdle) {
                            GoTo(new WaitForAdUnitToClose()); // Wait for ad to turn idle
                        } else {
                            GoTo(new PlayState()); // Actually play
                        }
                    }
                } else {
                    GoTo(new PlayState()); // Actually play
                }
            }
            else if (trigger == "ContinuePlaying") {
                // Continuing needs at least one credit. PlayState(true) then runs the countdown,
                // which spends it.
                if (instance.credits > 0) {
                    instance.googleAnalytics.LogEvent("Game", "ContinuePlaying", "ok", 0);
                    GoTo(new PlayState(true));
                }
                else {
                    instance.googleAnalytics.LogEvent("Game", "ContinuePlaying", "errorNotEnoughCredits", 0);
                }
            }
            else if (trigger == "WatchReplay") {
                instance.googleAnalytics.LogEvent("App", "Everyplay.WatchReplay", string.Empty, 0);
                Everyplay.PlayLastRecording();
            }
            else if (trigger == "ShareReplay") {
                instance.googleAnalytics.LogEvent("App", "Everyplay.ShareReplay", string.Empty, 0);
                Everyplay.ShowSharingModal();
            }
            else if (trigger == "Back") {
                Exit();
                return true;
            }
            else if (trigger == "ToggleRecReplay") {
                instance.ToggleRecReplay();
            }
            else if (trigger == "ShowRewardedVideo") {
                instance.googleAnalytics.LogEvent("App", "ClickedShowRewardedVideo", "GameoverPage", 0);

                if (instance.rewardedVideoManager.CanRun()) {
                    instance.rewardedVideoManager.Run();
                }

                return true;
            }
            
            return false;
        }
    }
    
    class VideoAdState : Fenvaria.ObjectState<Main> {
        /// <summary>
        /// Checks availability again on entry. On success it marks the video as shown and waits for
        /// the helper's Finished callback; on failure it logs the zone status and goes straight to
        /// play.
        /// </summary>
        public override void OnEnter(params object[] args) {
            if (AdColonyHelper.instance.CanShowVideo()) {
                Debug.Log("Startup video available!");
                instance.Video_Ad_Already_Showed = true;
                
                AdColonyHelper.instance.Finished = OnAdColonyHelperFinished;
                
                instance.googleAnalytics.LogEvent("App", "StartupVideo.Success", string.Empty, 0);
                
                AdColonyHelper.instance.ShowVideo();
            } else {
                Debug.Log("FAIL, VIDEO ZONE STATUS:" + AdColony.StatusForZone(AdColonyHelper.instance.adColonyZoneID2));
                
                Done();
            }
        }
        
        void OnAdColonyHelperFinished() {
            // The callback is cleared before moving on, so a later Finished from the helper does
            // not run this state's handler again.
            AdColonyHelper.instance.Finished = null;
            
            Done();
        }
        
        void Done() {
            GoTo(new PlayState());
        }
    }

    class WaitForAdUnitToClose : Fenvaria.ObjectState<Main> {
        /// <summary>
        /// Any close of the ad unit, clicked or not, starts a new PlayState; the handler is removed
        /// on exit.
        /// </summary>
        public override void OnEnter(params object[] args) {
            instance.adManager.adUnitClosed += HandleAdUnitClosed;
        }
        
        public override void OnExit() {
            instance.adManager.adUnitClosed -= HandleAdUnitClosed;
        }
        
        void HandleAdUnitClosed(Fenvaria.AdUnit adUnit, bool clicked) {
            GoTo(new PlayState());
        }
    }
}
