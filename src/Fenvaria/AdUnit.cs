using System;

namespace Fenvaria
{
	/// <summary>
	/// An ad ready to be shown, as a provider holds it; closed is called when the ad goes away.
	/// </summary>
	public abstract class AdUnit
	{
		public Action<AdUnit, bool> closed;
		public AdProvider provider;

		public abstract void Show ();

		public abstract bool CanHide ();

		public abstract void Hide ();
	}
}
