using System;
using System.Text;

namespace Fenvaria {
	/// <summary>
	/// Obfuscates what Store writes to PlayerPrefs, so that saved data is not plain text; each
	/// function is the other's inverse.
	/// </summary>
	public static class SecurityUtils {
		static readonly byte[] _key = Encoding.UTF8.GetBytes("Fenvaria.Store");

		public static string Obfuscate(string s) {
			return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(s)));
		}

		public static string Unobfuscate(string s) {
			return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(s)));
		}

		static byte[] Xor(byte[] data) {
			for (int i = 0; i < data.Length; i++) {
				data[i] ^= _key[i % _key.Length];
			}
			return data;
		}
	}
}
