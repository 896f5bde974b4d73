using UnityEngine;
using UnityEngine.UI;

namespace Fenvaria {
	/// <summary>
	/// Builds label text by reading several Store keys and feeding their values into one format
	/// string, rebuilding whenever any of those keys changes.
	/// </summary>
	public class FormattedStringView : MonoBehaviour {
		[Header("Store & Keys")]
		public Store store;
		public string[] keys;

		[Header("Process")]
		public bool translate;

		[Header("Target Label")]
		public Text label;
		public string formatString = "{0}";

		void Start() {
			store.changed += HandleChanged;
			Refresh();
		}

		void OnDestroy() {
			store.changed -= HandleChanged;
		}

		/// <summary>
		/// Breaks after the first match, so a key listed twice still triggers one refresh.
		/// </summary>
		void HandleChanged(string key) {
			foreach(var x in keys) {
				if(key == x) {
					Refresh();
					break;
				}
			}
		}

		void Refresh() {
			// args[i] holds the value for keys[i]: with keys {"a","b"}, values 3 and 5 and format
			// "{0}/{1}", the label shows "3/5".
			var args = new object[keys.Length];
			for(var i = 0; i < keys.Length; i++) {
				var k = keys[i];
				args[i] = store.Get<object>(k);
			}
			var fmt = formatString;
			if(translate) {
				// Only the format string is translated; the values are inserted as they come from
				// the store.
				fmt = Tr.anslate(fmt);
			}
			// string.Format throws a FormatException if the format names an index of keys.Length
			// or more.
			var str = string.Format(fmt, args);
			label.text = str;
		}
	}
}
