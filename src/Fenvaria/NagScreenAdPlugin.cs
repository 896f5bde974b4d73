/*
 * Ad plugin that refills providers with a nag-screen procedure. GetNagScreenByName matches screens
 * by their object's name and returns the first match, or null.
 */
namespace Fenvaria
{
	public class NagScreenAdPlugin : AdPlugin
	{
		public static NagScreenAdPlugin instance = new NagScreenAdPlugin ();

		public NagScreen[] nagScreens;

		public NagScreenAdPlugin () : base ("nagscreen")
		{
		}

		public NagScreen GetNagScreenByName (string name)
		{
			foreach (var nagScreen in nagScreens) {
				if (nagScreen.gameObject.name == name) {
					return nagScreen;
				}
			}
			return null;
		}

		public override Procedure RefillProvider (AdProvider provider)
		{
			return new ProcedureNagScreenRefill (provider);
		}
	}
}
