/*
 * Animates a named float property on a target object along a straight line between two values,
 * using the generic property animation with a plain linear blend.
 */
using UnityEngine;

namespace Fenvaria {
	public class AnimFloat : GenericPropertyAnim<float> {
		public AnimFloat(object target, string property, float v0, float v1, float duration, EasingEquations.Equation eq = EasingEquations.Equation.Linear) {
			SetTarget(target, property);
			SetValues(v0, v1, duration);
			Easing = eq;
		}
		public AnimFloat(object target, string property, float t0, float v0, float t1, float v1, EasingEquations.Equation eq = EasingEquations.Equation.Linear) {
			SetTarget(target, property);
			SetValues(t0, v0, t1, v1);
			Easing = eq;
		}
		/// <summary>
		/// Mathf.Lerp clamps f to 0..1, so an eased f that overshoots 1 still stops at the end
		/// value: 2 to 6 at f=0.25 gives 3.
		/// </summary>
		protected override float Lerp(float a, float b, float f) {
			return Mathf.Lerp(a, b, f);
		}
	}
}
