/*
 * Procedures that finish inside OnStart: ProcedureAction and its one-argument form run a callback
 * once. ProcedureWithResult hands a value to listeners, and the sequence class tries children one
 * at a time until one yields a non-null result.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


namespace Fenvaria 
{
	public class ProcedureAction : Procedure 
	{
		Action _action;
		
		public ProcedureAction(Action a) 
		{
			_action = a;
		}
		
		public override void OnStart()
		{
			if (_action != null) {
				_action();
			}
			Finish();
		}
	}
	
	public class ProcedureAction<T> : Procedure 
	{
		Action<T> _action;
		T _arg;
		
		public ProcedureAction(Action<T> a, T arg) 
		{
			_action = a;
			_arg = arg;
		}
		
		public override void OnStart()
		{
			if (_action != null) {
				_action(_arg);
			}
			Finish();
		}
	}
	
	//
	// Procedured described by class that should return some result.
	//
	public class ProcedureWithResult<T> : Procedure 
	{
		T _result;
		public event System.Action<T> finishedWithResult;
		
		public T result
		{
			get
			{
				return _result;
			}
		}
		
		/// <summary>
		/// The result is stored and delivered before base Finish, so notify and finished handlers
		/// can already read result.
		/// </summary>
		public void Finish(T result_value)
		{
			_result = result_value;
			
			if (finishedWithResult != null) {
				finishedWithResult(_result);				
			}
			
			finishedWithResult = null;
			
			Finish();
		}
	}
	
	//
	// Start children procedures until somebody return's not null result
	//
	class ProcedureSequenceReturnFirstNotNullResult<T> : ProcedureWithResult<T> where T: class
	{
		List<ProcedureWithResult<T>> 
			_seq = new List<ProcedureWithResult<T>>();
		
		public void Add(ProcedureWithResult<T> proc) 
		{
			proc._parent = this;
			
			_seq.Add(proc);
		}
		
		public override void OnStart()
		{
			// With no children the result is null at once.
			if (_seq.Count == 0) {
				Finish(null);
				return;
			}
			
			_seq[0].notify += HandleNotify;
			_seq[0].Start();		
		}
		
		void HandleNotify (Procedure sender, string what, object arg = null)
		{
			if (what == "finished") {
				sender.notify -= HandleNotify;
				
				var swr = sender as ProcedureWithResult<T>;
				
				// E.g. children A, B and C where A yields null and B yields an object: B's result
				// finishes this procedure and C is never started. Children run under this
				// procedure's manager via Start.
				if (swr.result != null) {
					Finish(swr.result);
				} else {
					// go to next procedure
					var i = _seq.IndexOf(swr);
					if (i + 1 < _seq.Count) {
						swr = _seq[i + 1];
						swr.notify += HandleNotify;
						swr.Start();
					} else {
						Finish(null);
					}
				}
			}
		}
	}
}
