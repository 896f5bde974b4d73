namespace Fenvaria 
{
	// Easing of a value from b by c over the duration d, at time t
	public static class EasingEquations 
	{
		public enum Equation 
		{
			Linear
		}

		public const Equation Linear = Equation.Linear;

		public static float Eval(Equation eq, float t, float b, float c, float d) 
		{
			return c * t / d + b;
		}
	}
}
