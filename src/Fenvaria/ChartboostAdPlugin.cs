/*
 * Ad plugin, shared through a static instance, whose refill of a provider is a new interstitial
 * refill procedure.
 */
namespace Fenvaria
{
	public class ChartboostAdPlugin : AdPlugin
	{
		public static ChartboostAdPlugin instance = new ChartboostAdPlugin ();

		public ChartboostAdPlugin () : base ("chartboost")
		{
		}

		public override Procedure RefillProvider (AdProvider provider)
		{
			return new ProcedureChartboostRefillInterstitial (provider);
		}
	}
}
