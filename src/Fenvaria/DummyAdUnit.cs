namespace Fenvaria
{
	/// <summary>
	/// Ad unit that shows nothing and closes at once.
	/// </summary>
	public class DummyAdUnit : AdUnit
	{
		public override void Show ()
		{
			if (closed != null)
				closed (this, false);
		}

		public override bool CanHide ()
		{
			return true;
		}

		public override void Hide ()
		{
		}
	}
}
