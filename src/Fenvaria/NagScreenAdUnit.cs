/*
 * Presents a NagScreen as an ad unit: Show forwards the screen's closed callback to the unit's
 * closed and activates the screen, while Hide deactivates it without reporting.
 */
using UnityEngine;


namespace Fenvaria
{
	public class NagScreenAdUnit : AdUnit
	{
		public readonly NagScreen nagScreen;

		public NagScreenAdUnit (NagScreen nagScreen)
		{
			this.nagScreen = nagScreen;
		}

		public override void Show ()
		{
			// Assignment replaces any earlier callback on this screen, so only the latest unit
			// shown on it receives close reports.
			nagScreen.closed = delegate(bool ok) {
				if (closed != null) {
					closed (this, ok);
				}
			};
			nagScreen.gameObject.SetActive (true);
		}

		public override bool CanHide ()
		{
			return true;
		}

		public override void Hide ()
		{
			Cleanup ();
		}

		void Cleanup ()
		{
			nagScreen.gameObject.SetActive (false);
		}
	}
}
