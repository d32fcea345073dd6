/// <summary>
/// Plain data holders for saved brick element and brick state values, without logic.
/// </summary>
public class BrickElementSaveData 
{
    public int id;
    public int count;
    public int lifeTime;
}

public class BrickStateSaveData 
{
    public int color;
    public bool isVertical;
    public int level;
    public int count;
    public bool isPregenerated;
}
