/*
 * Three IRandomizer implementations: one wraps System.Random, one is a xorshift generator and one
 * a linear congruential generator. The constructors without a seed take it from System.Random's
 * default or the clock; the int constructors give repeatable sequences.
 */
using UnityEngine;
using Lannedex.Util;

public class Randomizer : IRandomizer
{
	public Randomizer()
	{
		random = new System.Random( );
	}
	
	public Randomizer( int seed )
	{
		random = new System.Random( seed );
	}
	
	public int Range( int min, int max )
	{
		return random.Next( min, max );
	}
	
	public double Range( double min, double max )
	{
		return min + random.NextDouble( ) * (max - min);
	}
	
	public double Value( )
	{
		return random.NextDouble( );
	}
	
	System.Random random;
}

public class RandomizerXorshift : IRandomizer
{
	public RandomizerXorshift()
	{
		x = 123456789u;
		y = 362436069u;
		z = 521288629u;
		// Only the low 32 bits of the tick count go into w, and four discarded draws mix the seed
		// through all four state words.
		w = (uint)(System.DateTime.Now).Ticks;
		for( int i = 0; i < 4; i++ ) {
			getRand( );
		}
	}
	
	public RandomizerXorshift( int seed )
	{
		x = 123456789u;
		y = 362436069u;
		z = 521288629u;
		w = (uint)seed;
		for( int i = 0; i < 4; i++ ) {
			getRand( );
		}
	}
	
	private uint getRand()
	{ 
		uint t;
	
		t = x ^ (x << 11); 
		x = y; y = z; z = w;
		return w = w ^ (w >> 19) ^ (t ^ (t >> 8)); 
	}
	
	public int Range( int min, int max )
	{
		// The result is min plus the draw modulo the span, so it lies in [min, max); an empty or
		// inverted range returns min.
		return (max > min) ? (int)( min + ( getRand( ) % (max - min) ) ) : min;
	}
	
	public double Range( double min, double max )
	{
		return min + Value( ) * (max - min);
	}
	
	public double Value( )
	{
		// Dividing by slightly more than uint.MaxValue keeps the result below 1.
		return getRand( ) / 4294967295.1;
	}
	
	uint x;
	uint y;
	uint z;
	uint w;
}

public class RandomizerLinear : IRandomizer
{
	public RandomizerLinear()
	{
		x = (uint)(System.DateTime.Now).Ticks;
	}
	
	public RandomizerLinear( int seed )
	{
		x = (uint)seed;
	}
	
	private uint getRand()
	{ 
		x = x * 1103515245u + 12345u;
		// Masking keeps 31 bits, and Value divides by just over 2^31 − 1, giving [0, 1); int Range
		// casts the scaled double to int.
		return x & 0x7fffffff;
	}
	
	public int Range( int min, int max )
	{
		return (int)( min + Value( ) * (max - min) );
	}
	public double Range( double min, double max )
	{
		return min + Value( ) * (max - min);
	}
	
	public double Value( )
	{
		return getRand( ) / 2147483647.1;
	}
	
	uint x;
}
