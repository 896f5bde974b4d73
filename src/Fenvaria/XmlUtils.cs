/*
 * Reads attributes of an XElement as strings, bools, ints or floats: each typed reader goes
 * through GetStringAttrib and falls back to its default when the attribute is absent or does not
 * parse. ParseSimpleDictionary copies every attribute's value into a dictionary.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Fenvaria {
	/// <summary>
	/// Reads typed attributes of XML elements, numbers in the invariant culture.
	/// </summary>
	public static class XmlUtils {
		public static string GetStringAttrib(XElement e, string name, string defaultValue = null) {
			var a = e.Attribute(name);
			return a != null ? a.Value : defaultValue;
		}

		public static bool GetBoolAttrib(XElement e, string name, bool defaultValue = false) {
			bool v;
			var s = GetStringAttrib(e, name);
			return s != null && bool.TryParse(s, out v) ? v : defaultValue;
		}

		public static int GetIntAttrib(XElement e, string name, int defaultValue = 0) {
			int v;
			var s = GetStringAttrib(e, name);
			// NumberStyles.Integer allows a sign and surrounding white space but no thousands
			// separator, so "1,000" gives the default.
			return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static float GetFloatAttrib(XElement e, string name, float defaultValue = 0f) {
			float v;
			var s = GetStringAttrib(e, name);
			return s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		/// <summary>
		/// The element's attributes as a dictionary of strings.
		/// </summary>
		public static Dictionary<string, object> ParseSimpleDictionary(XElement e) {
			var d = new Dictionary<string, object>();
			foreach (var a in e.Attributes()) {
				// Keys are local names, so attributes that differ only in namespace overwrite each
				// other, and the last one read wins.
				d[a.Name.LocalName] = a.Value;
			}
			return d;
		}
	}
}
