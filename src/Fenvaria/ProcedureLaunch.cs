using UnityEngine;


namespace Fenvaria 
{
	// Start single procedure -- the hard way
	public class ProcedureLaunch : Procedure 
	{
		Procedure _proc;
		
		public ProcedureLaunch(Procedure proc) 
		{
			_proc = proc;
		}
		
		public override void OnStart()  	
		{
			_proc.Start();
			Finish();
		}
	}
}
