using System;

namespace Fenvaria {
/// <summary>
/// An achievement that counts a trigger until it has been seen count times; its progress is kept
/// in the achievements manager's store.
/// </summary>
[Serializable]
public class Achievement {
    public string id;
    public string googlePlayId;
    public string trigger;
    public int count = 1;

    public int progress { get; private set; }

    public bool hasBeenAchieved {
        get { return progress >= count; }
    }

    private bool _dirty;

    private string key {
        get { return "Achievement." + id; }
    }

    /// <summary>
    /// Load progress from the store.
    /// </summary>
    public void Awake() {
        progress = AchievementsManager.instance.store.Get<int>(key, 0);
    }

    /// <summary>
    /// Count the trigger if it is the one this achievement waits for.
    /// </summary>
    public void OnTrigger(string trigger) {
        if (trigger == this.trigger && !hasBeenAchieved) {
            progress++;
            _dirty = true;
        }
    }

    /// <summary>
    /// Write counted progress back to the store.
    /// </summary>
    public void Update() {
        if (_dirty) {
            Save();
        }
    }

    public void Save() {
        AchievementsManager.instance.store.Set<int>(key, progress);
        _dirty = false;
    }
}
}
