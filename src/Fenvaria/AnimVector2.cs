/*
 * Animates a named Vector2 property on a target object through the generic property animation,
 * supplying only the interpolation; easing defaults to linear in both constructors.
 */
using UnityEngine;

namespace Fenvaria {
	public class AnimVector2 : GenericPropertyAnim<Vector2> {
		public AnimVector2(object target, string property, Vector2 v0, Vector2 v1, float duration, EasingEquations.Equation eq = EasingEquations.Equation.Linear) {
			SetTarget(target, property);
			SetValues(v0, v1, duration);
			Easing = eq;
		}
		public AnimVector2(object target, string property, float t0, Vector2 v0, float t1, Vector2 v1, EasingEquations.Equation eq = EasingEquations.Equation.Linear) {
			SetTarget(target, property);
			SetValues(t0, v0, t1, v1);
			Easing = eq;
		}
		/// <summary>
		/// Vector2.Lerp clamps f to 0..1 and blends x and y separately, so (0,0) to (4,2) at f=0.5
		/// gives (2,1).
		/// </summary>
		protected override Vector2 Lerp(Vector2 a, Vector2 b, float f) {
			return Vector2.Lerp(a, b, f);
		}
	}
}
