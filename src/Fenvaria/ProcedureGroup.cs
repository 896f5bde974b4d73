/*
 * Runs its children side by side: OnStart starts each child and OnUpdate updates each one every
 * frame. The group finishes once every child has finished.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Fenvaria 
{
	public class ProcedureGroup : Procedure 
	{
		List<Procedure>
			_group = new List<Procedure>();
		
		List<Procedure>
			_garbage = new List<Procedure>();

		public ProcedureGroup(params Procedure[] procs) 
		{
			foreach (var proc in procs) {
				Add(proc);
			}
		}

		public void Add(Procedure proc, bool wait = true)
		{
			proc._parent = this;
			proc.notify += HandleChildProcedureNotify;
			_group.Add(proc);
		}
		
		/// <summary>
		/// Wraps the child in a sequence that first waits delay seconds.
		/// </summary>
		public void Add(float delay, Procedure proc, bool wait = true)
		{
			var seq = new ProcedureSequence();
			seq.Add(new ProcedureWaitForSeconds(delay));
			seq.Add(proc);
			Add(seq);
		}
				
		private void HandleChildProcedureNotify(Procedure sender, string what, object arg = null)
		{
			// Finished children are only queued here and are removed in PurgeGarbage after the
			// update loop, since removing from _group while it is enumerated would throw.
			if (what == "finished") {
				_garbage.Add(sender);
			}
		}
		
		private void PurgeGarbage() 
		{
			foreach (var proc in _garbage) {
				proc.notify -= HandleChildProcedureNotify;
				_group.Remove(proc);
			}
			_garbage.Clear();
		}

		public override void OnStart() 
		{
			foreach (var proc in _group) {
				proc.OnStart();
			}
		}
		
		public override void OnUpdate()  
		{
			foreach (var proc in _group) {
				proc.OnUpdate();
			}
			PurgeGarbage();
			// A group with no children finishes on its first update.
			if (_group.Count == 0) {
				Finish();
			}
		}
		
		public override void OnDispose() 
		{
			foreach (var proc in _group) {
				proc.OnDispose();
			}
		}
	}
}
