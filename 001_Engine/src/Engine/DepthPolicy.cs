namespace TheEngine
{
	public static class DepthPolicy
	{
		// Acceleration along y (y is up), in units per second squared.
		public const float GravityConstant = -500f;
	}
}
