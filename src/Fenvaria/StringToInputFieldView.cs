using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fenvaria {

/// <summary>
/// Two-way data binding of a string key in a store to an UI input field.
/// </summary>
public class StringToInputFieldView : MonoBehaviour {

    /// <summary>
    /// Store providing data to be bound.
    /// </summary>
    [Header("Store & Key")]
    public Store store;

    /// <summary>
    /// Key to be bound.
    /// </summary>
    public string key;

    /// <summary>
    /// Target input field.
    /// </summary>
    [Header("Input field")]
    public InputField inputField;

    /// <summary>
    /// Called upon start.
    /// </summary>
    private void Start() {
        store.changed += HandleChanged;
        Refresh();
    }

    /// <summary>
    /// Called when awake.
    /// </summary>
    private void Awake() {
        onValueChangeListener = OnInputFieldValueChange;
        inputField.onValueChange.AddListener(onValueChangeListener);
    }

    /// <summary>
    /// Called when input field value changes.
    /// </summary>
    private void OnInputFieldValueChange(string newValue) {
        if (_refreshing) {
            return;
        }
        var oldValue = store.Get<string>(key, string.Empty);
        if (newValue != oldValue) {
            store.Set(key, newValue);
        }
    }

    /// <summary>
    /// Called when being destroyed.
    /// </summary>
    private void OnDestroy() {
        store.changed -= HandleChanged;
        if (inputField != null) {
            inputField.onValueChange.RemoveListener(onValueChangeListener);
        }
    }

    private UnityEngine.Events.UnityAction<string> onValueChangeListener;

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
    /// Whether we are currently refreshing the value in the input field.
    /// We don't want to indirectly loop the change in the store over
    /// the input field callback here.
    /// </summary>
    private bool _refreshing;

    /// <summary>
    /// Refresh the input field from the store.
    /// We turn off echoing when updating the store in order to avoid
    /// indirectly acting on a change event that we fire ourselves.
    /// </summary>
    private void Refresh() {
        var value = store.Get<string>(key, String.Empty);
        if (inputField.text != value) {
            _refreshing = true;
            inputField.text = value;
            _refreshing = false;
        }
    }
}
}
