/*
 * Plays the whole game through the scene and host that GameTest starts. Tests click named buttons,
 * send taps and keys with host.Run, and move game time with host.Wait, host.Frame or WaitFor.
 * Results are read from scene objects, saved settings, the captured console output and the text
 * that host.Show prints. Tests that check what outlives a session call Restart, which keeps the
 * same saved settings file. Features that fetch over the network use the local server from
 * StartServer, whose address goes into CONFIG_URL or COUPONS_URL before StartGame.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Fenvaria;
using OnePF;
using UnityEngine;
using Xunit;

/// <summary>
/// The game, played through the example's scene and host.
/// </summary>
public class GameplayTests : GameTest {
    /// <summary>
    /// A first start upgrades the saved settings from version 0 to 200 and logs the boot events.
    /// After the restart, the same settings file has nothing left to upgrade.
    /// </summary>
    [Fact]
    public void StartShowsTitleWithDefaultsConfigAndLanguage() {
        StartGame();
        Assert.True(Shown("TitlePage"));
        Assert.Equal(200, main.settings.Get<int>("app.version"));
        Assert.True(main.settings.Get<bool>("effects"));
        Assert.Equal(2, main.adManager.locations.Count);
        Assert.Equal("Enter a coupon code", Tr.anslate(".coupons-page.label.cta"));
        var log = output.ToString();
        Assert.Contains("[u] Upgrading from version 0 to 200", log);
        Assert.Contains("[sound] ghostHowl", log);
        Assert.Contains("App/Boot", log);
        Assert.Contains("App/BootFree", log);
        Assert.Contains("InventoryRefreshed.HasNoPremium", log);

        Restart();
        Assert.Contains("[u] App has not been updated", output.ToString());
    }

    /// <summary>
    /// The gem worth 2, placed 3 m ahead on the track, makes sure the run scores at least 2.
    /// </summary>
    [Fact]
    public void RunLaysTrackTurnsCollectsAndDiesKeepingHighscore() {
        StartGame();
        Click("Play");
        WaitFor(() => player.gameObject.activeSelf, 3);
        Assert.True(main.track.parts.Count > 3);
        var start = player.transform.position;
        PlacePowerup(start + 3 * Vector3.forward, Powerup.PowerupType.Gem, 2);
        // The printed distance to the next turn should shrink by 4 m in half a second, which means
        // the player runs at 8 m/s.
        var nextTurn = NextTurn();
        host.Wait(0.5f);
        Assert.Equal(nextTurn - 4, NextTurn(), 0);
        // After sixteen turns and a fall, the last safe position must be on part 16 or later. The
        // score becomes the saved highscore, and host.Show prints the longest run as the meters
        // rounded.
        PlayRun(16);
        Assert.True(Shown("GameoverPage"));
        Assert.True(player.score >= 2);
        Assert.True(player.meters > 150);
        Assert.True(main.track.parts.IndexOf(player.GetSafePosition().trackPart) >= 16);
        Assert.Equal(player.score, main.settings.Get<int>("highscore"));
        Assert.Contains("LongestRun: " + Mathf.RoundToInt(player.meters) + "\n", host.Show());
        Assert.Contains("Game/Run.Distance", output.ToString());

        var highscore = player.score;
        Restart();
        Assert.Equal(highscore, main.highscore);
    }

    /// <summary>
    /// Takes the number from the "next turn in ... m" line that host.Show prints. It may be
    /// negative, and it is parsed with the invariant culture so the decimal point reads the same on
    /// every machine.
    /// </summary>
    float NextTurn() {
        var m = Regex.Match(host.Show(), @"next turn in (-?[0-9.]+) m");
        Assert.True(m.Success);
        return float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Escape pauses the run; while it is paused, a tap and a second of game time leave the player
    /// where it was. After Resume the player moves more than 5 m forward in a second. Abort from
    /// the pause goes back to the title and must leave timeScale at 1.
    /// </summary>
    [Fact]
    public void PauseResumeAndAbort() {
        StartGame();
        Click("Play");
        WaitFor(() => player.gameObject.activeSelf, 3);
        host.Run("key Escape");
        Assert.True(Shown("PauseLayer"));
        var at = player.transform.position;
        host.Run("tap");
        host.Wait(1);
        Assert.Equal(at, player.transform.position);
        Click("Resume");
        Assert.False(Shown("PauseLayer"));
        host.Wait(1);
        Assert.True(player.gameObject.activeSelf);
        Assert.True(player.transform.position.z > at.z + 5);
        host.Run("key Escape");
        Click("Abort");
        host.Wait(1);
        Assert.True(Shown("TitlePage"));
        Assert.False(player.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }

    /// <summary>
    /// With no credits, ContinuePlaying does nothing and the game-over page stays. With 3 credits,
    /// each continue costs one, aims the camera at the last safe position and places one
    /// ContinueMarker. The player comes back facing the safe direction, and the marker is gone
    /// after the next death. After two continues one credit is left, yet the button is disabled, so
    /// the per-run limit and not the credits stops it.
    /// </summary>
    [Fact]
    public void ContinueTakesCreditsPlacesMarkerAndStopsAtTheLimit() {
        StartGame();
        Click("Play");
        PlayRun(1);
        Click("ContinuePlaying");
        host.Wait(1);
        Assert.True(Shown("GameoverPage"));

        main.GiveCredits(3);
        for (int continues = 1; continues <= 2; continues++) {
            var safe = player.GetSafePosition();
            Click("ContinuePlaying");
            host.Wait(1);
            Assert.Equal(MainCamera.Mode.TrackTarget, main.mainCamera.cameraMode);
            Assert.Equal(safe.position, main.mainCamera.target);
            Assert.Single(GameObject.FindGameObjectsWithTag("ContinueMarker"));
            WaitFor(() => player.gameObject.activeSelf, 4);
            Assert.Equal(safe.direction, player.transform.forward);
            Assert.Equal(3 - continues, main.credits);
            Die();
            Assert.Empty(GameObject.FindGameObjectsWithTag("ContinueMarker"));
        }
        Assert.False(host.Button("ContinuePlaying") != null);
        Assert.Contains("[ContinuePlaying] (disabled)", host.Show());
    }

    /// <summary>
    /// Waits out whatever ad comes after PlayAgain. If the nag screen is up, the test waits 2
    /// seconds more before clicking its close button, then gives the game one second to go on.
    /// </summary>
    void CloseAnyAd() {
        host.Wait(0.5f);
        if (Shown("NagScreen")) {
            host.Wait(2);
            Click("NagClose");
        }
        host.Wait(1);
    }

    /// <summary>
    /// The first PlayAgain brings an interstitial at the gameover location, and the manager stays
    /// busy until it closes. Back to the title brings a chartboost interstitial at the homescreen.
    /// The third PlayAgain shows an AdColony video. Setting love to true turns ads off, so a later
    /// PlayAgain adds no impression and goes straight to gameplay.
    /// </summary>
    [Fact]
    public void InterstitialsAtGameoverAndHomescreenThenVideoOnThirdPlayAgain() {
        StartGame();
        var gameover = main.adManager.GetLocationById("gameover");
        var homescreen = main.adManager.GetLocationById("homescreen");
        Assert.Equal(0, homescreen.impressions);
        Click("Play");
        PlayRun(0);
        Click("PlayAgain");
        Assert.False(main.adManager.isIdle);
        CloseAnyAd();
        Assert.Equal(1, gameover.impressions);
        Assert.True(Shown("GameplayPage"));
        PlayRun(0);
        Click("Back");
        host.Wait(2);
        Assert.Equal(1, homescreen.impressions);
        Assert.Contains("[chartboost] interstitial shown at Home Screen", output.ToString());

        Click("Play");
        PlayRun(0);
        Click("PlayAgain");
        CloseAnyAd();
        PlayRun(0);
        Click("PlayAgain");
        host.Wait(1);
        Assert.Contains("[adcolony] video shown", output.ToString());
        Assert.True(Shown("GameplayPage"));

        main.settings.Set("love", true);
        Assert.False(main.adManager.haveAds);
        var shown = gameover.impressions;
        PlayRun(0);
        Click("PlayAgain");
        host.Wait(1);
        Assert.Equal(shown, gameover.impressions);
        Assert.True(Shown("GameplayPage"));
    }

    /// <summary>
    /// While the pre-popup is open no video can run. OK plays one, and the post popup reports 3
    /// credits. With an AdColony zone that does not exist, the fail popup shows noVideoMessage and
    /// the credits stay at 3.
    /// </summary>
    [Fact]
    public void RewardedVideoGivesCreditsOrShowsTheFailPopup() {
        StartGame();
        Click("ShowRewardedVideo");
        Assert.True(Shown("PrePopup"));
        Assert.False(main.rewardedVideoManager.CanRun());
        Click("PrePopupOk");
        host.Wait(0.5f);
        Assert.True(Shown("PostPopup"));
        Assert.Equal("You earned 3 credits", main.rewardedVideoManager.postPopupText.text);
        Assert.Equal(3, main.credits);
        Click("PostPopupOk");
        Assert.False(Shown("RewardedVideoLayer"));

        AdColonyHelper.instance.adColonyZoneID = "no-such-zone";
        Click("ShowRewardedVideo");
        Assert.True(Shown("FailPopup"));
        Assert.Equal(main.rewardedVideoManager.noVideoMessage, main.rewardedVideoManager.failPopupText.text);
        Click("FailPopupOk");
        Assert.Equal(3, main.credits);
    }

    /// <summary>
    /// Types the code into the coupon field and clicks redeem. It then waits until the label no
    /// longer shows the translated wait text and returns the answer shown.
    /// </summary>
    string Redeem(string code) {
        host.Run("type " + code);
        Click("RedeemCoupon");
        WaitFor(() => main.couponsPageLabel.text != Tr.anslate(".coupons-page.label.wait"));
        return main.couponsPageLabel.text;
    }

    /// <summary>
    /// Each line of the served codes file holds a code and a status; the noads line also has a
    /// third word, remove-ads, which the test expects to remove ads.
    /// </summary>
    [Fact]
    public void CouponsAnswerEachStatusAndDebugResetBringsAdsBack() {
        var url = StartServer("gift success\nold expired\nnoads success remove-ads\n");
        System.Environment.SetEnvironmentVariable("COUPONS_URL", url + "/services/codes");
        StartGame();
        // The first click on the title opens the coupons page; the second, with the field empty,
        // only asks for a code.
        Click("RedeemCoupon");
        host.Wait(1);
        Assert.True(Shown("CouponsPage"));
        Click("RedeemCoupon");
        Assert.Equal("Enter a coupon code", main.couponsPageLabel.text);
        Assert.Equal("Unknown coupon code", Redeem("nothing"));
        Assert.Equal("This coupon has expired", Redeem("old"));
        // Gift and gift count as the same code, so the second redemption is refused as already
        // redeemed.
        Assert.Equal("Coupon redeemed!", Redeem("Gift"));
        Assert.Equal("You have already redeemed this coupon", Redeem("gift"));
        Assert.Equal("Coupon redeemed: ads removed!", Redeem("noads"));
        Assert.True(main.settings.Get<bool>("love"));
        Assert.False(main.adManager.haveAds);

        Click("GetCoupon");
        Assert.Contains("[open url] http://www.examplegames.example/coupons", output.ToString());
        // The debug reset forgets every redeemed coupon and brings ads back.
        Click("DebugResetCoupons");
        Assert.Empty(main.coupons.GetCoupons());
        Assert.True(main.adManager.haveAds);

        // Nothing listens on port 1, so the redemption ends with the network error message.
        main.coupons.serviceUrl = "http://127.0.0.1:1/services/codes";
        Assert.Equal("Network or server error, please try again later", Redeem("gift"));
    }

    /// <summary>
    /// Each option toggles its setting and the state host.Show prints; turning effects off sets the
    /// listener volume to 0.
    /// </summary>
    [Fact]
    public void OptionsToggleTheirSettingsAndControlsHelpShowsOnce() {
        StartGame();
        Click("Options");
        host.Wait(1);
        Assert.Contains("[ToggleMusic] on", host.Show());
        Click("ToggleMusic");
        Assert.False(main.settings.Get<bool>("music"));
        Assert.Contains("[ToggleMusic] off", host.Show());
        Click("ToggleEffects");
        Assert.Equal(0f, AudioListener.volume);
        Click("ToggleControlsRighthanded");
        Assert.True(main.settings.Get<bool>("controlsRighthanded"));
        Click("ToggleRecReplay");
        Assert.Contains("[ToggleRecReplay] on", host.Show());
        Click("ToggleControlsFullscreen");
        Assert.Contains("[ToggleControlsFullscreen] on", host.Show());
        Click("Back");
        host.Wait(1);

        // Controls help shows at the first run. Speed 0 holds the player still during the
        // 5.2-second wait, after which the help is gone, and it does not come back after
        // PlayAgain.
        Click("Play");
        WaitFor(() => player.gameObject.activeSelf, 3);
        Assert.True(Shown("ControlsHelp"));
        main.player.speed = 0;
        host.Wait(5.2f);
        Assert.False(Shown("ControlsHelp"));
        main.player.speed = 8;
        Die();
        Click("PlayAgain");
        CloseAnyAd();
        Assert.True(player.gameObject.activeSelf);
        Assert.False(Shown("ControlsHelp"));
    }

    /// <summary>
    /// By default the purchase fails and nothing changes. Once purchaseAnswer returns a Purchase
    /// for any sku, buying sets love, turns ads off and shows the button disabled.
    /// </summary>
    [Fact]
    public void RemoveAdsFailsUnpaidAndRemovesAdsOnlyWhenTestCodeMakesItPaid() {
        StartGame();
        Click("RemoveAds");
        host.Wait(0.2f);
        Assert.Contains("IAP Purchase Failed premium", output.ToString());
        Assert.False(main.settings.Get<bool>("love"));
        Assert.True(main.adManager.haveAds);

        OpenIAB.purchaseAnswer = sku => new Purchase(sku);
        Click("RemoveAds");
        host.Wait(0.2f);
        Assert.True(main.settings.Get<bool>("love"));
        Assert.False(main.adManager.haveAds);
        Assert.Contains("[RemoveAds] (disabled)", host.Show());
    }

    /// <summary>
    /// Asking for achievements signs in first. The run with an ImmortalSoul and a gem worth 5 on
    /// the player reports the score 5 and the achievement. After a restart the game signs in by
    /// itself. Signing out clears gpgConnected and removes the sign-out button.
    /// </summary>
    [Fact]
    public void PlayGamesSignsInShowsReportsAndSignsInByItselfNextStart() {
        StartGame();
        Assert.False(main.session.Get<bool>("gpgConnected"));
        Click("Achievements");
        host.Wait(0.2f);
        Assert.True(main.session.Get<bool>("gpgConnected"));
        Assert.Contains("[social] achievements shown", output.ToString());
        Click("Leaderboard");
        Assert.Contains("[social] leaderboard shown", output.ToString());

        Click("Play");
        WaitFor(() => player.gameObject.activeSelf, 3);
        PlacePowerup(player.transform.position, Powerup.PowerupType.ImmortalSoul);
        PlacePowerup(player.transform.position, Powerup.PowerupType.Gem, 5);
        Die();
        Assert.Contains("[social] score 5 reported to LEADERBOARD_ID_HIGHSCORE", output.ToString());
        Assert.Contains("[social] achievement ACHIEVEMENT_ID_IMMORTAL_SOUL", output.ToString());

        Restart();
        host.Wait(0.2f);
        Assert.True(main.session.Get<bool>("gpgConnected"));
        Click("SignOutFromGooglePlayGames");
        Assert.False(main.session.Get<bool>("gpgConnected"));
        Assert.Null(host.Button("SignOutFromGooglePlayGames"));
    }

    /// <summary>
    /// Ten gems, one per frame, reach the gems achievement. The count is kept under
    /// Achievement.gems, and the achievement is still achieved after a restart.
    /// </summary>
    [Fact]
    public void AchievementsCountCollectsAndKeepThemInSettings() {
        StartGame();
        Click("Play");
        WaitFor(() => player.gameObject.activeSelf, 3);
        for (int i = 0; i < 10; i++) {
            PlacePowerup(player.transform.position, Powerup.PowerupType.Gem);
            host.Frame();
        }
        host.Frame();
        var gems = main.achievementsManager.achievements.First(a => a.id == "gems");
        Assert.True(gems.hasBeenAchieved);
        Assert.Equal(10, main.settings.Get<int>("Achievement.gems"));
        Assert.Equal(10, player.score);
        Die();
        Restart();
        Assert.True(main.achievementsManager.achievements.First(a => a.id == "gems").hasBeenAchieved);
    }

    /// <summary>
    /// With recReplay on, the run is recorded. Standing still for 5.5 seconds is enough for the
    /// thumbnail, and the death stops the recording and writes score and distance metadata.
    /// </summary>
    [Fact]
    public void ReplaysAreRecordedAndCanBeWatchedAndShared() {
        StartGame();
        main.settings.Set("recReplay", true);
        Click("Play");
        WaitFor(() => player.gameObject.activeSelf, 3);
        Assert.True(Everyplay.IsRecording());
        player.speed = 0;
        host.Wait(5.5f);
        Assert.Contains("[everyplay] thumbnail taken", output.ToString());
        player.speed = 8;
        Die();
        Assert.False(Everyplay.IsRecording());
        Assert.Contains("[everyplay] metadata score = 0", output.ToString());
        Assert.Contains("[everyplay] metadata distance = ", output.ToString());
        Click("WatchReplay");
        Assert.Contains("[everyplay] playing the last recording", output.ToString());
        Click("ShareReplay");
        Assert.Contains("[everyplay] sharing the last recording", output.ToString());
        Click("Back");
        host.Wait(1);
        Click("WatchReplays");
        Assert.Contains("[everyplay] replays shown", output.ToString());
    }

    [Fact]
    public void QuitAsksAndSavesSettings() {
        StartGame();
        host.Run("key Escape");
        Assert.True(Shown("QuitLayer"));
        Click("CancelQuit");
        Assert.False(Shown("QuitLayer"));
        Assert.False(Engine.hasQuit);
        main.GiveCredits(4);
        host.Run("key Escape");
        Assert.False(host.Run("click ConfirmQuit"));
        Assert.True(Engine.hasQuit);
        var saved = SecurityUtils.Unobfuscate(PlayerPrefs.GetString("Settings"));
        Assert.Contains("key=\"credits\" value=\"4\"", saved);
    }

    /// <summary>
    /// Without remote configuration, the facebook link opens the https page.
    /// </summary>
    [Fact]
    public void LinksOpenTheirAddresses() {
        StartGame();
        foreach (var link in new[] { "facebook", "twitter", "googleplus", "ShowSite", "RateApp" }) Click(link);
        var log = output.ToString();
        Assert.Contains("[open url] https://www.facebook.com/ExampleGames", log);
        Assert.Contains("[open url] https://twitter.com/ExampleGames", log);
        Assert.Contains("[open url] http://google.com/+ExampleGames", log);
        Assert.Contains("[open url] http://www.examplegames.example", log);
        Assert.Contains("[open url] market://details?id=com.example.ZigZagInHell", log);
    }

    [Fact]
    public void RemoteConfigurationIsMergedAndAppliedAtOnce() {
        var url = StartServer("");
        WriteFile("config.xml", "<store><entry type=\"int\" key=\"MaxContinuesPerRun\" value=\"0\"/><entry type=\"int\" key=\"ColorManager.offset\" value=\"2\"/>"
            + "<entry type=\"bool\" key=\"SocialNetworksUtils.facebookUseKatanaFacewebModalUriScheme\" value=\"true\"/></store>");
        System.Environment.SetEnvironmentVariable("CONFIG_URL", url + "/config.xml");
        StartGame();
        WaitFor(() => main.config.GetComponent<RemoteSynchronizer>().remoteSyncOk);
        Assert.Equal(2, main.colorManager.offset);
        Assert.Equal(0, main.config.Get<int>("MaxContinuesPerRun"));
        Click("facebook");
        Assert.Contains("[open url] fb://facewebmodal/f?href=https://www.facebook.com/ExampleGames", output.ToString());
        main.GiveCredits(1);
        Click("Play");
        PlayRun(0);
        Assert.Contains("[ContinuePlaying] (disabled)", host.Show());
    }

    /// <summary>
    /// The theme index is the day count since the test's fixed start date plus the offset, taken
    /// modulo the number of colours, so offset 1 moves the printed background one colour on. With
    /// changeDaily off and changeDistance 10, the test expects colour 1 before the run. About 1.4 s
    /// at 8 m/s, or 11.2 m, passes 10 m and gives colour 2, with one more howl.
    /// </summary>
    [Fact]
    public void ColourThemeFollowsDayOffsetAndDistanceWithHowlDuringRun() {
        StartGame();
        var colors = main.colorManager.colors;
        int day = (int)(System.DateTime.Now.Date - new System.DateTime(2000, 1, 1)).TotalDays;
        Assert.Equal(colors[day % colors.Length], Camera.main.backgroundColor);
        main.config.Set("ColorManager.offset", 1);
        host.Frame();
        Assert.Contains("background: " + colors[(day + 1) % colors.Length] + "\n", host.Show());
        main.config.Set("ColorManager.changeDaily", false);
        main.config.Set("ColorManager.changeDistance", 10f);
        host.Frame();
        Assert.Equal(colors[1], Camera.main.backgroundColor);

        Click("Play");
        WaitFor(() => player.gameObject.activeSelf, 3);
        var howls = Count(output.ToString(), "[sound] ghostHowl");
        host.Wait(1.4f);
        Assert.Equal(colors[2], Camera.main.backgroundColor);
        Assert.Equal(howls + 1, Count(output.ToString(), "[sound] ghostHowl"));
    }

    /// <summary>
    /// Counts non-overlapping matches by how much shorter the text gets without them: removing two
    /// 5-character matches from 20 characters leaves 10, and (20 - 10) / 5 gives 2.
    /// </summary>
    static int Count(string s, string part) {
        return (s.Length - s.Replace(part, "").Length) / part.Length;
    }

    /// <summary>
    /// Yes leads to the positive page and No to the negative one; answering on either page closes
    /// the requester.
    /// </summary>
    [Fact]
    public void FeedbackRequesterGoesFromQuestionToAnswerToClosed() {
        StartGame();
        Click("Feedback");
        Assert.True(Shown("QuestionPage"));
        Click("QuestionYes");
        Assert.True(Shown("PositiveFeelingPage"));
        Click("PositiveYes");
        Assert.False(Shown("FeedbackRequester"));
        Click("Feedback");
        Click("QuestionNo");
        Assert.True(Shown("NegativeFeelingPage"));
        Click("NegativeNo");
        Assert.False(Shown("FeedbackRequester"));
    }

    /// <summary>
    /// Five EyeOfEvil powerups of 0.2 fill the hellometer to 1 (5 × 0.2). The player becomes King
    /// of Hell with a laugh and a message that has closed six seconds later.
    /// </summary>
    [Fact]
    public void KingOfHellWhenTheHellometerFills() {
        StartGame();
        Click("Play");
        WaitFor(() => player.gameObject.activeSelf, 3);
        for (int i = 0; i < 5; i++) {
            PlacePowerup(player.transform.position, Powerup.PowerupType.EyeOfEvil, 0.2f);
            host.Frame();
        }
        host.Frame();
        Assert.True(player.isKingOfHell);
        Assert.Equal(1f, main.hellometer.fillAmount, 3);
        Assert.Contains("[sound] evilLaugh", output.ToString());
        Assert.True(main.achievementMessage.isOpen);
        Assert.Equal("KING OF HELL", main.achievementMessage.label.text);
        host.Wait(1);
        Assert.True(Shown("AchievementLabel"));
        host.Wait(5);
        Assert.False(main.achievementMessage.isOpen);
        Assert.False(Shown("AchievementLabel"));
    }
}
