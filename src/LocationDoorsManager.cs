/*
 * Plays the door-open animation when the location reports a finished global quest, and can reset
 * the open-door animators. Awake needs a LocationUI in the scene, and OnDestroy unsubscribes from
 * it.
 */
using UnityEngine;

public class LocationDoorsManager : MonoBehaviour {

    [SerializeField]
    private DoorController[] _doorControllers;

    LocationUI _locationUI;

    void Awake() {
        _locationUI = FindObjectOfType<LocationUI>();
        _locationUI.OnGlobalQuestDone += TryStartAnimation;
    }

    void OnDestroy() {
        _locationUI.OnGlobalQuestDone -= TryStartAnimation;
    }
  
    public void TryStartAnimation() {
        foreach (var test in _doorControllers) {
            var doorStateMachine = test.GetComponentsInChildren<Animator>();
            // Only the first controller with any Animator under it gets the open animation; the
            // loop stops there.
            if(doorStateMachine.Length > 0) {
                test.ShowDoorOpenAnimation(doorStateMachine);
                break;
            }
        }
    }

    public void TryEndAnimation() {
        foreach (var test in _doorControllers) {
            var doorStateMachine = test.GetComponentsInChildren<Animator>();
            foreach (var door in doorStateMachine) {
                // Hides the tutorial picture under each "open_door_str" animator, switching the
                // object off and back on around the change.
                if (door.gameObject.name == "open_door_str") {
                    door.gameObject.SetActive(false);
                    var child = door.gameObject.transform.Find("tutor_01_pic_01");
                    if (child != null) {
                        SpriteRenderer childSprite = child.GetComponent<SpriteRenderer>();
                        if (childSprite != null) {
                            childSprite.gameObject.SetActive(false);
                        }
                    }
                    door.gameObject.SetActive(true);
                }
            }
        }
    }
}
