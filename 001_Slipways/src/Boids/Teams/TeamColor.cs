namespace Slipways.Boids.Teams
{
	/// <summary>
	/// A team has some colors that we make sure to apply consistently.
	/// This is it: The set of colors. 
	/// </summary>
	public enum TeamColor
	{
		/// <summary>
		/// Order matters to any code that indexes colours by this enum.
		/// </summary>
		Primary,
		Secondary,
		Tertiary,
		Laser,
		Explosion
	}
}
