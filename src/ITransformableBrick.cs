/// <summary>
/// Marks a brick that can be transformed by a machete.
/// </summary>
public interface ITransformableBrick {
    void TransformByMachete();
}
