/*
 * Turns a placed decor item into a toy that its linked pet walks to and plays with, tied into the
 * feed reminder bubble and the reward flow. A tap or a bubble click reaches Interaction. It sends
 * the pet to the helper point, turns it and lets the pet act, and the pet then calls
 * OnToyActionDone, which logs the play, rewards a ready decor and raises the end event. All toys
 * share the bubble, IgnoreTap and FeedBubbleController's ReminderToy and PrevToy. A coroutine
 * started in Activate watches the pet's distance to toggle an alert animation.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ToyController : DecorController
{
    /// <summary>
    /// Raised with the toy once the pet has reached and turned to the helper point, just before the
    /// pet acts; subclasses can raise it through CallOnToyInerationBeginFromChild.
    /// </summary>
    public static event System.Action<ToyController> OnToyInteractionBegin;
    public static event System.Action<ToyController> OnToyInteractionEnd;
    /// <summary>
    /// Both area events pass the decor id and then the pet id, and are raised by CheckIfPetInArea
    /// when the pet crosses the influence radius.
    /// </summary>
    public static event System.Action<int, int> OnAreaEnter;
    public static event System.Action<int, int> OnAreaExit;

    /// <summary>
    /// Shared by every toy: while it is true, InteractWithPet does nothing, and starting an
    /// interaction sets it back to false.
    /// </summary>
    public static bool IgnoreTap = false;

    /// <summary>
    /// Sound played together with the play animation; left empty, no sound plays.
    /// </summary>
    [SerializeField] private string _animationAudio;

    /// <summary>
    /// One bubble for all toys: ShowBubble creates it once and then reuses it for whichever toy
    /// asks, and HideBubble acts on it whoever calls.
    /// </summary>
    protected static FeedBubbleController _feedBubble;

    protected PetController _petController;
    /// <summary>
    /// Looks the pet up lazily; while no match exists the lookup runs again on every read, so
    /// callers still need a null check.
    /// </summary>
    public PetController PetController
    {
        get
        {
            if (_petController == null) FindPet();
            return _petController;
        }
    }

    protected List<PetController> _petControllers;
    /// <summary>
    /// Built once from every pet id of the library item; pets missing from the scene are left out,
    /// so the list can be shorter than the ids or empty.
    /// </summary>
    public List<PetController> PetControllers
    {
        get
        {
            if (_petControllers == null) FindPets();
            return _petControllers;
        }
    }

    /// <summary>
    /// Where the pet stands to play and, below, which way it faces; both fall back to zero when the
    /// helper child is missing.
    /// </summary>
    public Vector3 BasePosition
    {
        get { return startTransform == null ? Vector3.zero : startTransform.position; }
    }

    public Vector3 BaseRotation
    {
        get { return startTransform == null ? Vector3.zero : startTransform.localRotation.eulerAngles; }
    }

    public Vector3 WishPosition
    {
        get { return wishTransform == null ? Vector3.zero : wishTransform.position; }
    }

    public Vector3 WishRotation
    {
        get { return wishTransform == null ? Vector3.zero : wishTransform.localRotation.eulerAngles; }
    }

    public bool IsToyForSleep
    {
        get { return DecorId == 14 || DecorId == 31 || DecorId == 5 || DecorId == 125 || DecorId == 169 || DecorId == 150; }
    }

    /// <summary>
    /// True from the start of InteractWithPet until OnToyActionDone resets it.
    /// </summary>
    public bool ActionDoing { get; protected set; }


    private bool _petInArea;
    /// <summary>
    /// Squared influence radius set in Start, so distance checks can compare squared magnitudes
    /// without a square root; a radius of 3 stores 9.
    /// </summary>
    protected float _areaRadius2;
    protected SkinnedMeshRenderer _renderer;
    private GameObject _attentionAnimation;

    /// <summary>
    /// Takes the first pet listed for the decor, the same entry FindPet resolves.
    /// </summary>
    public int PetId { get { return LibItem.pet[0]; } }

    /// <summary>
    /// Icon path for the bubble, built from the feed id of this toy's pet; subclasses may supply
    /// another.
    /// </summary>
    protected virtual string feedIconSpritePath
    {
        get
        {
            int feedId = PetLibrary.Instance.GetPetFeed(PetId);
            string spritePath = "Pictures/Feeding/feed_ico_" + feedId;
            return spritePath;
        }
    }

    /// <summary>
    /// Both model lookups run again on every read and give null when the model child or the
    /// component is missing.
    /// </summary>
    protected Animation legacyAnimation
    {
        get
        {
            Transform fbx = transform.Find("decor/fbx");
            return fbx == null ? null : fbx.GetComponent<Animation>();
        }
    }

    protected Animator animator
    {
        get
        {
            Transform fbx = transform.Find("decor/fbx");
            if (fbx == null)
            {
                return null;
            }

            return fbx.GetComponent<Animator>();
        }
    }

    /// <summary>
    /// Start and wish points default to the same helper child; subclasses can override them to use
    /// separate points.
    /// </summary>
    protected virtual Transform startTransform
    {
        get
        {
            return transform.Find("decor/fbx/helper");
        }
    }

    protected virtual Transform wishTransform
    {
        get
        {
            return transform.Find("decor/fbx/helper");
        }
    }

    public Transform ReminderPoint
    {
        get { return transform.Find("decor/ReminderPoint"); }
    }

    public virtual Transform DropPoint
    {
        get { return transform.Find("decor/DropPoint"); }
    }

    protected override void Start()
    {
        _renderer = GetComponentInChildren<SkinnedMeshRenderer>();
        AddAttentionAnimation();
        _areaRadius2 = SettingsLibrary.Instance.client.decorInfluenceRadius * SettingsLibrary.Instance.client.decorInfluenceRadius;
        FindPet();
        if (PetController != null)
        {
            // Removing the handler before adding it keeps at most one subscription from this toy
            // on the pet's disable event.
            PetController.OnPetDisable -= OnHidePet;
            PetController.OnPetDisable += OnHidePet;
        }
    }

    public override void Activate()
    {
        base.Activate();
        // The area watch measures from the renderer, so it only starts when a renderer was found
        // in Start.
        if (_renderer != null)
        {
            StartCoroutine(CheckIfPetInArea());
        }
    }

    public override void TapHandler()
    {
        base.TapHandler();
    }

    protected override void TapEventStart()
    {
        base.TapEventStart();
        // A tap runs the base tap handling first and then starts the pet interaction.
        Interaction();
    }

    protected virtual void Interaction()
    {
        if (PetController == null) return;
        InteractWithPet();
    }

    /// <summary>
    /// Starts a play session for the linked pet; each early return below leaves the pet and the toy
    /// unchanged.
    /// </summary>
    public virtual void InteractWithPet()
    {
        if (IgnoreTap) return;
        if (PetController == null) return;
        if (!PetController.gameObject.activeSelf) return;
        // A pet busy with a different toy is pulled away unless that toy is one of the kinds or
        // the decor listed below; its old toy's animation stops and the pet is deactivated and
        // reactivated to reset it.
        if (PetController.currentToy != null)
        {
            // Tapping the toy the pet is already using does nothing.
            if (PetController.currentToy.DecorId == DecorId) return;

            if (PetController.currentToy is FeederController) return;
            if (PetController.currentToy is BathController) return;
            if (PetController.currentToy is UmbrellaController) return;
            if (PetController.currentToy is TrainController) return;
            if (PetController.currentToy is TeaPartyController) return;
            if (PetController.currentToy.DecorId == 171) return;

            PetController.currentToy.EndAnimation();
            PetController.Deactivate();
            PetController.Activate();
        }
        
        // Readiness is read before any state changes and decides below whether the message panel
        // or the reminder bubble is shown.
        bool needFakeInteracion = UserData.Instance.feedTimings.IsDecorReady(DecorId);
        PetController.StopInteraction();
        ActionDoing = true;
        PetController.InteractionWithDecorsStart();
        PetController.currentToy = this;
        // Walk, then turn over 0.2 seconds, then raise the begin event and let the pet act, with
        // OnToyActionDone as its completion callback; PlayAnimation is passed to GoTo as a further
        // callback.
        PetController.GoTo(startTransform.position, () =>
        {
            PetController.RotateTo(startTransform.localRotation.eulerAngles, () =>
            {
                if (OnToyInteractionBegin != null) OnToyInteractionBegin(this);
                PetController.DoActionWithObject(DecorId, OnToyActionDone);
            }, 0.2f);
        }, PlayAnimation);
        IgnoreTap = false;

        // A ready decor shows its message and hides the bubble; otherwise, if some toy holds the
        // reminder and no bubble exists, that toy's bubble is shown again and the panel is hidden.
        if (needFakeInteracion)
        {
            MessagePanelManager.Instance.TryShow(DecorId);
            HideBubble();
        }
        else if (FeedBubbleController.ReminderToy != null)
        {
            if (_feedBubble == null)
            {
                FeedBubbleController.ReminderToy.ShowBubble();
            }

            MessagePanelManager.Instance.Hide();
        }
    }

    /// <summary>
    /// Acts only when this toy holds the feed reminder: it skips the decor in the feed timings and
    /// clears the bubble, the pet's current toy and the reminder.
    /// </summary>
    public void OnHideDecor()
    {
        Debug.LogFormat("OnHideDecor {0} ({1})", DecorId, FeedBubbleController.ReminderToy != null ? FeedBubbleController.ReminderToy.DecorId : 0);
        if (FeedBubbleController.ReminderToy == null) return;
        if (FeedBubbleController.ReminderToy.DecorId != DecorId) return;

        UserData.Instance.feedTimings.SkipDecor(FeedBubbleController.ReminderToy, false);
        HideBubble();
        PetController.currentToy = null;
        FeedBubbleController.ReminderToy = null;
    }

    public void OnHidePet()
    {
        Debug.LogFormat("OnHidePet {0} decorId: {1}", PetController != null ? PetController.PetId.ToString() : "none", DecorId);
        if (FeedBubbleController.ReminderToy == null) return;
        if (FeedBubbleController.ReminderToy.DecorId != DecorId) return;
        
        MessagePanelManager.Instance.HideOfCurrentDecor(DecorId);
        // The reminder is released three seconds later through Invoke by method name, so renaming
        // HideReminderWithFlightToAnother would silently stop it.
        Invoke("HideReminderWithFlightToAnother", 3f);
    }

    private void HideReminderWithFlightToAnother()
    {
        PetController.currentToy = null;
        // Same hand-off as at the end of GiveReward: this toy becomes PrevToy and no toy holds the
        // reminder.
        FeedBubbleController.PrevToy = this;
        FeedBubbleController.ReminderToy = null;
    }

    /// <summary>
    /// Called by the pet when its action ends. The current toy is cleared and the animation stopped
    /// before logging, and the flags are reset last, after the end event.
    /// </summary>
    protected virtual void OnToyActionDone()
    {
        MessagePanelManager.Instance.Hide();
        PetController.currentToy = null;
        EndAnimation();

        DecorLibItem item = DecorLibrary.Instance.GetItem(DecorId);
        // Only the first drop entry is logged; with no entries the logged currency count is zero.
        DropData dropData = item.drop.Length > 0 ? item.drop[0] : null;
        LogManager.Instance.Table.AddInteraction(DecorId, PetLibrary.Instance.GetPetFeed(PetId), PetId, dropData != null ? dropData.GetCurrencyCount(3) : 0);

        // Readiness is checked again after the play; only a ready decor adds achievement progress
        // and gives a reward.
        if (UserData.Instance.feedTimings.IsDecorReady(DecorId))
        {
            UserData.Instance.achievements.AddProgressByDecor(DecorId);
            GiveReward();
        }

        if (OnToyInteractionEnd != null) OnToyInteractionEnd(this);
        ActionDoing = false;
        PetController.InteractionWithDecorsEnd();
    }

    public void ForceActionDone()
    {
        OnToyActionDone();
    }

    /// <summary>
    /// Shows the bubble for this toy and moves the camera to it unless a cutscene holds the camera.
    /// </summary>
    public void CreateNewFeedReminder(ToyController prevToy)
    {
        ShowBubble();
        if (!LocationScene.Instance.camInCutscene) LocationScene.Instance.MoveCameraToDecor(DecorId);
        if (prevToy != null)
        {
            // With a previous toy, the reminder point jumps to that toy's reminder point and
            // tweens back to its own place over one second, so the marker appears to fly across.
            Vector3 pos = ReminderPoint.transform.position;
            ReminderPoint.transform.position = prevToy.ReminderPoint.position;
            ReminderPoint.transform.DOMove(pos, 1f).OnComplete(() =>
            {
            });
        }
    }

    public void ShowBubble()
    {
        // Reads the field rather than the property, so no pet lookup happens here; a toy whose pet
        // was never found shows no bubble.
        if (_petController == null) return;

        if (_feedBubble != null)
        {
            _feedBubble.Show(this);
        }
        else
        {
            _feedBubble = WindowsManager.Instance.ShowToyBubble(feedIconSpritePath, this, OnFeedBubbleClick);
        }
    }

    public void ChangeVisibleOfToyBubble(float alphaValue, float time = 0.25f)
    {
        if (_feedBubble == null)
        {
            return;
        }

        _feedBubble.ChangeVisibleOfToyBubble(alphaValue, time);
    }

    public virtual void HideBubble(bool needDestroy = true)
    {
        if (_feedBubble == null)
        {
            return;
        }

        _feedBubble.Hide(needDestroy);
    }

    protected virtual void OnFeedBubbleClick()
    {
        // A bubble click counts as a tap on the decor and starts the same interaction.
        if (OnTap != null) OnTap(_decorId);
        Interaction();
    }

    /// <summary>
    /// Polls every 0.8 seconds. Entry needs the squared distance below the squared radius and exit
    /// needs it at or above it, so each crossing raises one event; with radius 3 (9), a pet 2 away
    /// (4) enters and one 3 away (9) exits.
    /// </summary>
    private IEnumerator CheckIfPetInArea()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.8f);
            if (PetController == null)
            {
                // With no pet yet it keeps waiting, and the property retries the lookup on each
                // pass.
                continue;
            }

            Vector3 guide = PetController.transform.position - _renderer.transform.position;
            if (!_petInArea)
            {
                if (guide.sqrMagnitude < _areaRadius2)
                {
                    _petInArea = true;
                    ShowAttentionAnimation();

                    if (OnAreaEnter != null)
                    {
                        OnAreaEnter(DecorId, PetController.PetId);
                    }
                }
            }
            else if (guide.sqrMagnitude >= _areaRadius2)
            {
                _petInArea = false;
                HideAttentionAnimation();

                if (OnAreaExit != null)
                {
                    OnAreaExit(DecorId, PetController.PetId);
                }
            }
        }
    }

    /// <summary>
    /// Base toys allow the pet reminder unconditionally; subclasses restrict it.
    /// </summary>
    public virtual bool CanShowPetReminder()
    {
        return true;
    }

    /// <summary>
    /// Grants the decor's currency at the drop point and then passes the reminder on; without a
    /// drop point, drop entries or a positive count nothing is given.
    /// </summary>
    private void GiveReward()
    {
        Debug.LogFormat("GiveReward id {0}", DecorId);
        if (DropPoint == null)
        {
            return;
        }

        if (LibItem.drop == null) return;
        if (LibItem.drop.Length <= 0) return;

        int dropCount = 0;
        CurrencyDrop currencyDrop = null;
        QuestDropController.ETYPE typeDrop = QuestDropController.ETYPE.Crystal;
        if (LibItem.Drop.currency.crystal > 0)
        {
            // Crystals take precedence over keys and are scaled by a random 1.0 to 1.9 with
            // integer division: Random.Range(10, 20) yields 10 to 19, so 5 crystals give 5*10/10 =
            // 5 up to 5*19/10 = 9.
            dropCount = LibItem.Drop.currency.crystal * Random.Range(10, 20) / 10;
            currencyDrop = new CurrencyDrop {crystal = dropCount};
            typeDrop = QuestDropController.ETYPE.Crystal;
        }
        else if (LibItem.Drop.currency.key > 0)
        {
            dropCount = LibItem.Drop.currency.key;
            currencyDrop = new CurrencyDrop {key = dropCount};
            typeDrop = QuestDropController.ETYPE.Key;
        }

        if (dropCount == 0) return;

        // The applied drop keeps the library entries but replaces their currency with the single
        // rolled amount.
        Drops dropRes = new Drops(LibItem.drop) {currency = currencyDrop};
        UserData.Instance.ApplyDrop(dropRes);
        UserData.Instance.feedTimings.UpdatePlayTime(this, dropRes.currency, typeDrop);

        // A drop effect is loaded from Resources and placed at the drop point to show the same
        // count.
        QuestDropController questPrefab = Resources.Load<QuestDropController>("QuestDropController");
        QuestDropController instNew = Instantiate(questPrefab);
        instNew.transform.position = DropPoint.position;

        instNew.Load(dropCount, false, typeDrop);

        FeedBubbleController.PrevToy = this;
        FeedBubbleController.ReminderToy = null;
        HideBubble();
    }

    /// <summary>
    /// Maps the first pet id to its controller type and takes the scene's instance of it; an
    /// unknown id or an absent pet leaves the field null.
    /// </summary>
    private void FindPet()
    {
        if (_petController != null) return;

        if (LibItem.pet == null || LibItem.pet.Length == 0)
        {
            Debug.LogWarning("Toy with DecorId " + DecorId + " have not pet!");
            return;
        }

        switch (LibItem.pet[0])
        {
            case (int)PetController.EPetID.Cat:
                _petController = FindObjectOfType<CatController>();
                break;

            case (int)PetController.EPetID.Dog:
                _petController = FindObjectOfType<DogController>();
                break;

            case (int)PetController.EPetID.Rabbit:
                _petController = FindObjectOfType<RabbitController>();
                break;

            case (int)PetController.EPetID.CatBlue:
                _petController = FindObjectOfType<KittyController>();
                break;

            case (int)PetController.EPetID.DogPink:
                _petController = FindObjectOfType<PuppyController>();
                break;

            case (int)PetController.EPetID.RabbitRoyal:
                _petController = FindObjectOfType<BunnyController>();
                break;

            case (int)PetController.EPetID.Hamster:
                _petController = FindObjectOfType<HamsterController>();
                break;
        }
    }

    /// <summary>
    /// Same mapping as FindPet, over every listed id. With no ids the list stays null, so the
    /// warning repeats on each read of PetControllers.
    /// </summary>
    private void FindPets()
    {
        if (_petControllers != null) return;

        if (LibItem.pet == null || LibItem.pet.Length == 0)
        {
            Debug.LogWarning("Toy with DecorId " + DecorId + " have not pet!");
            return;
        }

        _petControllers = new List<PetController>();

        foreach (int petId in LibItem.pet)
        {
            PetController petController = null;
            switch (petId)
            {
                case (int)PetController.EPetID.Cat:
                    petController = FindObjectOfType<CatController>();
                    break;

                case (int)PetController.EPetID.Dog:
                    petController = FindObjectOfType<DogController>();
                    break;

                case (int)PetController.EPetID.Rabbit:
                    petController = FindObjectOfType<RabbitController>();
                    break;

                case (int)PetController.EPetID.CatBlue:
                    petController = FindObjectOfType<KittyController>();
                    break;

                case (int)PetController.EPetID.DogPink:
                    petController = FindObjectOfType<PuppyController>();
                    break;

                case (int)PetController.EPetID.RabbitRoyal:
                    petController = FindObjectOfType<BunnyController>();
                    break;

                case (int)PetController.EPetID.Hamster:
                    petController = FindObjectOfType<HamsterController>();
                    break;
            }

            if (petController != null)
            {
                _petControllers.Add(petController);
            }
        }
    }

    protected void CallOnToyInerationBeginFromChild(ToyController toy)
    {
        if (OnToyInteractionBegin != null) OnToyInteractionBegin(toy);
    }

    /// <summary>
    /// Caches the alert object when the decor has one; without it, showing and hiding the alert do
    /// nothing.
    /// </summary>
    protected void AddAttentionAnimation()
    {
        Transform decor = transform.Find("decor");
        if (decor == null)
        {
            return;
        }

        Transform attention = decor.Find("Touch_alert");
        if (attention == null)
        {
            return;
        }

        _attentionAnimation = attention.gameObject;
    }

    private void ShowAttentionAnimation()
    {
        if (_attentionAnimation == null)
        {
            return;
        }

        SetAnimationState(true);
    }

    private void HideAttentionAnimation()
    {
        if (_attentionAnimation == null)
        {
            return;
        }

        SetAnimationState(false);
    }

    /// <summary>
    /// Switches the alert's first child and the Animator flag together, so both must exist under
    /// the alert object.
    /// </summary>
    private void SetAnimationState(bool state)
    {
        _attentionAnimation.transform.GetChild(0).gameObject.SetActive(state);
        _attentionAnimation.GetComponent<Animator>().SetBool("objectEnabled", state);
    }

    /// <summary>
    /// Plays the optional sound and the play state, while EndAnimation returns the Animator to the
    /// empty state; subclasses extend both.
    /// </summary>
    protected virtual void PlayAnimation()
    {
        if (!string.IsNullOrEmpty(_animationAudio))
        {
            AudioManager.Instance.PlaySound(_animationAudio, false);
        }

        if (animator != null)
        {
            animator.Play("play");
        }
    }

    public virtual void EndAnimation()
    {
        if (animator != null)
        {
            animator.Play("empty");
        }
    }

    public override string ToString()
    {
        return string.Format("ToyController {0} ({1})", name, DecorId);
    }
}
