namespace Fenvaria 
{
	// Easing of a value from b by c over the duration d, at time t
	public static class EasingEquations 
	{
		public enum Equation 
		{
			Linear,
			QuadEaseIn,
			QuadEaseOut,
			QuadEaseInOut
		}

		public const Equation Linear = Equation.Linear;

		public static float Eval(Equation eq, float t, float b, float c, float d) 
		{
			switch (eq) {
			case Equation.QuadEaseIn:
				t /= d;
				return c * t * t + b;
			case Equation.QuadEaseOut:
				t /= d;
				return -c * t * (t - 2) + b;
			case Equation.QuadEaseInOut:
				t /= d / 2;
				if (t < 1) {
					return c / 2 * t * t + b;
				}
				t -= 1;
				return -c / 2 * (t * (t - 2) - 1) + b;
			default:
				return c * t / d + b;
			}
		}
	}
}
