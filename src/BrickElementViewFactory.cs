/// <summary>
/// Выдает в зависимости от элемента кирпичика
/// </summary>
public class BrickElementViewFactory
{
    /// <summary>
    /// Star, marker and time-bonus elements each get a new view; any other element, or null, gives
    /// null, which BrickView treats as having no element view.
    /// </summary>
    public static IBrickElementListener Create(IBrickElement element)
    {
        if (element is StarBrickElement)
        {
            return new StarBrickElementView();
        }

        if (element is MarkerBrickElement)
        {
            return new MarkerBrickElementView();
        }

        if (element is AdditionalTimeBrickElement)
        {
            return new AdditionalTimeBrickElementView();
        }
        return null;
    }
}
