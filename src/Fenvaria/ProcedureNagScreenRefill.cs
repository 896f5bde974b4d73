/*
 * Gives a provider a nag screen unit without waiting. It uses the screen named by the provider's
 * nagscreen setting if found, and otherwise a random one from the plugin's list. It fills in a
 * DummyAdUnit instead when that list is null or empty. Finish is called at the end of OnStart on
 * every path.
 */
using UnityEngine;

namespace Fenvaria
{
	/// <summary>
	/// Procedure for refilling a provider with a nag screen ad unit.
	/// </summary>
	public class ProcedureNagScreenRefill : Procedure
	{
		public readonly AdProvider provider;

		public ProcedureNagScreenRefill (AdProvider provider)
        {
			this.provider = provider;
        }

		public override void OnStart ()
		{
			// Without screens, a dummy unit still fills the provider so the refill completes.
			if (NagScreenAdPlugin.instance.nagScreens == null || NagScreenAdPlugin.instance.nagScreens.Length == 0) {
				Debug.LogError ("[!] no nagscreens set in NagScreenAdPlugin, please rectify. Returning dummy adunit");
				provider.adUnit = new DummyAdUnit ();
			}
			else {
				NagScreen nagScreen = null;
				string pickNagScreenName = provider.Get<string> ("nagscreen");
				if (pickNagScreenName != null) {
					nagScreen = NagScreenAdPlugin.instance.GetNagScreenByName (pickNagScreenName);
					// An unknown name is logged and falls through to the random pick.
					if (nagScreen == null) {
						Debug.LogWarning ("[w] failed to find nag screen " + pickNagScreenName + ", choosing random nag screen");
					}
				}

				// No valid explicitly requested nag screen - choose random one
				if (nagScreen == null) {
					// The int overload excludes the upper bound, so with 3 screens the index is 0,
					// 1 or 2.
					int randomIndex = UnityEngine.Random.Range (0, NagScreenAdPlugin.instance.nagScreens.Length);
					nagScreen = NagScreenAdPlugin.instance.nagScreens [randomIndex];
				}
				provider.adUnit = new NagScreenAdUnit (nagScreen);
            }
			Finish ();
        }
	}
}
