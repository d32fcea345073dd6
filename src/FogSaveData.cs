/// <summary>
/// The fog manager's turn flags in a rewind snapshot.
/// </summary>
public struct FogSaveData
{
    public bool destroyedThisTurn;
    public bool existedBefore;
}
