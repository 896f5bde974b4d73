/*
 * Decides when ads are shown and keeps them stocked. Game code reports screen entries through
 * Enter and Leave, and a state machine of three nested states moves from idle, to waiting for a
 * location's ad unit, to showing that unit. Configure builds locations, providers and tags from
 * XML. Update pumps the state machine and, once per refill interval, asks each enabled plugin to
 * refill its empty providers. Plugins are registered in Start, so Configure must run after Start
 * for its plugin enable flags to find them.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Fenvaria;


namespace Fenvaria
{
	public class AdManager : MonoBehaviour
	{
		/// <summary>
		/// When false, Update does nothing and Refill returns at once, so no refill passes run and
		/// the state machine gets no Update triggers.
		/// </summary>
		public bool haveAds { get; set; }

		[Header ("Nag screens")]
		public NagScreen[] nagScreens;

		/// <summary>
		/// Raised with the closed unit and whether the user clicked it, just before the showing
		/// state exits.
		/// </summary>
		public event Action<AdUnit, bool> adUnitClosed;

		ObjectStateMachine<AdManager> machine;

		#region Public methods
		/// <summary>
		/// In the idle state this counts a hit on the location with this id and may start waiting
		/// for its ad; in the waiting state a different id abandons the wait.
		/// </summary>
		public void Enter (string location)
		{ machine.Trigger ("Hit", location); }

		/// <summary>
		/// Sends a hit with a null id: idle ignores it, waiting exits because null differs from its
		/// location id, and showing ignores every hit.
		/// </summary>
		public void Leave ()
		{ machine.Trigger ("Hit", (object)null); }

		public bool isIdle
		{ get { return machine.currentState is IdleState; } }
		#endregion

		#region Monobehaviour callbacks
		void Awake ()
		{
			// Created here, but given its first state only in Start.
			machine = new ObjectStateMachine<AdManager> (this);
		}

		void Start ()
		{
			// Registered here rather than in Awake; Configure and GetPluginById look plugins up by
			// id in this list.
			plugins.Add (ChartboostAdPlugin.instance);
			plugins.Add (RevMobAdPlugin.instance);
			plugins.Add (NagScreenAdPlugin.instance);
			NagScreenAdPlugin.instance.nagScreens = nagScreens;

			// In the editor only the nag screen plugin stays enabled, so Refill skips the two
			// SDK-backed plugins.
			if (Application.isEditor) {
				ChartboostAdPlugin.instance.enabled = false;
				RevMobAdPlugin.instance.enabled = false;
			}


			machine.Enter (new IdleState ());
		}

		void Update ()
		{
			if (!haveAds)
				return;

			// Lets the waiting state poll for a ready ad unit every frame.
			machine.Trigger ("Update");

			// Throttles refill passes to one per _refillInterval seconds; with the interval of 1,
			// a frame at 10.2 after a pass at 9.1 runs another pass.
			if (Time.time - _lastRefillTime > _refillInterval) {
				_lastRefillTime = Time.time;
				if (!_refilling)
					Refill ();
			}
		}

		float _refillInterval = 1;
		float _lastRefillTime;
		bool _refilling;

		#endregion

		#region Refilling
		/// <summary>
		/// Groups work by plugin: for each enabled plugin that is not already refilling, it gathers
		/// the providers owned by that plugin in enabled locations that both need and may take a
		/// refill, and hands them over in one call. Providers whose plugin id was unknown hold a
		/// null plugin and are never gathered.
		/// </summary>
		public void Refill ()
		{
			if (!haveAds)
				return;

			// Walk this route to find what to refill, de-dup ad-providers while at it
			foreach (var p in plugins) {
				if (!p.enabled) {
					continue;
				}
				if (p.isRefilling) {
					continue;
				}
				var providersOfInterest = new List<AdProvider> ();
				foreach (var l in locations) {
					if (!l.enabled) {
						continue;
					}
					foreach (var s in l.providers) {
						if (s.plugin == p && s.needRefilling && s.canRefill) {
							providersOfInterest.Add (s);
						}
					}
				}
				if (providersOfInterest.Count > 0) {
					p.Refill (providersOfInterest);
				}
			}
		}
		#endregion

		#region Plugins
		public List<AdPlugin> plugins = new List<AdPlugin> ();

		public AdPlugin GetPluginById (string pluginId)
		{
			foreach (AdPlugin plugin in plugins) {
				if (plugin.id == pluginId) {
					return plugin;
				}
			}
			return null;
		}
		#endregion

		#region Ad configuration
		// Tags can be used by ad systems to steer behaviour for debugging etc, and can also be used to control
		// the behaviour of providers. For example, "pro-only" can be interpreted as "only show ads to paid users"
		public Dictionary<string, object> tags = new Dictionary<string, object> ();

		/// <summary>
		/// Returns the tag cast to T, or defaultValue when the key is absent; the cast throws if
		/// the stored value is of another type.
		/// </summary>
		public T Tag<T> (string key, T defaultValue = default(T))
		{
			if (tags.ContainsKey (key)) {
				return (T)tags [key];
			}
			return defaultValue;
		}

		public List<AdLocation> locations = new List<AdLocation> ();

		/// <summary>
		/// Duplicate ids resolve to the first configured location; an unknown id gives null.
		/// </summary>
		public AdLocation GetLocationById (string locationId)
		{
			foreach (AdLocation location in locations) {
				if (location.id == locationId) {
					return location;
				}
			}
			return null;
		}

		/// <summary>
		/// Rebuilds tags and locations from scratch. Enable flags are set only for plugins named in
		/// the XML, so unnamed plugins keep their current flag, and ids that GetPluginById cannot
		/// find are skipped.
		/// </summary>
		public void Configure (XElement xe)
		{
			tags.Clear ();
			locations.Clear ();

			XElement plugins = xe.Element ("plugins");
			if (plugins != null) {
				foreach (XElement plugin in plugins.Elements("plugin")) {
					AdPlugin p = GetPluginById (XmlUtils.GetStringAttrib (plugin, "id"));
					if (p != null) {
						p.enabled = XmlUtils.GetBoolAttrib (plugin, "enabled", true);
					}
				}
			}

			XElement tagsEl = xe.Element ("tags");
			if (tagsEl != null) {
				// Replaces the whole tag dictionary rather than merging into it.
				this.tags = XmlUtils.ParseSimpleDictionary (tagsEl);
			}

			XElement locationsEl = xe.Element ("locations");
			if (locationsEl != null) {
				foreach (XElement locationEl in locationsEl.Elements("location")) {
					AdLocation location = new AdLocation ();
					this.locations.Add (location);
					location.id = XmlUtils.GetStringAttrib (locationEl, "id", "default");
					Debug.Log ("[i] AdConfig: found location " + location.id);
					location.enabled = XmlUtils.GetBoolAttrib (locationEl, "enabled", true);
					// Attribute defaults are -1 for max impressions, 1 for probability, and zero
					// for interval, period and delay.
					location.maxImpressions = XmlUtils.GetIntAttrib (locationEl, "maximpressions", -1);
					location.probability = XmlUtils.GetFloatAttrib (locationEl, "probability", 1);

					location.interval = XmlUtils.GetFloatAttrib(locationEl, "interval", 0.0f);
					location.period = XmlUtils.GetIntAttrib (locationEl, "period", 0);
					location.delay = XmlUtils.GetFloatAttrib(locationEl, "delay", 0.0f);

					// An absent or unknown mode leaves the location's mode as it was created.
					string mode = XmlUtils.GetStringAttrib (locationEl, "mode");
					if (mode != null) {
						switch (mode) {
						case "sequential":
							location.mode = AdLocation.Mode.Sequential;
							break;
						case "random":
							location.mode = AdLocation.Mode.Random;
							break;
						default:
							Debug.LogWarning ("unknown mode " + mode + " for location " + location.id + ", ignoring");
							break;
						}
					}

					foreach (XElement sourceEl in locationEl.Elements("provider")) {
						AdProvider s = new AdProvider ();
						location.providers.Add (s);
						// This back reference lets ShowingAdState count impressions on the
						// location through the unit's provider.
						s.location = location;

						s.plugin = GetPluginById (XmlUtils.GetStringAttrib (sourceEl, "plugin"));

						// A fallback provider always gets priority 0 and weight 0, whatever its
						// other attributes say; other providers default to 1 for each.
						if (XmlUtils.GetBoolAttrib (sourceEl, "fallback", false)) {
							s.priority = 0;
							s.weight = 0;
						}
						else {
							s.priority = XmlUtils.GetFloatAttrib (sourceEl, "priority", 1);
							s.weight = XmlUtils.GetFloatAttrib (sourceEl, "weight", 1);
						}

						// Parsed into the provider's settings dictionary, which refill procedures
						// read through Get, such as cblocation, nagscreen or placement-id.
						s.dict = XmlUtils.ParseSimpleDictionary (sourceEl);
					}
				}
			}
			else {
				Debug.LogWarning ("[w] warning: no ad locations found, isn't it a bit strange?");
			}
		}
		#endregion




		#region State machine
		class IdleState : ObjectState<AdManager>
		{
			public override bool OnTrigger (string trigger, object[] args)
			{
				switch (trigger) {
				case "Hit":
					{
						// args[0] is the location id; the null id sent by Leave does nothing here.
						string locationId = (string)args [0];
						if (locationId != null) {
							var location = instance.GetLocationById (locationId);
							if (location != null) {
								// Every matching hit is counted, even when CanShowAd then
								// declines.
								location.hits++;
								if (location.CanShowAd ()) {
									Enter (new WaitingAdUnitState (location));
								}
							}
						}
						break;
					}
				}
				return true;
			}
		}

		class WaitingAdUnitState : ObjectState<AdManager>
		{
			public readonly AdLocation location;
			float _showAdTime;

			public WaitingAdUnitState (AdLocation location)
			{
				this.location = location;
				// Absolute time before which no ad is shown; with delay 2 entered at time 10,
				// showing starts on the first Update at or after 12 once a unit is ready.
				_showAdTime = Time.time + location.delay;
			}

			public override bool OnTrigger (string trigger, object[] args)
			{
				if (trigger == "Hit") {
					string locationId = (string)args [0];
					// A hit on another location, or Leave, abandons the wait.
					if (locationId != location.id) {
						Exit (null);
						return false;
					}
				}
				else if (trigger == "Update") {
					// Keeps polling on each Update until the location yields a unit; the wait has
					// no timeout.
					var adUnit = location.GetAdUnit ();
					if (adUnit != null) {
						if (Time.time >= _showAdTime) {
							GoTo (new ShowingAdState (adUnit));
						}
					}
				}

				return true;
			}
		}

		class ShowingAdState : ObjectState<AdManager>
		{
			public readonly AdUnit adUnit;

			public ShowingAdState (AdUnit adUnit)
			{
				this.adUnit = adUnit;
			}

			public override void OnEnter (object[] args)
			{
				// Impressions are counted when showing starts, not when the unit closes.
				adUnit.provider.location.impressions++;
				adUnit.provider.location.lastImpressionTime = Time.time;

				// Assigned before Show so a close raised during Show is caught; the handler also
				// clears the provider's unit, leaving that provider empty for a later refill pass.
				adUnit.closed = delegate(AdUnit sender, bool clicked) {
					// Notify announcement
					if (instance.adUnitClosed != null) {
						instance.adUnitClosed (sender, clicked);
					}
				
					adUnit.provider.adUnit = null;
					Exit (null);
				};

				adUnit.Show ();
			}

			/// <summary>
			/// Hits are ignored while an ad is up, so Enter and Leave cannot interrupt it.
			/// </summary>
			public override bool OnTrigger (string trigger, object[] args)
			{
				if (trigger == "Hit") {
					return true;
				}
				return true;
			}
		}
		#endregion
	}
}
