/// <summary>
/// Character event listener
/// </summary>
public interface IFishListener {
	/// <summary>
	/// The eating cat is passed so listeners can react to the specific cat involved.
	/// </summary>
	void OnEatenByCat(CatCED cat);
}
