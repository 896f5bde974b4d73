/*
 * Base unit of work run by a ProcedureManager: the manager calls OnStart once and OnUpdate each
 * frame until Finish is called. Composite procedures link children through _parent so that the
 * children inherit their manager.
 */
using System;
using UnityEngine;


// Derive from Procedure class to make a new class that performs specific action

namespace Fenvaria 
{
	public class Procedure 
	{
		public Procedure _parent = null;
		public ProcedureManager _procedureManager = null;
		bool _finished = false;
		public event System.Action<Procedure> finished;

		public Procedure Parent 
		{
			get 
			{
				return _parent;
			}
		}
		
		public ProcedureManager procedureManager 
		{
			get 
			{
				// Walks up the parent chain until it finds an ancestor with an assigned manager,
				// and returns null if there is none.
				if (_procedureManager != null)
					return _procedureManager;
				
				if (_parent != null)
					return _parent.procedureManager;
				
				return null;
			}
		}
		
		public void Start(ProcedureManager procedureManager) 
		{
			procedureManager.StartProc(this);
		}
		
		public void Start() 
		{
			ProcedureManager pm = null;
			if (_parent != null) {
				pm = _parent.procedureManager;
			} else {
				pm = ProcedureManager.current;
			}
			Start(pm);
		}
		
		public void Start(string procedureManagerName) 
		{
			ProcedureManager pm = ProcedureManager.Get(procedureManagerName);
			if (pm != null) {
				Start(pm);
			} else {
				throw new UnityException("Procedure.Start(): can't find ProcedureManager named " + procedureManagerName);
			}
		}
		
		public bool IsFinished() 
		{
			return _finished;
		}
		
		/// <summary>
		/// Runs at most once. Order: notify "finished" first, which parents use to advance, then
		/// the one-shot finished event, then OnDispose, then all notify handlers are dropped.
		/// </summary>
		public void Finish() 
		{
			if (_finished)
				return;
			
			_finished = true;
			FireNotify("finished");
			if (finished != null) {
				finished(this);
				finished = null;
			}
			OnDispose();
			notify = null;
		}
		
		public virtual void OnStart() 
		{
		}
		
		public virtual void OnUpdate() 
		{
		}
		
		public virtual void OnDispose() 
		{
		}
		
		public virtual bool IsUsingObject(object o) 
		{
			return false;
		}
		
#region notify stuff

		public delegate void NotifyHandler(Procedure sender, string what, object arg = null);
		public event NotifyHandler notify;
		
		protected void FireNotify(string what, object arg = null) 
		{
			if (notify!=null) notify(this, what, arg);
		}
#endregion	
	}
}
