using UnityEngine;

//
// invokes action by OnStart and passes itself to it
// (so it can be Finish()ed later)
//

namespace Fenvaria 
{
	public class ProcedureDelegate : Procedure 
	{
		public delegate void ProcedureHandler(ProcedureDelegate sender);
		public ProcedureHandler Handler;
		
		public ProcedureDelegate(ProcedureHandler handler = null) 
		{
			Handler = handler;
		}
		
		public override void OnStart() 
		{
			if (Handler != null) {
				Handler(this);
			} else {
				Finish();
			}
		}
	}
}
