using UnityEngine;
using UnityEngine.UI;

namespace Fenvaria {
	/// <summary>
	/// Sets a Button's interactable flag from a bool in a Store, optionally inverted, refreshing on
	/// change events for its key and on enable.
	/// </summary>
	public class BoolToInteractableView : MonoBehaviour {
		[Header("Store & Key")]
		public Store store;
		public string key;

		[Header("Target Button")]
		public Button button;

		[Header("Logic")]
		public bool negate;

		/// <summary>
		/// The store subscription lives from Start to OnDestroy; OnEnable also refreshes, and on
		/// first activation it runs before Start.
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
			// With negate set, a true value disables the button and false enables it.
			if(negate) {
				button.interactable = !value;
			}
			else {
				button.interactable = value;
			}
		}
	}
}
