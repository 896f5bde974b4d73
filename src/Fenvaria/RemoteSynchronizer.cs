/*
 * Periodically downloads data from a URL and merges it into the Store on the same GameObject.
 * Update starts a request once the scheduled time passes; the finish handler either schedules the
 * next regular sync or a short retry, and after a success notifies an optional target through
 * SendMessage.
 */
using UnityEngine;

namespace Fenvaria {
	/// <summary>
	/// Unity adds a Store if missing, so GetComponent in Start finds one.
	/// </summary>
	[RequireComponent(typeof(Store))]
	public class RemoteSynchronizer : MonoBehaviour {
		public float refreshIntervalMinutes = 10f;

		[Header("Remote Sync")]
		public string url;
		public bool remoteSyncOk { get; private set; }
		public bool lastRemoteSyncOk { get; private set; }
		public float lastRemoteSyncTime { get; private set; }
		public float nextRemoteSyncTime { get; private set; }
		private float _retryIntervalSeconds = 5f;

		[Header("Send Message")]
		public GameObject target;
		public string message;
		private Store _store;

		private bool _remoteSyncing;
		private int _failedRemoteSyncAttempts = 0;
		/// <summary>
		/// Up to this many consecutive failures retry after the short interval; one more falls back
		/// to the full refresh interval.
		/// </summary>
		private const int _maxFailedRemoteSyncAttempts = 5;

		void Start() {
			_store = GetComponent<Store>();
			// The first attempt comes about one second after Start.
			nextRemoteSyncTime = Time.time+1;
		}

		void Update() {
			if(Time.time > nextRemoteSyncTime) {
				RemoteSync();
			}
		}

		void RemoteSync() {
			if(string.IsNullOrEmpty(url)) {
				return;
			}
			// nextRemoteSyncTime only moves when a request finishes, so Update calls this every
			// frame meanwhile; the flag keeps a second request from starting. With an empty url it
			// returns without rescheduling.
			if(_remoteSyncing) return;
			Debug.Log("[i] Store "+name+" syncs from url "+url);
			_remoteSyncing = true;
			var proc = new ProcedureWww(url, 5);
			proc.finished += HandleRemoteSyncProcedureFinished;
			proc.Start();
		}

		void HandleRemoteSyncProcedureFinished(Procedure sender) {
			// Detaches so this procedure cannot call the handler again.
			sender.finished -= HandleRemoteSyncProcedureFinished;
			_remoteSyncing = false;
			var www = (ProcedureWww)sender;
			if(www.success) {
				Debug.Log("[i] Store remote sync ok");
				remoteSyncOk = true;
				lastRemoteSyncOk = true;
				lastRemoteSyncTime = Time.time;
				// The default 10 minutes puts the next sync 600 seconds away.
				nextRemoteSyncTime = Time.time + refreshIntervalMinutes*60f;
				_failedRemoteSyncAttempts = 0;
				var xml = www.text;
				// The response text is merged into the store before the target is notified, so the
				// target sees the updated data.
				_store.Merge(xml);
				if(target != null) {
					target.SendMessage(message, _store);
				}
			}
			else {
				Debug.Log("[i] Store remote sync failed");
				if(!string.IsNullOrEmpty(www.error)) {
					Debug.Log("[i] Www error string: "+www.error);
				}
				_failedRemoteSyncAttempts++;
				// remoteSyncOk is only ever set true, so it records that any sync has succeeded,
				// while lastRemoteSyncOk follows the latest attempt.
				lastRemoteSyncOk = false;
				// Failures one to five retry after 5 seconds; the sixth resets the count and waits
				// the full interval.
				if(_failedRemoteSyncAttempts > _maxFailedRemoteSyncAttempts) {
					_failedRemoteSyncAttempts = 0;
					nextRemoteSyncTime = Time.time + refreshIntervalMinutes*60f;
				}
				else {
					nextRemoteSyncTime = Time.time + _retryIntervalSeconds;
				}
			}
		}
	}
}
