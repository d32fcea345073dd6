/// <summary>
/// View of a caterpillar brick (CaterpillarBrickState.caterpillarListener).
/// </summary>
public interface ICaterpillarListener
{
    void OnMoveStart(CellData targetCell);
    void OnMoveEnd();
    void OnWin();
}
