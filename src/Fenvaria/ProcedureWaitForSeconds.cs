using UnityEngine;


namespace Fenvaria 
{
	// It's different from WaitForSeconds, because it doesn't use MonoBehaviour.StartCoroutine()
	// procedures/procedure managers not use Unity coroutines at all
	public class ProcedureWaitForSeconds : Procedure 
	{
		float _interval;
		float _t0, _t1;
		object _arg;

		public ProcedureWaitForSeconds(float interval) 
		{
			_interval = interval;
		}
		
		public override void OnStart() 
		{
			_t0 = Time.time;
			_t1 = _t0 + _interval;
		}
		
		public override void OnUpdate()  
		{
			if (Time.time > _t1) {
				Finish();
			}
		}
	}
}
