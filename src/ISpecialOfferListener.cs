/// <summary>
/// Reports whether an offer is active locally or on the server, and resets it.
/// </summary>
public interface ISpecialOfferListener {
    bool IsActive { get; }
    bool IsActiveOnServer { get; }
    int TimeOfAction(bool needMathf=true);
    void Reset();
}
