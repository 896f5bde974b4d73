/*
 * Reflection-driven tweens that run as procedures. SetTarget resolves a named property or field on
 * a target. Each OnUpdate passes the seconds elapsed since OnStart to the abstract Update, which
 * writes a value through SetMemberValue. AnimSetValue writes one fixed value, and
 * GenericPropertyAnim eases between two values using a Lerp that subclasses supply.
 */
using System.Reflection;
using UnityEngine;


namespace Fenvaria 
{
	// Base class for procedure that tweens some parameter from value to value
	public abstract class Anim : Procedure 
	{
		public bool
			_updatedAtLeastOnce = false;
		
		public string
			Name;

		public object
			UserData;
		
		protected float _t0, _t1;
		public EasingEquations.Equation Easing = EasingEquations.Linear;
		float _startedAtTime;

		protected object _target;
		protected string _member;
		
		PropertyInfo _propertyInfo;
		FieldInfo _fieldInfo;
		
		public abstract void Update(float t);
		
		protected Anim() 
		{
		}

		public float StartTime 
		{
			get 
			{
				return _t0;
			}
		}
		
		public float EndTime
		{
			get 
			{
				return _t1;
			}
		}
		
		/// <summary>
		/// Moves the whole window by dt seconds without changing its length, e.g. 1..3 shifted by 2
		/// becomes 3..5.
		/// </summary>
		public void Shift(float dt) 
		{
			_t0 += dt;
			_t1 += dt;
		}

		public override void OnStart()
		{
			_startedAtTime = Time.time;
		}
		
		public override void OnUpdate()  
		{
			var elapsedTime = Time.time - _startedAtTime;
			
			// Past EndTime the final Update still runs before Finish, so the member lands on its
			// last value even when a frame skips over EndTime.
			if (elapsedTime > _t1) {
				Update(elapsedTime);
				Finish();
			} else {
				Update(elapsedTime);
			}
		}
		
		public object Target
		{
			get 
			{
				return _target;
			}
		}
		
		public string Member 
		{
			get 
			{
				return _member;
			}
		}
		
		public void SetTarget(object target_object, string target_member)
		{
			_target = target_object;
			_member = target_member;
			
			var type = target_object.GetType();
			
			// A property with this name wins, and the field is looked up only when no property
			// exists. If neither exists, SetMemberValue silently does nothing.
			_propertyInfo 
				= type.GetProperty(_member, BindingFlags.Static
				                   | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			
			if (_propertyInfo == null) {
				_fieldInfo 
					= type.GetField(_member, BindingFlags.Static
					                | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			}
		}

		protected void SetMemberValue(object value)
		{
			if (_propertyInfo != null) {
				_propertyInfo.SetValue(_target, value, null);
			} else if (_fieldInfo != null) {
				_fieldInfo.SetValue(_target, value);
			}
		}

		public override bool IsUsingObject(object o) 
		{
			return o == _target;
		}
	}

	//
	// sets value at specified time and never changes it again
	//
	public class AnimSetValue<T> : Anim
	{
		T _value;

		/// <summary>
		/// The default time of -1 is below any elapsed time, so the value is written and the
		/// procedure finishes on its first update.
		/// </summary>
		public AnimSetValue(object target, string property, T val, float time = -1)
		{
			SetTarget(target, property);
			_t0 = time;
			_t1 = time;
			_value = val;		
		}

		public override void Update(float t)
		{
			if (t >= StartTime) {
				SetMemberValue(_value);
			}
		}
	}

	//
	// Procedure with start/end values.
	// Sets value of specified member between times from start value to end value
	//
	public abstract class GenericPropertyAnim <T> : Anim 
	{
		T _v0, _v1;
		
		public void SetValues(float t0, T v0, float t1, T v1) 
		{
			_t0 = t0;
			_v0 = v0;
			_t1 = t1;
			_v1 = v1;
		}
		
		public void SetValues(T v0, T v1, float duration) 
		{
			SetValues(0, v0, duration, v1);
		}
				
		public T StartValue 
		{
			get 
			{
				return _v0;
			}
		}

		public T EndValue
		{
			get 
			{
				return _v1;
			}
		}
		
		// Evaluate at time t
		public T Eval(float t) 
		{
			if (t < _t0) 
				return _v0;
			
			if (t >= _t1)
				return _v1;
			
			// Normalized progress, e.g. t0 = 0, t1 = 2, t = 0.5 gives k = 0.25, which goes through
			// Easing before Lerp. The early returns above keep t1 == t0 from dividing by zero.
			float k = (t - _t0) / (_t1 - _t0);
			var kk = EasingEquations.Eval(Easing, k, 0, 1, 1);
			return Lerp(_v0, _v1, kk);
		}
		
		protected abstract T Lerp(T a, T b, float k);
		
		//
		// Time of Update() is real time in seconds elapsed since procedures was started
		//
		public override void Update(float t) 
		{
			SetMemberValue(Eval(t));
		}
	}
}
