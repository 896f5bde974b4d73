/*
 * Calls a named method on a target by reflection when started, then finishes at once.
 */
using System.Reflection;
using System;
using UnityEngine;


namespace Fenvaria 
{
	// Invoke any current method with procedural control
	public class ProcedureInvokeMethod : Procedure 
	{
		object _target;
		string _method;
		object[] _params;
		
		MethodInfo _methodInfo;
		
		public ProcedureInvokeMethod(object target, string method, object[] parameters = null) 
		{
			_target = target;
			_method = method;
			_params = parameters;
			
			var c = target.GetType();
			
			// Overloads are matched by the runtime types of the given arguments; without arguments
			// the method is looked up by name alone. If no method matches, OnStart finishes
			// without a call.
			if (parameters != null) {
				Type[] types = new Type[parameters.Length];
				for (var i = 0; i < parameters.Length; ++i) {
					types[i] = parameters[i].GetType();
				}
				_methodInfo = c.GetMethod(method, types);
			} else {
				_methodInfo = c.GetMethod(_method);
			}
		}
		
		public override void OnStart() 
		{
			if (_methodInfo == null) {
				Finish();
				return;
			}
			
			_methodInfo.Invoke(_target, _params);
			
			Finish();
		}
	}
}
