/*
 * Creates a new brick state chosen by the brick's library item ID, then loads it with the given
 * params and brick data before returning it. Despite the Pop and Pool names, each call builds a
 * fresh object and nothing is reused.
 */
using System;

public sealed class BrickStateFactory
{
	#region Public Methods

	public static IBrickState PopBrickState( BrickParams source, BrickData brick )
	{
		IBrickState brickState = BrickStateFactory.GetPoolByLibItemId( brick.libItem.id );
		// The state is loaded before it is returned, so callers always get a filled state.
		brickState.Load( source, brick );

		return brickState;
	}

	#endregion

	#region Private Methods

	private static IBrickState GetPoolByLibItemId( int id )
	{
		switch ( id )
		{
			case 1:
				return new SimpleBrickState();
			case 3:
				return new TimerBombBrickState();
			case 10:
				return new GarbageBrickState();
			case 11:
				return new AntilineBrickState();
			case 8:
				return new PieBrickState();
			case 9:
				return new BoomerangBrickState();
			case 7:
				return new RuneBrickState();
			case 2:
				return new LocustBrickState();
			case 6:
				return new CaterpillarBrickState();
			case 4:
				return new ColorBombBrickState();
			case 12:
				return new LineBrickState();
			case 5:
				return new BombBrickState();
			case 13:
				return new FishBrickState();
			case 14:
				return new SprawlerBrickState();
			case 15:
				return new SwissknifeBrickState();
			case 17:
				return new BailerBrickState();
			default:
				// IDs with no case, such as 16 or 0, fail here and report the ID.
				throw new Exception( "cant create state for brick, libItemID=" + id );
		}
	}

	#endregion
}
