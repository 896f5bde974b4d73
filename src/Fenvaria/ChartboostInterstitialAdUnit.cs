/*
 * Wraps a cached Chartboost interstitial as an ad unit. Show subscribes to the SDK's static close
 * and click events and then displays the interstitial. Either event unsubscribes both handlers and
 * reports closed, with true for a click.
 */
using UnityEngine;
using ChartboostSDK;


namespace Fenvaria
{
	/// <summary>
	/// Ad unit for full screen ads, displayed by Chartboost.
	/// </summary>
	public class ChartboostInterstitialAdUnit : AdUnit
	{
		public readonly CBLocation cbLocation;

		public ChartboostInterstitialAdUnit (CBLocation cbLocation)
		{
			this.cbLocation = cbLocation;
		}

		public override void Show ()
		{
			Chartboost.didCloseInterstitial += Handle_didCloseInterstitial;
			Chartboost.didClickInterstitial += Handle_didClickInterstitial;
			Chartboost.showInterstitial (cbLocation);
		}

		void Cleanup ()
		{
			Chartboost.didCloseInterstitial -= Handle_didCloseInterstitial;
			Chartboost.didClickInterstitial -= Handle_didClickInterstitial;
		}

		/// <summary>
		/// Both handlers unsubscribe before calling closed, so one showing reports at most once.
		/// </summary>
		void Handle_didClickInterstitial (CBLocation cb_location)
		{
			Cleanup ();
			if (closed != null) 
				closed (this, true);
		}

		void Handle_didCloseInterstitial (CBLocation cb_location)
		{
			Cleanup ();
			if (closed != null) 
				closed (this, false);
		}

		/// <summary>
		/// The interstitial cannot be dismissed by code; Hide only drops the event handlers.
		/// </summary>
		public override bool CanHide ()
		{
			return false;
		}

		public override void Hide ()
		{
			Cleanup ();
		}
	}
}
