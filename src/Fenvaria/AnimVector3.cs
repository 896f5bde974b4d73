/*
 * Animates a named Vector3 property on a target object through the generic property animation,
 * supplying only the interpolation; easing defaults to linear in both constructors.
 */
using UnityEngine;

namespace Fenvaria {
	public class AnimVector3 : GenericPropertyAnim<Vector3> {
		public AnimVector3(object target, string property, Vector3 v0, Vector3 v1, float duration, EasingEquations.Equation eq = EasingEquations.Equation.Linear) {
			SetTarget(target, property);
			SetValues(v0, v1, duration);
			Easing = eq;
		}
		public AnimVector3(object target, string property, float t0, Vector3 v0, float t1, Vector3 v1, EasingEquations.Equation eq = EasingEquations.Equation.Linear) {
			SetTarget(target, property);
			SetValues(t0, v0, t1, v1);
			Easing = eq;
		}
		/// <summary>
		/// Vector3.Lerp clamps f to 0..1 and blends each axis separately, so (0,0,0) to (2,4,6) at
		/// f=0.5 gives (1,2,3).
		/// </summary>
		protected override Vector3 Lerp(Vector3 a, Vector3 b, float f) {
			return Vector3.Lerp(a, b, f);
		}
	}
}
