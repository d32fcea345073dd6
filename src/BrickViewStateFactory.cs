/// <summary>
/// Maps a brick's current logic state to a new view-state object that draws it. PopBrickViewState
/// tests brick.State against sixteen concrete state types, one `is` check at a time in a fixed
/// order, and returns a new instance of the matching view state without calling Load on it. Because
/// `is` also matches subclasses, the first matching check wins if one listed state type derives
/// from another. A null State matches no check, and so does any type not listed; both cases return
/// null, so callers must handle a missing view.
/// </summary>
public sealed class BrickViewStateFactory
{
    public static IBrickViewState PopBrickViewState(BrickData brick)
    {
        if (brick.State is SimpleBrickState ) {
            return new SimpleBrickViewState();
        }

        if (brick.State is LineBrickState ) {
            return new LineBrickViewState();
        }

        if (brick.State is BombBrickState) {
            return new BombBrickViewState();
        }

        if (brick.State is ColorBombBrickState) {
            return new ColorBombBrickViewState();
        }

        if (brick.State is PieBrickState) {
            return new PieBrickViewState();
        }

        if (brick.State is TimerBombBrickState) {
            return new TimerBombBrickViewState();
        }

        if (brick.State is BoomerangBrickState) {
            return new BoomerangBrickViewState();
        }

        if (brick.State is GarbageBrickState) {
            return new GarbageBrickViewState();
        }

        if (brick.State is AntilineBrickState) {
            return new AntilineBrickViewState();
        }

        if (brick.State is RuneBrickState) {
            return new RuneBrickViewState();
        }

        if (brick.State is LocustBrickState) {
            return new LocustBrickViewState();
        }

        if (brick.State is CaterpillarBrickState) {
            return new CaterpillarBrickViewState();
        }

        if (brick.State is FishBrickState) {
            return new FishBrickViewState();
        }

        if (brick.State is SprawlerBrickState) {
            return new SprawlerBrickViewState();
        }

        if (brick.State is SwissknifeBrickState) {
            return new SwissknifeBrickViewState();
        }
        
        if (brick.State is BailerBrickState) {
            return new BailerBrickViewState();
        }

        return null;
    }
}
