/*
 * Animates a named Quaternion property on a target object through the generic property animation,
 * blending rotations on the sphere rather than by their raw components, with linear easing unless
 * another equation is given.
 */
using UnityEngine;

namespace Fenvaria {
	public class AnimQuaternion : GenericPropertyAnim<Quaternion> {
		public AnimQuaternion(object target, string property, Quaternion v0, Quaternion v1, float duration, EasingEquations.Equation eq = EasingEquations.Equation.Linear) {
			SetTarget(target, property);
			SetValues(v0, v1, duration);
			Easing = eq;
		}
		public AnimQuaternion(object target, string property, float t0, Quaternion v0, float t1, Quaternion v1, EasingEquations.Equation eq = EasingEquations.Equation.Linear) {
			SetTarget(target, property);
			SetValues(t0, v0, t1, v1);
			Easing = eq;
		}
		/// <summary>
		/// Slerp clamps f to 0..1 and turns at a steady angular rate; a component-wise blend would
		/// yield rotations that are not unit length.
		/// </summary>
		protected override Quaternion Lerp(Quaternion a, Quaternion b, float f) {
			return Quaternion.Slerp(a, b, f);
		}
	}
}
