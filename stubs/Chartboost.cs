// Stand-in for the Chartboost ad service (ChartboostSDK). Not rebuilt: caching succeeds for the
// location asked, on the next frame; showing prints and reports the ad closed on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartboostSDK {
    public class CBLocation {
        readonly string _name;
        CBLocation(string name) { _name = name; }
        public override string ToString() { return _name; }

        public static readonly CBLocation Default = new CBLocation("Default");
        public static readonly CBLocation Startup = new CBLocation("Startup");
        public static readonly CBLocation HomeScreen = new CBLocation("Home Screen");
        public static readonly CBLocation MainMenu = new CBLocation("Main Menu");
        public static readonly CBLocation GameScreen = new CBLocation("Game Screen");
        public static readonly CBLocation Achievements = new CBLocation("Achievements");
        public static readonly CBLocation Quests = new CBLocation("Quests");
        public static readonly CBLocation Pause = new CBLocation("Pause");
        public static readonly CBLocation LevelStart = new CBLocation("Level Start");
        public static readonly CBLocation LevelComplete = new CBLocation("Level Complete");
        public static readonly CBLocation TurnComplete = new CBLocation("Turn Complete");
        public static readonly CBLocation IAPStore = new CBLocation("IAP Store");
        public static readonly CBLocation ItemStore = new CBLocation("Item Store");
        public static readonly CBLocation GameOver = new CBLocation("Game Over");
        public static readonly CBLocation LeaderBoard = new CBLocation("Leaderboard");
        public static readonly CBLocation Settings = new CBLocation("Settings");
        public static readonly CBLocation Quit = new CBLocation("Quit");
    }

    /// <summary>
    /// Only one error kind exists here; Chartboost has many, such as one for a missing internet
    /// connection.
    /// </summary>
    public enum CBImpressionError { NoAdFound }

    public static class Chartboost {
        static readonly HashSet<CBLocation> _cached = new HashSet<CBLocation>();

        public static event Action<CBLocation> didCacheInterstitial;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
        public static event Action<CBLocation> didCloseInterstitial;
        public static event Action<CBLocation> didClickInterstitial;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didCloseRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;

        public static bool hasInterstitial(CBLocation location) { return _cached.Contains(location); }

        /// <summary>
        /// Caching always succeeds here; Chartboost can fail and then raises
        /// didFailToLoadInterstitial.
        /// </summary>
        public static void cacheInterstitial(CBLocation location) {
            Engine.Later(() => {
                _cached.Add(location);
                if (didCacheInterstitial != null) didCacheInterstitial(location);
            });
        }

        public static void showInterstitial(CBLocation location) {
            if (!_cached.Remove(location)) {
                Engine.Later(() => { if (didFailToLoadInterstitial != null) didFailToLoadInterstitial(location, CBImpressionError.NoAdFound); });
                return;
            }
            Console.WriteLine("[chartboost] interstitial shown at " + location);
            Engine.Later(() => { if (didCloseInterstitial != null) didCloseInterstitial(location); });
        }

        /// <summary>
        /// The video plays whether or not one was cached and always rewards 3, where Chartboost
        /// takes the amount from its own settings and can fail to load.
        /// </summary>
        public static void showRewardedVideo(CBLocation location) {
            Console.WriteLine("[chartboost] rewarded video shown at " + location);
            Engine.Later(() => {
                if (didCompleteRewardedVideo != null) didCompleteRewardedVideo(location, 3);
                if (didCloseRewardedVideo != null) didCloseRewardedVideo(location);
            });
        }

        internal static void Reset() {
            _cached.Clear();
            didCacheInterstitial = null;
            didFailToLoadInterstitial = null;
            didCloseInterstitial = null;
            didClickInterstitial = null;
            didCompleteRewardedVideo = null;
            didCloseRewardedVideo = null;
            didFailToLoadRewardedVideo = null;
        }
    }
}
