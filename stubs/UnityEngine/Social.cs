// Stand-in for the Unity engine's Social API. Sign-in is not rebuilt: the stand-in signs in on the
// next frame and prints what is reported and shown.
using System;

namespace UnityEngine {
    public class LocalUser {
        internal bool authenticated;

        public void Authenticate(Action<bool> callback) {
            Engine.Later(() => {
                // Sign-in always succeeds here, one frame later; on Unity's social platform the
                // callback can report failure.
                authenticated = true;
                Console.WriteLine("[social] signed in");
                callback(true);
            });
        }
    }

    public static class Social {
        static LocalUser _localUser = new LocalUser();

        public static LocalUser localUser { get { return _localUser; } }

        public static void ReportScore(long score, string board, Action<bool> callback) {
            Console.WriteLine("[social] score " + score + " reported to " + board);
            callback(_localUser.authenticated);
        }

        public static void ReportProgress(string achievementId, double progress, Action<bool> callback) {
            Console.WriteLine("[social] achievement " + achievementId + " progress " + progress);
            callback(_localUser.authenticated);
        }

        public static void ShowAchievementsUI() { Console.WriteLine("[social] achievements shown"); }

        public static void ShowLeaderboardUI() { Console.WriteLine("[social] leaderboard shown"); }

        internal static void Reset() { _localUser = new LocalUser(); }
    }
}
