using System;
using UnityEngine;

namespace Fenvaria {
/// <summary>
/// Manages achievements.
/// </summary>
public class AchievementsManager : MonoBehaviour {

    public enum Message {
        Achieved,
        Loaded
    }

    /// <summary>
    /// Events emitted upon various achievement events.
    /// </summary>
    public event Action <Message, object[]> notify;

    /// <summary>
    /// Give access to instance.
    /// </summary>
    public static AchievementsManager instance {
        get; private set;
    }

    [Header("Store")]
    public Store store;

    [Header("Achievements")]
    public Achievement[] achievements;

    /// <summary>
    /// Notify an event.
    /// </summary>
    private void Notify(Message what, params object[] args) {
        if (notify != null) {
            notify(what, args);
        }
    }

    /// <summary>
    /// Called upon game boot.
    /// </summary>
    private void Awake() {
        instance = this;
        foreach (var a in achievements) {
            a.Awake();
        }
    }

    /// <summary>
    /// Tell listeners that the achievements have loaded.
    /// </summary>
    private void Start() {
        Notify(Message.Loaded);
    }

    /// <summary>
    /// Main update loop.
    /// </summary>
    private void Update() {
        foreach (var a in achievements) {
            a.Update();
        }
    }

    /// <summary>
    /// Try triggering achievements
    /// </summary>
    public void Trigger(string trigger) {
        foreach (var a in achievements) {
            a.OnTrigger(trigger);
        }
    }

    /// <summary>
    /// Called when app is about to close.
    /// </summary>
    private void OnApplicationPause() {
        Save();
    }

    /// <summary>
    /// Called when app is about to close.
    /// </summary>
    private void OnApplicationQuit() {
        Save();
    }

    /// <summary>
    /// Force save all achievements.
    /// </summary>
    private void Save() {
        foreach (var a in achievements) {
            a.Save();
        }
    }
}
}
