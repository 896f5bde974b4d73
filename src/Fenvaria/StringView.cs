using UnityEngine;
using UnityEngine.UI;

namespace Fenvaria {
/// <summary>
/// Bind string key from store to a UI label.
/// </summary>
public class StringView : MonoBehaviour {

    /// <summary>
    /// Data store.
    /// </summary>
    [Header("Store & Key")]
    public Store store;

    /// <summary>
    /// Data store key.
    /// </summary>
    public string key;

    /// <summary>
    /// Pass value to translation module upon update.
    /// </summary>
    [Header("Process")]
    public bool translate;

    /// <summary>
    /// Pass value to format function upon update.
    /// </summary>
    public bool format;

    /// <summary>
    /// Target label UI component.
    /// </summary>
    [Header("Target Label")]
    public Text label;

    /// <summary>
    /// Format string applied to the value from the store.
    /// e.g. "Level Is: {0}"
    /// </summary>
    public string formatString = "{0}";


    /// <summary>
    /// Called upon start.
    /// </summary>
    private void Start() {
        store.changed += HandleChanged;
        Refresh();
    }

    /// <summary>
    /// Called when being destroyed.
    /// </summary>
    private void OnDestroy() {
        store.changed -= HandleChanged;
    }

    /// <summary>
    /// Called when enabled.
    /// </summary>
    private void OnEnable() {
        Refresh();
    }

    /// <summary>
    /// Called when a key in the store has changed.
    /// </summary>
    private void HandleChanged(string key) {
        if (key != this.key) {
            return;
        }
        Refresh();
    }

    /// <summary>
    /// Refresh target label from store key value.
    /// </summary>
    private void Refresh() {
        var val = store.Get<object>(key);
        var text = val != null ? val.ToString() : string.Empty;
        if (format) {
            text = string.Format(formatString, text);
        }
        label.text = text;
    }
}
}
