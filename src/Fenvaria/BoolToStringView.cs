using UnityEngine;
using UnityEngine.UI;

namespace Fenvaria {
	/// <summary>
	/// Writes one of two configurable strings to a UI Text depending on a bool in a Store,
	/// refreshing on change events for its key and on enable.
	/// </summary>
	public class BoolToStringView : MonoBehaviour {
		[Header("Store & Key")]
		public Store store;
		public string key;

		[Header("Target Label")]
		public Text label;

		[Header("Strings")]
		public string trueString = "true";
		public string falseString = "false";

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
			var s = value ? trueString : falseString;
			// The chosen string, not the bool itself, is passed through Tr.anslate, so trueString
			// and falseString hold the text before that step.
			label.text = Tr.anslate(s);
		}
	}
}
