/*
 * Runs its children one after another. Only the child at _index is updated, and its "finished"
 * notification starts the next child at once, in the same frame.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


namespace Fenvaria 
{
	public class ProcedureSequence : Procedure 
	{
		List<Procedure>
			_seq = new List<Procedure>();
		
		int _index = 0;

		public ProcedureSequence(params Procedure[] procs) 
		{
			foreach (var proc in procs) {
				Add(proc);
			}
		}
		
		public void Add(Procedure proc) 
		{
			proc._parent = this;
			proc.notify += HandleChildProcedureNotify;
			_seq.Add(proc);
		}

		private void HandleChildProcedureNotify(Procedure sender, string what, object arg = null)
		{
			if (what == "finished") {
				// launch next procedure
				sender.notify -= HandleChildProcedureNotify;
				_index++;
				// After the last child, _index equals the count, so OnUpdate and OnDispose stop
				// forwarding and the sequence finishes.
				if (_index < _seq.Count) {
					_seq[_index].OnStart();	
				} else {
					Finish();
				}
			}
		}
		
		public override void OnStart() 
		{
			// An empty sequence finishes as soon as it starts.
			if (_seq.Count > 0) {
				_seq[0].OnStart();
			} else {
				Finish();
			}
		}
		
		public override void OnUpdate()  
		{
			if (_index < _seq.Count) {
				_seq[_index].OnUpdate();	
			}
		}
		
		public override void OnDispose() 
		{
			if (_index < _seq.Count) {
				_seq[_index].OnDispose();	
			}
		}
	}
}
