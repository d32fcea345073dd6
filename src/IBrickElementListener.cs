/// <summary>
/// View of a brick element, created by BrickElementViewFactory and held by BrickView.
/// </summary>
public interface IBrickElementListener
{
    void Init(BrickView view, IBrickElement element);
    void OnDestroyed();
    void Clear();
}
