/*
 * A decor door that loads the garden or house scene when tapped in the Normal state, provided the
 * house location is unlocked and the door is not locked. Once the location has finished loading, a
 * door with no visual child has its BoxCollider disabled, so it cannot be tapped.
 */
using UnityEngine;

public class DoorController : DecorController {
    [SerializeField]
    ScenesInfo.Names.NamesEnum _scene;

    /// <summary>
    /// Subscribes after base.Start; OnDestroy removes the same handler.
    /// </summary>
    protected override void Start() {
        base.Start();
        LocationScene.OnAllLoaded += ValidateBoxColliderActivity;
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        LocationScene.OnAllLoaded -= ValidateBoxColliderActivity;
    }

    void ValidateBoxColliderActivity() {
        if (transform.childCount == 0) {
            // A door with no child has no placed visual, so its collider is turned off; the object
            // must carry a BoxCollider.
            GetComponent<BoxCollider>().enabled = false;
        }
    }

    public override void TapHandler() {
        base.TapHandler();
    }

    /// <summary>
    /// The base OnTap event is raised before any of these checks, so listeners are notified even
    /// when no scene loads. Any scene value other than the two listed hides the UI but loads
    /// nothing.
    /// </summary>
    protected override void TapEventStart() {
        base.TapEventStart();
        if (!UserData.Instance.levelProgress.LocationHouseAvaible) {
            return;
        }
        if (State == LocationUI.LocationState.ChangeDecor) {
            return;
        }
        if (LocationScene.Instance.DoorIsLocked) {
            return;
        }
        Debug.Log("YANKEE, GO HOME!");
        FindObjectOfType<LocationUI>().HideUI(true, true, true, true, true);
        switch (_scene) {
            case ScenesInfo.Names.NamesEnum.LocationGarden:
                SceneLoader.LoadLocationGarden();
                break;
            case ScenesInfo.Names.NamesEnum.LocationHouse:
                SceneLoader.LoadLocationHouse();
                break;
        }
    }

    /// <summary>
    /// Sets the "start" bool on every animator passed in.
    /// </summary>
    public void ShowDoorOpenAnimation(Animator[] animators) {
        foreach (Animator animator in animators) {
            animator.SetBool("start", true);
        }
    }
}
