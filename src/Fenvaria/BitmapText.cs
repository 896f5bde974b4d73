using UnityEngine;

namespace Fenvaria {
	/// <summary>
	/// A label drawn from a bitmap font.
	/// </summary>
	public class BitmapText : MonoBehaviour {
		public string text;
	}
}
