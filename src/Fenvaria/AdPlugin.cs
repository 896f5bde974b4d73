/*
 * Base for an ad network plugin. Refill turns a batch of providers into one ProcedureSequence of
 * per-provider procedures and marks the plugin busy until that sequence finishes. Subclasses
 * supply the procedure for one provider through RefillProvider.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Fenvaria
{
	public class AdPlugin
	{
		public readonly string id;
		public bool enabled = true;

		public AdPlugin (string id)
		{
			this.id = id;
		}

		// Walk through given providers and (if necessary) trigger refilling
		public void Refill (List<AdProvider> providers)
		{
			// A second call while a sequence runs is dropped, which matches the isRefilling check
			// in AdManager.Refill.
			if (isRefilling) {
				return;
			}
			isRefilling = true;

			ProcedureSequence seq = new ProcedureSequence ();

			// Collect procedures for each provider
			foreach (AdProvider provider in providers) {
				// Providers in the list that belong to other plugins are skipped.
				if (provider.plugin == this) {
					Procedure p = RefillProvider (provider);
					// A null procedure, such as the one this base RefillProvider returns, adds
					// nothing to the sequence.
					if (p != null) {
						seq.Add (p);
					}
				}
			}

			seq.finished += HandleRefillProcedureFinished;
			seq.Start ();
		}

		void HandleRefillProcedureFinished (Procedure sender)
		{
			// Unsubscribes and clears the busy flag, so the next refill pass can use this plugin
			// again.
			sender.finished -= HandleRefillProcedureFinished;
			isRefilling = false;
		}

		public bool isRefilling { get; private set; }

		public virtual Procedure RefillProvider (AdProvider provider)
		{
			return null;
		}
	}
}
