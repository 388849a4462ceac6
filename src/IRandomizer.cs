/// <summary>
/// A source of random numbers that can be seeded, so one seed gives one room.
/// </summary>
public interface IRandomizer
{
	/// <summary>
	/// An int in [min, max).
	/// </summary>
	int Range( int min, int max );

	/// <summary>
	/// A double in [min, max).
	/// </summary>
	double Range( double min, double max );

	/// <summary>
	/// A double in [0, 1).
	/// </summary>
	double Value( );
}
