/// <summary>
/// Exposes two read-only float weights, Weight and InnerWeight, for a droppable item.
/// </summary>
public interface IDropWeightable {

    float Weight { get; }
    float InnerWeight { get; }

}
