using UnityEngine;
using System;

namespace Fenvaria {
	/// <summary>
	/// Shows a DateTime from a Store as short time text on a BitmapText label, refreshing on change
	/// events for its key and on enable.
	/// </summary>
	public class DateTimeToStringView : MonoBehaviour {
		[Header("Store & Key")]
		public Store store;
		public string key;

		[Header("Target Label")]
		public BitmapText label;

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
			// The current time is passed as the second argument to Get and is read fresh on every
			// refresh.
			var value = store.Get<DateTime>(key, System.DateTime.Now);
			label.text = Tr.FormatShortTime(value);
		}
	}
}
