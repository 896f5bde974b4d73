using System.Collections.Generic;
using UnityEngine;

namespace Fenvaria {
	public class AdLocation {
		public enum Mode { Sequential, Random }
		public string id = "default"; // the identifier to use when querying for the AdLocation.
		public bool enabled = true;   // toggle to enable or disable the AdLocation
		public List<AdProvider> providers = new List<AdProvider>(); // list of ad providers
		public int period = 1; // the period in which an ad will be displayed (1 = always, 2 = every 2nd time, 3= every 3rd time)
		public float probability = 1; // the probability (0.0 - 1.0) that an ad will be displayed
		public int maxImpressions = -1; // the maximum view count in a session (-1 is disabled)
		public int hits = 0; // the number of attempts to show this ad, in a session
		public int impressions = 0; // the number of ad impressions in a session
		public float lastImpressionTime; // the last time this ad was shown

		public Mode mode; // the mode. Random or sequential. The modes specify how to select an ad when there are multiple ad providers per location.
		public string options; // string options for the ad provider
		public float delay; // the delay between hits
		public float interval; // the minimum interval between ad impressions

		public bool CanShowAd() {
            if (!enabled) {
                return false;
            }

			Debug.Log("Location " + id + " hits: " + hits + " period: " + period);

			if (period > 0 && (hits % period) > 0) {
				return false;
			}
			if (maxImpressions > 0 && (impressions + 1) > maxImpressions) {
				return false;
			}

			if (impressions > 0 && interval > 0) {
				var elapsed = Time.time - lastImpressionTime;
				if (elapsed < interval) {
					return false;
				}
			}

			// chance of showing an ad
			if (probability != 1) {
				var decider = Random.Range(0f, 1f);
				if (decider > probability) {
					return false;
				}
			}

			return true;
		}

		// utility to get a list of ad providers with a valid ad unit sorted by priority
		private List<AdProvider> SortedProvidersList() {
			var list = new List<AdProvider>();

			foreach (var provider in providers) {
				if (provider.adUnit != null) {
					list.Add(provider);
				}
			}

			list.Sort((AdProvider a, AdProvider b) => { return b.priority.CompareTo(a.priority); });
			return list;
		}

        public AdUnit GetAdUnit() {
			var list = SortedProvidersList();
			if (list.Count == 0) {
				return null;
			}

			if (mode == Mode.Sequential || list.Count == 1) {
				return list[0].adUnit;
			} else { // random
				// get total of weights
				var sum = 0f;
				foreach (var provider in list) {
					sum += provider.weight;
					provider._cumulativeSum = sum;
				}

				var needle = Random.Range(0f, sum);

				foreach (var provider in list) {
					if (provider._cumulativeSum > needle) {
						return provider.adUnit;
					}
				}
			}

			return null;
		}
	}
}
