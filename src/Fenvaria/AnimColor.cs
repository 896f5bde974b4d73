/*
 * Animates a named Color property on a target object through the generic property animation,
 * overriding only the blend step; the two constructors differ in how the values and timing are
 * given.
 */
using UnityEngine;

namespace Fenvaria {
	public class AnimColor : GenericPropertyAnim<Color> {
		public AnimColor(object target, string property, Color v0, Color v1, float duration, EasingEquations.Equation eq = EasingEquations.Equation.Linear) {
			SetTarget(target, property);
			SetValues(v0, v1, duration);
			Easing = eq;
		}
		public AnimColor(object target, string property, float t0, Color v0, float t1, Color v1, EasingEquations.Equation eq = EasingEquations.Equation.Linear) {
			SetTarget(target, property);
			SetValues(t0, v0, t1, v1);
			Easing = eq;
		}
		/// <summary>
		/// Color.Lerp clamps f to 0..1 and blends r, g, b and alpha separately, so red to clear at
		/// f=0.5 gives (0.5, 0, 0, 0.5).
		/// </summary>
		protected override Color Lerp(Color a, Color b, float f) {
			return Color.Lerp(a, b, f);
		}
	}
}
