/*
 * Shows or hides a GameObject from a bool held in a Store under one key, re-reading it on store
 * change events for that key and whenever the component is enabled.
 */
using UnityEngine;

namespace Fenvaria {
	public class BoolToActiveView : MonoBehaviour {
		[Header("Store & Key")]
		public Store store;
		public string key;

		[Header("Target GameObject(s)")]
		public GameObject target;
		public GameObject alternateTarget;

		/// <summary>
		/// Subscribes here and unsubscribes in OnDestroy, so the handler stays attached while the
		/// component is disabled.
		/// </summary>
		void Start() {
			store.changed += HandleChanged;
			Refresh();
		}

		void OnDestroy() {
			store.changed -= HandleChanged;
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
			target.SetActive(value);
			// The alternate object always gets the opposite state, so exactly one of the pair is
			// active.
			if(alternateTarget != null) {
				alternateTarget.SetActive(!value);
			}
		}
	}
}
