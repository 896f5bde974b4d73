using UnityEngine;
using UnityEngine.UI;

namespace Fenvaria {
	/// <summary>
	/// Picks a label string from an array by the int held in a Store under one key, refreshing on
	/// change events for that key and on enable.
	/// </summary>
	public class IntToStringView : MonoBehaviour {
		[Header("Store & Key")]
		public Store store;
		public string key;

		[Header("Strings")]
		public string[] strings;

		[Header("Target Label")]
		public Text label;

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
			// A null or empty array leaves the label text as it was.
			if(strings == null) return;
			if(strings.Length == 0) return;
			var value = store.Get<int>(key);
			// Out-of-range values are pinned to the ends: with three strings, 7 shows strings[2]
			// and -1 shows strings[0].
			value = Mathf.Clamp(value, 0, strings.Length-1);
			label.text = strings[value];
		}
	}
}
