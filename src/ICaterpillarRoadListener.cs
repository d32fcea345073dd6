/// <summary>
/// View of a caterpillar road cell (CaterpillarRoadCED.roadListener).
/// </summary>
public interface ICaterpillarRoadListener
{
    void OnGrainEat();
    void SetBlinkStartCell();
}
