/*
 * Gathers decor items that begin to appear in the location scene while tracking is on, keeping
 * only those flagged decorSelect that the user does not own yet. The list survives
 * StopDecorAddTracking until CleanUp empties it.
 */
using System.Collections.Generic;

public class AfterQuestChangeDecorCollection
{
	private static List<DecorLibItem> _decorsToChange = new List<DecorLibItem>();

	private static bool _isTracking        = false;

	public static void StartDecorAddTracking() {
		_isTracking = true;
		LocationScene.OnDecorStartedToAppear += OnSceneDecorPlaced;
	}

	static void OnSceneDecorPlaced(int decorID) {
		DecorLibItem newDecor = DecorLibrary.Instance.GetItem (decorID);

		// Nothing filters duplicates, so a decor that appears twice is listed twice.
		if (newDecor.decorSelect && !UserData.Instance.decor.CheckHasDecor (decorID)) {
			_decorsToChange.Add (newDecor);
		}
	}
		
	public static List<DecorLibItem> DecorsToChange {
		get { return _decorsToChange; }
	}

	public static void StopDecorAddTracking() {
		LocationScene.OnDecorStartedToAppear -= OnSceneDecorPlaced;
		_isTracking = false;
	}

	public static void CleanUp() {
		_decorsToChange.Clear ();
	}

	public static bool IsTracking () {
		return _isTracking;
	}
}
