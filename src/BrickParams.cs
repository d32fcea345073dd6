/// <summary>
/// Parameter bag for creating or restoring bricks; a saved brick sets isSaved and nests its state
/// and element parameters.
/// </summary>
public class BrickParams
{
    public int id;
    public int color;
    public int level;
    public bool isVertical;
    public bool isStartBoost;
    public bool skipTurn;
    public int count;
    public bool isPregenerated;
    public int lifeTime;
    public bool isHidden;

    public bool isSaved;
    public BrickParams state;
    public BrickParams element;
}
