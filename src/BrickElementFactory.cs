/*
 * Creates a new brick element for a known integer ID; IsBrickElement lets callers check an ID
 * first.
 */
using System;
using System.Linq;

public class BrickElementFactory
{
	#region Fields

	/// <summary>
	/// Holds the same IDs as the switch cases below, so every ID passing IsBrickElement maps to an
	/// element.
	/// </summary>
	private static readonly int[] ids = new int[]
	{
		4,
		3,
		24
	};

	#endregion

	#region Public Methods

	public static IBrickElement GetElementByID( int id )
	{
		switch ( id )
		{
			case 4:
				return new StarBrickElement();
			case 3:
				return new MarkerBrickElement();
			case 24:
				return new AdditionalTimeBrickElement();
			default:
				// Any ID not listed, such as 0, throws here.
				throw new Exception();
		}
	}

	public static bool IsBrickElement( int id )
	{
		return BrickElementFactory.ids.Contains( id );
	}

	#endregion
}
