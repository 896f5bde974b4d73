using UnityEngine;

namespace Fenvaria 
{
	// Fetches an url; finishes when the answer is in, or unsuccessfully once the timeout (game time) has passed
	public class ProcedureWww : Procedure 
	{
		readonly string _url;
		readonly float _timeout;
		WWW _www;
		float _deadline;

		public bool success { get; private set; }
		public string text { get; private set; }
		public string error { get; private set; }

		public ProcedureWww(string url, float timeoutSeconds) 
		{
			_url = url;
			_timeout = timeoutSeconds;
		}

		public override void OnStart() 
		{
			_deadline = Time.time + _timeout;
			_www = new WWW(_url);
		}

		public override void OnUpdate() 
		{
			if (_www.isDone) {
				error = _www.error;
				text = _www.text;
				success = string.IsNullOrEmpty(error);
				Finish();
			} else if (Time.time > _deadline) {
				error = "timeout";
				Finish();
			}
		}
	}
}
