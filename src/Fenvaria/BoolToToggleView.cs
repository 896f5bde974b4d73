using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Fenvaria {
	/// <summary>
	/// Binds a Toggle to a bool in a Store in both directions: store changes set the toggle, and
	/// user clicks write back to the store, with a flag keeping the two paths from feeding each
	/// other.
	/// </summary>
	public class BoolToToggleView : MonoBehaviour {
		/// <summary>
		/// Kept so OnDestroy can remove the same delegate instance that Awake added.
		/// </summary>
		private UnityAction<bool> onValueChangedListener;

		[Header("Store & Key")]
		public Store store;
		public string key;

		[Header("Toggle")]
		public Toggle toggle;

		/// <summary>
		/// True only while Refresh assigns isOn, because that assignment fires onValueChanged
		/// synchronously.
		/// </summary>
		private bool _refreshing;

		void Start() {
			store.changed += HandleChanged;
			Refresh();
		}

		/// <summary>
		/// Awake runs before Start, so the listener is attached before the first Refresh sets the
		/// toggle.
		/// </summary>
		void Awake() {
			onValueChangedListener = OnToggleValueChanged;
			toggle.onValueChanged.AddListener(onValueChangedListener);
		}

		void OnToggleValueChanged(bool newValue) {
			if(_refreshing) return;
			var oldValue = store.Get<bool>(key);
			// Writing only on a real difference avoids a store change event when the values
			// already match.
			if(newValue != oldValue) {
				store.Set(key, newValue);
			}
		}

		void OnDestroy() {
			store.changed -= HandleChanged;
			if(toggle != null) {
				toggle.onValueChanged.RemoveListener(onValueChangedListener);
			}
		}

		void OnEnable() {
			Refresh();
		}

		void HandleChanged(string key) {
			if(key != this.key) return;
			Refresh();
		}

		void Refresh() {
			var value = store.Get<bool>(key);
			// Skipping equal values means no onValueChanged call and no flag toggling when nothing
			// changes.
			if(toggle.isOn != value) {
				_refreshing = true;
				toggle.isOn = value;
				_refreshing = false;
			}
		}
	}
}
