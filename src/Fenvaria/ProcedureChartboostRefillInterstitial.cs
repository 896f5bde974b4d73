/*
 * Refills one provider with a Chartboost interstitial. OnStart maps the provider's cblocation
 * setting to a CBLocation. It then either uses an interstitial the SDK already holds or requests
 * one and waits for the cache or failure event. Each of these paths ends in Finish, and OnDispose
 * removes the event handlers.
 */
using UnityEngine;
using ChartboostSDK;


namespace Fenvaria
{
	/// <summary>
	/// Procedure for refilling an interstitial ad unit from Chartboost.
	/// </summary>
	public class ProcedureChartboostRefillInterstitial : Procedure
	{
		public readonly AdProvider provider;

		public ProcedureChartboostRefillInterstitial (AdProvider provider)
		{
			this.provider = provider;
		}

		string _location;
		CBLocation _cbLocation;

		public override void OnStart ()
		{
			// Kept only for the log messages.
			_location = provider.location.id;
			// A missing cblocation setting falls back to "default".
			_cbLocation = Location2CBLocation (provider.Get ("cblocation", "default"));

			// First check if Chartboost has a cached ad unit, if so that is immediately returned so we
			// don't even care it would go differently below
			if (Chartboost.hasInterstitial (_cbLocation)) {
				Debug.Log ("[i] Chartboost.hasInterstitial (" + _cbLocation + ") returns true, no need call Chartboost.cacheInterstitial()");
				provider.adUnit = new ChartboostInterstitialAdUnit (_cbLocation);
				Finish ();
			}
			else {
				// Fire request to Chartboost to load a new interstitial ad unit
				Chartboost.didCacheInterstitial += Handle_didCacheInterstitial;
				Chartboost.didFailToLoadInterstitial += Handle_didFailToLoadInterstitial;
				// Finish comes later, from one of the two handlers.
				Chartboost.cacheInterstitial (_cbLocation);
			}
		}

		public override void OnDispose ()
		{
			Chartboost.didCacheInterstitial -= Handle_didCacheInterstitial;
			Chartboost.didFailToLoadInterstitial -= Handle_didFailToLoadInterstitial;
		}

		void Handle_didCacheInterstitial (CBLocation loc)
		{
			Debug.Log ("[i] Chartboost refilled location " + _location);
			provider.adUnit = new ChartboostInterstitialAdUnit (_cbLocation);
			Finish ();
		}

		void Handle_didFailToLoadInterstitial (CBLocation loc, CBImpressionError err)
		{
			Debug.Log ("[i] Chartboost failed to refill location " + _location + ", error: " + err);

			// A failed load leaves the provider empty and postpones its next refill by 30 seconds.
			provider.adUnit = null;
			provider.DelayNextRefill (30f);

			Finish ();
		}


		#region Static helper methods
		/// <summary>
		/// Matches exact lowercase ids; anything else, including a differently cased name such as
		/// "Pause", maps to CBLocation.Default.
		/// </summary>
		public static CBLocation Location2CBLocation (string locationId)
		{
			switch (locationId) {
			case "default":
				return CBLocation.Default;
			case "startup":
				return CBLocation.Startup;
			case "homescreen":
				return CBLocation.HomeScreen;
			case "mainmenu":
				return CBLocation.MainMenu;
			case "gamescreen":
				return CBLocation.GameScreen;
			case "achievements":
				return CBLocation.Achievements;
			case "quests":
				return CBLocation.Quests;
			case "pause":
				return CBLocation.Pause;
			case "levelstart":
				return CBLocation.LevelStart;
			case "levelcomplete":
				return CBLocation.LevelComplete;
			case "turncomplete":
				return CBLocation.TurnComplete;
			case "iapstore":
				return CBLocation.IAPStore;
			case "itemstore":
				return CBLocation.ItemStore;
			case "gameover":
                return CBLocation.GameOver;
			case "leaderboard":
				return CBLocation.LeaderBoard;
			case "settings":
				return CBLocation.Settings;
			case "quit":
				return CBLocation.Quit;
			}
			return CBLocation.Default;
		}
		#endregion
	}
}
