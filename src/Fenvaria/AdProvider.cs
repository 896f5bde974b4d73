/*
 * Holds one ad slot for a location: its refilling plugin, priority, weight, free-form settings in
 * dict and the current ad unit. An empty slot reports needRefilling, and DelayNextRefill blocks
 * refills until game time passes the set point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fenvaria
{
	/// <summary>
	/// One source of ads at a location, refilled through its plugin.
	/// </summary>
	public class AdProvider
	{
		public AdLocation location;
		public AdPlugin plugin;
		public float priority = 1;
		public float weight = 1;
		public Dictionary<string, object> dict = new Dictionary<string, object> ();
		public float _cumulativeSum;

		AdUnit _adUnit;
		float _nextRefillTime;

		public AdUnit adUnit {
			get { return _adUnit; }
			set {
				_adUnit = value;
				if (value != null) {
					value.provider = this;
				}
			}
		}

		public bool needRefilling {
			get { return adUnit == null; }
		}

		public bool canRefill {
			get { return Time.time >= _nextRefillTime; }
		}

		public void DelayNextRefill (float seconds)
		{
			_nextRefillTime = Time.time + seconds;
		}

		public T Get<T> (string key, T defaultValue = default(T))
		{
			object value;
			if (dict != null && dict.TryGetValue (key, out value)) {
				// A stored value of another type makes this cast throw; a missing key or a null
				// dict gives defaultValue.
				return (T)value;
			}
			return defaultValue;
		}

		public string adType {
			get { return Get<string> ("type"); }
		}
	}
}
