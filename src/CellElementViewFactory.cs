/// <summary>
/// Maps a cell element's data object to a new, unloaded view for it by testing the element's
/// runtime type against each listed data class in turn and returning the first match. The caller
/// then calls Load on the result, passing the cell view and the element; CellView does this in
/// LoadElements and OnCellElementAdded. Each call builds a fresh view, and nothing is cached or
/// pooled here. An element whose type has no branch yields null, and CellView skips it, so that
/// element has no visual.
/// </summary>
public sealed class CellElementViewFactory
{
    public CellElementViewFactory()
    {
    }

    /// <summary>
    /// The checks use "is", so a subclass of a listed data type matches its base class's branch,
    /// and the earliest matching check wins. A null element matches nothing and reaches the final
    /// return.
    /// </summary>
    public static ICellElementView Create(BaseCellElementData element)
    {
        if (element is ShellCED)
        {
            return new ShellCEV();
        }

        if (element is WebCED)
        {
            return new WebCEV();
        }

        if (element is ChameleonCED)
        {
            return new ChameleonCEV();
        }

        if (element is RotatorCED)
        {
            return new RotatorCEV();
        }

        if (element is FogCED)
        {
            return new FogCEV();
        }

        if (element is TrashCED)
        {
            return new TrashCEV();
        }

        if (element is RuneReceiverCED)
        {
            return new RuneReceiverCEV();
        }

        if (element is LocustGeneratorCED)
        {
            return new LocustGeneratorCEV();
        }

        if (element is LocustReceiverCED)
        {
            return new LocustReceiverCEV();
        }

        if (element is FlyCED)
        {
            return new FlyCEV();
        }

        if (element is GeneratorCED)
        {
            return new GeneratorCEV();
        }

        if (element is FloorCED)
        {
            return new FloorCEV();
        }

        if (element is PortalCED)
        {
            return new PortalCEV();
        }

        if (element is ColorShellCED)
        {
            return new ColorShellCEV();
        }

        if (element is SpiderCED)
        {
            return new SpiderCEV();
        }

        if (element is ColorPortalCED)
        {
            return new ColorPortalCEV();
        }

        if (element is TreasureCED)
        {
            return new TreasureCEV();
        }

        if (element is CaterpillarReceiverCED)
        {
            return new CaterpillarReceiverCEV();
        }

        if (element is SpiderLegCED)
        {
            return new SpiderLegCEV();
        }

        if (element is CatCED)
        {
            return new CatCEV();
        }

        if (element is SprawlerCED)
        {
            return new SprawlerCEV();
        }

        if (element is WhaleCED)
        {
            return new WhaleCEV();
        }

        if (element is ShellLeafCED)
        {
            return new ShellLeafCEV();
        }

        if (element is BelkaCED)
        {
            return new BelkaCEV();
        }

        if (element is CaterpillarRoadCED)
        {
            return new CaterpillarRoadCEV();
        }

        if (element is JugCED)
        {
            return new JugCEV();
        }

        if (element is CrystalCED)
        {
            return new CrystalCEV();
        }

        if (element is HoneyCED)
        {
            return new HoneyCEV();
        }
        
        // Null means this element gets no view; both of CellView's callers skip it without adding
        // anything.
        return null;
    }
}
