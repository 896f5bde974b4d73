/*
 * RevMob integration: a singleton plugin with id "revmob" whose RefillProvider creates a
 * fullscreen refill procedure for every provider. The procedure subscribes to the shared
 * RevMobGameObject receive and fail events and creates a fullscreen ad from the provider's
 * placement-id. It finishes either with a ready RevMobFullscreenAdUnit, or with an empty provider
 * and a 30-second refill delay. The unit listens for click and close events while shown and
 * reports closed once.
 */
using UnityEngine;
using Fenvaria;
using RevMobAds;


namespace Fenvaria
{
	public class RevMobAdPlugin : AdPlugin
	{
		/// <summary>
		/// Shared instance that AdManager registers in Start.
		/// </summary>
		public static RevMobAdPlugin instance = new RevMobAdPlugin ();

		public RevMobAdPlugin () : base ("revmob")
		{
		}

		public override Procedure RefillProvider (AdProvider provider)
		{
			// Every provider handed to this plugin gets a fullscreen refill procedure.
			return new ProcedureRevMobRefillFullscreen (provider);
		}
	}

	public class RevMobFullscreenAdUnit : AdUnit
	{
		public readonly RevMobFullscreen fullscreen;

		public RevMobFullscreenAdUnit (RevMobFullscreen fullscreen)
		{
			this.fullscreen = fullscreen;
		}

		public override void Show ()
		{
			RevMobGameObject.instance.userClickedInTheAd += Handle_userClickedInTheAd;
			RevMobGameObject.instance.userClosedTheAd += Handle_userClosedTheAd;
			fullscreen.Show ();
		}

		public override bool CanHide ()
		{
			return true;
		}

		public override void Hide ()
		{
			// This unit can be dismissed by code; its handlers are dropped first, so no close is
			// reported.
			Cleanup ();
			fullscreen.Hide ();
			fullscreen.Release ();
		}

		void Cleanup ()
		{
			RevMobGameObject.instance.userClickedInTheAd -= Handle_userClickedInTheAd;
			RevMobGameObject.instance.userClosedTheAd -= Handle_userClosedTheAd;
		}

		void Handle_userClickedInTheAd (string obj)
		{
			Cleanup ();
			if (closed != null)
				closed (this, true);
		}

		void Handle_userClosedTheAd (string obj)
		{
			Cleanup ();
			if (closed != null)
				closed (this, false);
		}
	}

	public class ProcedureRevMobRefillFullscreen : Procedure
	{
		public readonly AdProvider provider;
		RevMobFullscreen _fullscreen;

		public ProcedureRevMobRefillFullscreen (AdProvider provider)
		{
			this.provider = provider;
		}

		public override void OnStart ()
		{
			// Handlers are attached before CreateFullscreen, so they are already in place when the
			// request reports back.
			RevMobGameObject.instance.adDidReceive += Handle_adDidReceive;
			RevMobGameObject.instance.adDidFail += Handle_adDidFail;

			_fullscreen = RevMobGameObject.instance.revmob.CreateFullscreen (provider.Get<string>("placement-id"));
		}

		public override void OnDispose ()
		{
			RevMobGameObject.instance.adDidReceive -= Handle_adDidReceive;
			RevMobGameObject.instance.adDidFail -= Handle_adDidFail;
		}

		void Handle_adDidReceive (string obj)
		{
			Debug.Log ("[i] RevMob refilled location " + provider.location.id);
			// The fullscreen created in OnStart becomes the provider's unit.
			provider.adUnit = new RevMobFullscreenAdUnit (_fullscreen);
			Finish ();
		}

		void Handle_adDidFail (string obj)
		{
			Debug.LogWarning ("[i] RevMob failed to refill location " + provider.location.id + ", ad type " + provider.adType);

			provider.adUnit = null;
			// Failure clears the unit and pushes the next refill back 30 seconds.
			provider.DelayNextRefill (30f);

			Finish ();
		}
	}
}
