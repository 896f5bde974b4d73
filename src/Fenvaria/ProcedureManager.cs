/*
 * A MonoBehaviour that owns and drives procedures every frame. StartProc queues a procedure, and
 * Update removes finished ones, starts queued ones, then updates the running ones.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Fenvaria 
{
	public class ProcedureManager : MonoBehaviour 
	{
		List<Procedure>
			_procedures = new List<Procedure>();
		
		List<Procedure>
			_proceduresToStart = new List<Procedure>();
		
		List<Procedure>
			_garbage = new List<Procedure>();
		
		public bool IsObjectInUse(object o)
		{
			foreach (var proc in _procedures) {
				if (proc.IsUsingObject(o)) {
					return true;
				}
			}
			
			foreach (var proc in _proceduresToStart) {
				if (proc.IsUsingObject(o)) {
					return true;
				}
			}
			
			return false;
		}

		void Start()
		{
		}
		
		public static ProcedureManager current 
		{
			get 
			{
				// Looks up the scene GameObject named "ProcedureManager" and returns null if it is
				// absent.
				return Get("ProcedureManager");
			}
		}
		
		public static ProcedureManager Get(string gameObjectName) 
		{
			var go = GameObject.Find(gameObjectName);
			if (go != null)
				return go.GetComponent<ProcedureManager>();
			return null;
		}
		
		void OnDestroy()
		{
			foreach (var proc in _procedures) {
				proc.OnDispose();
			}
		}
		
		public void StartProc(Procedure proc) 
		{
			// Queueing the same instance twice is ignored.
			if (_proceduresToStart.Contains(proc))
				return;
			_proceduresToStart.Add(proc);
			proc._procedureManager = this;
		}
		
		void Update() 
		{
			// clean finished procedures
			foreach (var proc in _procedures) {
				if (proc.IsFinished()) {
					_garbage.Add(proc);
				}
			}
			foreach (var proc in _garbage) {
				_procedures.Remove(proc);
			}
			_garbage.Clear();
			
			// start new procedures
			while (_proceduresToStart.Count > 0) {
				var proc = _proceduresToStart[0];
				_proceduresToStart.RemoveAt(0);
				_procedures.Add(proc);
				proc.OnStart();
			}
			_proceduresToStart.Clear();
			
			// only then update
			// since procedure can start another procedure and call Update()
			// on itself in a same tick
			foreach (var proc in _procedures) {
				proc.OnUpdate();
			}
		}
	}
}
