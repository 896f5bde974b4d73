/*
 * Wraps a RevMob banner as an ad unit. While shown it listens on RevMobGameObject for click and
 * close events, and each event unsubscribes both handlers and reports closed, true for a click.
 * Hide unsubscribes, hides and releases the banner without reporting.
 */
using RevMobAds;

namespace Fenvaria
{
	public class RevMobBannerAdUnit : AdUnit
	{
		public readonly RevMobBanner banner;

		public RevMobBannerAdUnit (RevMobBanner banner)
		{
			this.banner = banner;
		}

		public override void Show ()
		{
			RevMobGameObject.instance.userClickedInTheAd += Handle_userClickedInTheAd;
			RevMobGameObject.instance.userClosedTheAd += Handle_userClosedTheAd;
			banner.Show ();
		}

		public override bool CanHide ()
		{
			return true;
		}

		public override void Hide ()
		{
			Cleanup ();
			banner.Hide ();
			banner.Release ();
		}

		void Cleanup ()
		{
			RevMobGameObject.instance.userClickedInTheAd -= Handle_userClickedInTheAd;
			RevMobGameObject.instance.userClosedTheAd -= Handle_userClosedTheAd;
		}

		/// <summary>
		/// A click and a close both end the unit; unsubscribing first keeps one showing from
		/// reporting twice.
		/// </summary>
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
}
