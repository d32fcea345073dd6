/*
 * A feeder toy that feeds the pet linked to it. TryFeed checks the pet and then starts the
 * interaction. It spawns a FeedPacket from Resources and launches it, and the packet's show
 * callback reveals the feed objects under the decor. When the toy action ends, the feed is hidden
 * again. A linked small feeder, when present with an active decor, repeats the packet and feeding
 * steps.
 */
using UnityEngine;

public class FeederController : ToyController {
    [SerializeField]
    private FeederController _smallFeeder;
    private Transform _smallFeederChild;

    /// <summary>
    /// Looks up the feed type for the linked pet through PetLibrary on every read.
    /// </summary>
    public int FeedId {
        get { return PetLibrary.Instance.GetPetFeed(PetId); }
    }

    /// <summary>
    /// The result includes the "feed" transform itself and its inactive children. It is null
    /// without a "decor" child, but a "decor" without "feed" throws.
    /// </summary>
    public Transform[] feedView {
        get {
            Transform decor = transform.Find("decor");
            if (decor == null) {
                return null;
            }
            return decor.Find("feed").GetComponentsInChildren<Transform>(true);
        }
    }

    private GameObject _feedPacketPrefab;
    private FeedPacketController _feedPacket;

    protected override void Start() 
    {
        // The prefab must exist under Resources as "FeedPacket". The feed starts hidden until a
        // packet reveals it.
        base.Start();
        _feedPacketPrefab = Resources.Load<GameObject>("FeedPacket");
        HideFeedView();
    }

    public override Transform DropPoint {
        get { return transform.Find("decor").Find("FeedDropPoint"); }
    }

    protected override Transform startTransform {
        get {
            return transform.Find("decor").Find("AnimPoint");
        }
    }

    public Transform FeedPackPointLand {
        get {
            return transform.Find("decor").Find("FeedPackPoint-Land");
        }
    }

    public Transform FeedPackPointAir {
        get {
            return transform.Find("decor").Find("FeedPackPoint-Air");
        }
    }

    void ShowFeedPacket() {
        Debug.LogFormat("ShowFeedPacket {0}", DecorId);
        // Allows only one packet at a time; TryFeed clears the reference after launching, so each
        // feed creates a new one.
        if (_feedPacket != null) {// already showed
            return;
        }
        if (_feedPacketPrefab == null) {
            return;
        }
        GameObject feedpack = Instantiate(_feedPacketPrefab);
        _feedPacket = feedpack.GetComponent<FeedPacketController>();
        _feedPacket.Show(this, ShowFeedView);

        // The small feeder's decor is looked up once and cached; while that decor is missing the
        // lookup is retried on the next call.
        if (_smallFeeder != null && _smallFeederChild == null) {
            _smallFeederChild = _smallFeeder.transform.Find("decor");
        }
        if (_smallFeederChild != null && _smallFeeder.gameObject.activeSelf)
        {
            _smallFeeder.ShowFeedPacket();
        }
    }

    void ShowFeedView() {
        Debug.LogFormat("ShowFeedView");
        if (feedView == null) {
            return;
        }
        foreach (Transform child in feedView) {
            child.gameObject.SetActive(true);
        }
    }

    void HideFeedView() {
        if (feedView == null) {
            return;
        }
        foreach (Transform child in feedView) {
            child.gameObject.SetActive(false);
        }
    }

    void HideFeedPacket() {
        if (_feedPacket == null) {
            return;
        }
        Destroy(_feedPacket.gameObject);
    }

    /// <summary>
    /// Feeding is skipped when there is no pet, the pet is inactive, the pet is already at this
    /// feeder, or the pet is in a bath.
    /// </summary>
    public void TryFeed() {
        if (PetController == null) {
            return;
        }
        if (!PetController.gameObject.activeSelf) {
            return;
        }
        if (PetController.currentToy != null) {
            if (PetController.currentToy.DecorId == DecorId) {
                return;
            }
            // if pet in bath -- fail
            if (PetController.currentToy is BathController) {
                return;
            }
        }
        Debug.LogFormat("TryFeed {0} Pet {1}", DecorId, PetController.PetId);
        InteractWithPet();
        
        ShowFeedPacket();
        if (_feedPacket != null)
        {
            // Clears the reference right after launch, so HideFeedPacket finds nothing for this
            // packet later.
            _feedPacket.LaunchFeed();
            _feedPacket = null;
        }
        if (_smallFeeder != null && _smallFeederChild == null)
        {
            _smallFeederChild = _smallFeeder.transform.Find("decor");
        }
        if (_smallFeederChild != null && _smallFeeder.gameObject.activeSelf)
        {
            // The small feeder runs its own guards, so it skips feeding if its pet is already at
            // it or in a bath.
            _smallFeeder.TryFeed();
        }
    }

    protected override void Interaction() {
        TryFeed();
    }

    /// <summary>
    /// Hides the feed objects and removes any packet still held once the toy action ends.
    /// </summary>
    protected override void OnToyActionDone() {
        base.OnToyActionDone();
        HideFeedView();
        HideFeedPacket();
    }

    /// <summary>
    /// Builds the preview path from the pet id, for example PetId 3 gives
    /// "Pictures/Preview/pets/pet_head_3"; it gives an empty string when no pet is linked.
    /// </summary>
    protected override string feedIconSpritePath {
        get {
            if (PetController == null) {
                return string.Empty;
            }
            string path = "Pictures/Preview/pets/pet_head_" + PetController.PetId;
            return path;
        }
    }

    /// <summary>
    /// Null when the decor child is missing, or when it has no AnimPoint.
    /// </summary>
    protected override Transform wishTransform {
        get {
            Transform decor = transform.Find("decor");
            if (decor == null) {
                return null;
            }
            Transform anim = decor.Find("AnimPoint");
            return anim;
        }
    }
}
