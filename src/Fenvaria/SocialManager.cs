/*
 * Tracks whether the local user is signed in through the Social API and tells listeners when that
 * changes. Login records the result and notifies Connected only on success, while Logout only
 * clears the local flag and notifies once. Showing achievements or leaderboards signs in first
 * when needed and opens the view only if that succeeds; score and achievement reports are dropped
 * while signed out.
 */
using System;
using UnityEngine;

namespace Fenvaria {
/// <summary>
/// Play Games over UnityEngine.Social: sign in and out, show achievements and leaderboards
/// (signing in first), report scores and achievements while signed in.
/// </summary>
public class SocialManager : MonoBehaviour {

    public enum Message {
        Connected,
        Disconnected
    }

    public event Action<Message, object[]> notify;

    private bool _connected;

    private void Notify(Message what, params object[] args) {
        if (notify != null) {
            notify(what, args);
        }
    }

    public void Login(Action<bool> callback) {
        Social.localUser.Authenticate((bool ok) => {
            // A failed authentication also clears the flag, but sends no Disconnected notice.
            _connected = ok;
            if (ok) {
                Notify(Message.Connected);
            }
            if (callback != null) {
                callback(ok);
            }
        });
    }

    public void Logout() {
        if (!_connected) {
            return;
        }
        _connected = false;
        Notify(Message.Disconnected);
    }

    public void ShowAchievementsUI() {
        WhenConnected(Social.ShowAchievementsUI);
    }

    public void ShowLeaderboardUI() {
        WhenConnected(Social.ShowLeaderboardUI);
    }

    private void WhenConnected(Action action) {
        if (_connected) {
            action();
            return;
        }
        Login((bool ok) => {
            if (ok) {
                action();
            }
        });
    }

    public void ReportScore(string leaderboardId, long score) {
        if (!_connected) {
            return;
        }
        Social.ReportScore(score, leaderboardId, (bool ok) => {
            Debug.Log("[i] Score " + score + " reported to " + leaderboardId + ": " + ok);
        });
    }

    public void UnlockAchievement(string achievementId) {
        if (!_connected) {
            return;
        }
        // A progress of 100.0 is full completion, so this unlocks the achievement outright.
        Social.ReportProgress(achievementId, 100.0, (bool ok) => {
            Debug.Log("[i] Achievement " + achievementId + " unlocked: " + ok);
        });
    }
}
}
