/*
 * Runs a pet viewing window over the game scene: it shows one enabled pet at a time, focuses the
 * camera on it, pushes aside or fades decor in front of it, and offers a scrollable list of skins
 * to try on. Load builds the pet list and controllers, Show tweens the UI in, and paging or
 * swiping moves through ShowNextPet, ShowPetInfo and PlayPetAnimation for the new pet. Skin
 * choices load asynchronously and lock special input until applied, and ResetPetSkin puts the
 * saved skin back when leaving a pet. On close, pets that were activated only for this window are
 * sent away, the rest are restored, and the camera, decor and pan clamp return to their prior
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using PetPanelNS;

public class PetPanel : WindowController
{
    public event Action OnCardsShown;

    [SerializeField]
    private Button _backButton;
    [SerializeField]
    private RectTransform _scrollPanel;
    [SerializeField]
    private RectTransform _itemsContent;
    [SerializeField]
    private GameObject _topPanel;
    [SerializeField]
    private Text _petName;
    [SerializeField]
    private Button _renameBtn;
    [SerializeField]
    private ItemInfo _infoPanel;
    [SerializeField]
    private Button _pagingBtnLeft;
    [SerializeField]
    private Button _pagingBtnRight;
    [SerializeField]
    private GameObject _pagingBtnLeftNewSkin;
    [SerializeField]
    private GameObject _pagingBtnRightNewSkin;
    [SerializeField]
    private NextPetButtonsController _petButtons;
    [SerializeField]
    private PetPanelScrollBarController _scrollBar;

    private BirdOffer _birdOffer;
    private GameObject _camera;
    private SimplePanClamp _simplePanClamp;
    private Action _onCloseCallback;
    /// <summary>
    /// Decor transforms moved or faded by HideOverlappingDecor, keyed to their original x position
    /// and sprite alpha so they can be restored.
    /// </summary>
    private Dictionary<Transform, DecorDefaultValues> _hidesObjects = new Dictionary<Transform, DecorDefaultValues>();
    /// <summary>
    /// Decor objects deactivated outright; only ShowHiddenItems reactivates them.
    /// </summary>
    private List<GameObject> _disabledObjects = new List<GameObject>();

    private int _petIndex;
    private int _currentAnimToPlay;
    private ItemsController _itemsController;
    /// <summary>
    /// Pet ids in paging order; _petIndex indexes into this list.
    /// </summary>
    private List<int> _allPetsEnabled;
    private readonly List<PetController> _allPetsEnabledControllers = new List<PetController>();
    /// <summary>
    /// Ids of pets whose GameObject was inactive when the window opened; on close these are sent
    /// away with SimpleLeave instead of being reactivated.
    /// </summary>
    private readonly List<int> _petsWhichWasEnabled = new List<int>();
    private PetSkinLibItem _selectedSkin;
    private Vector3 _startingCamPos;
    /// <summary>
    /// Looping rotation tween for the displayed pet; kept so it can be killed before a new one
    /// starts or on close.
    /// </summary>
    private Sequence _podiumSeq;

    public override void Load(object[] options)
    {
        base.Load(options);
        _birdOffer = FindObjectOfType<BirdOffer>();

        var leanPantClampGO = GameObject.Find("LeanTouch");
        if (leanPantClampGO != null)
        {
            _simplePanClamp = leanPantClampGO.GetComponent<SimplePanClamp>();
        }
        _camera = GameObject.Find("Main Camera");
        // The three Removes drop ids 5, 7 and 9 from paging, and FindControllersOfEnabledPets may
        // also remove 11, so the list must be final before the index lookup below.
        _allPetsEnabled = UserData.Instance.pets.GetAllEnabled();
        _allPetsEnabled.Remove(5);
        _allPetsEnabled.Remove(7);
        _allPetsEnabled.Remove(9);
        FindControllersOfEnabledPets();
        // Starts on the pet with id 2 if present, otherwise on the first pet in the list.
        _petIndex = _allPetsEnabled.FindIndex(o => o == 2);

        if (_petIndex < 0)
        {
            _petIndex = 0;
        }

        EnableAllInnactivePetsAndHideReminder();
        _backButton.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.pets.backBtn;
        // options[0] is expected to be the Action run at the end of CloseAnimation.
        _onCloseCallback = (Action)options[0];

        _petButtons.Load(ShowPrevPet, ShowNextPet, _allPetsEnabled);

        _backButton.onClick.AddListener(OnBackBtnClick);

        _pagingBtnLeft.gameObject.SetActive(false);
        _pagingBtnRight.gameObject.SetActive(false);

        _itemsController = new ItemsController(_scrollBar, _pagingBtnLeft, _pagingBtnRight, _pagingBtnLeftNewSkin, _pagingBtnRightNewSkin);
        _itemsController.Load(OnItemClick, _infoPanel);

        _renameBtn.onClick.AddListener(() => {
            WindowsManager.Instance.ShowPetRenameWindow(_allPetsEnabled[_petIndex], SetPetName, false);
        });

        UpdatePetButtons();

        // These positions match the hidden positions, so the tweens in Show slide the back button,
        // scroll panel and top panel in from off screen.
        _backButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(-320f, 0f);
        _scrollPanel.anchoredPosition = new Vector2(0f, -900f);
        _topPanel.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 160f);

        _startingCamPos = _camera.transform.localPosition;

        Lean.LeanTouch.OnFingerSwipe += OnFingerSwipe;

        // Unsubscribing first keeps the handler from being added twice if Load runs again.
        WindowsManager.Instance.OnWindowBeginShow -= OnNewWindowShown;
        WindowsManager.Instance.OnWindowBeginShow += OnNewWindowShown;
    }

    /// <summary>
    /// Hides this panel's UI while another window is shown, then waits for that window's
    /// OnCloseDone. Other PetPanel windows are ignored. The handler unsubscribes itself so nested
    /// windows do not stack up; OnNewWindowClosed subscribes it again.
    /// </summary>
    private void OnNewWindowShown(WindowController window)
    {
        if (window is PetPanel)
        {
            return;
        }

        WindowsManager.Instance.OnWindowBeginShow -= OnNewWindowShown;

        // Unity's overloaded equality makes this true once the component is destroyed, so no UI is
        // touched on a dead object.
        if (this == null)
        {
            return;
        }

        window.OnCloseDone -= OnNewWindowClosed;
        window.OnCloseDone += OnNewWindowClosed;

        HideUI();
    }

    private void OnNewWindowClosed(WindowController window)
    {
        window.OnCloseDone -= OnNewWindowClosed;

        if (this == null)
        {
            return;
        }

        WindowsManager.Instance.OnWindowBeginShow -= OnNewWindowShown;
        WindowsManager.Instance.OnWindowBeginShow += OnNewWindowShown;

        ShowUI();
    }

    private void OnBackBtnClick()
    {
        ResetPetSkin();
        Close();
    }

    /// <summary>
    /// Collects the PetController of each listed pet from the children of the "Pets" object. In a
    /// house location, pet_11 and pet_4 are moved under "Pets" first so the loop can find them;
    /// elsewhere id 11 is dropped from the list.
    /// </summary>
    void FindControllersOfEnabledPets()
    {
        var petsFolder = GameObject.Find("Pets");

        if (ScenesInfo.CurrentScene.IsLocationHouse)
        {
            var projector = GameObject.Find("pet_11");
            if (projector != null)
            {
                projector.transform.SetParent(petsFolder.transform);
            }

            var microphone = GameObject.Find("pet_4");
            if (microphone != null)
            {
                microphone.transform.SetParent(petsFolder.transform);
            }
        }
        else
        {
            _allPetsEnabled.Remove(11);
        }

        foreach (Transform child in petsFolder.transform)
        {
            var pet = child.GetComponent<PetController>();
            if (pet != null && _allPetsEnabled.Contains(pet.PetId))
            {
                _allPetsEnabledControllers.Add(pet);
            }
        }
    }

    /// <summary>
    /// Activates every listed pet that was inactive, remembers those ids, and calls SaveDestination
    /// on all of them, inactive or not.
    /// </summary>
    private void EnableAllInnactivePetsAndHideReminder()
    {
        foreach (var petController in _allPetsEnabledControllers)
        {
            if (!petController.gameObject.activeSelf)
            {
                _petsWhichWasEnabled.Add(petController.PetId);
                petController.gameObject.SetActive(true);
            }

            petController.SaveDestination();
        }
    }

    private void DisableAllInnactivePets()
    {
        foreach (var petController in _allPetsEnabledControllers)
        {
            if (_petsWhichWasEnabled.Contains(petController.PetId))
            {
                petController.SimpleLeave();
            }
        }
    }

    /// <summary>
    /// Reactivates pets hidden by HideAllPetsExceptCurrent, skipping the ones that were inactive
    /// before the window opened.
    /// </summary>
    private void ActivateAllHidedPets()
    {
        foreach (var petController in _allPetsEnabledControllers)
        {
            if (!petController.gameObject.activeSelf && !_petsWhichWasEnabled.Contains(petController.PetId))
            {
                petController.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Pages only on a mostly horizontal swipe: with delta (-50, 20), -50 &lt; -20, so the previous
    /// pet is shown; with (10, 40) neither branch runs.
    /// </summary>
    public void OnFingerSwipe(Lean.LeanFinger finger)
    {
        if (this == null)
        {
            return;
        }

        if (!gameObject.activeSelf)
        {
            return;
        }

        // With fewer than two pets there is nothing to page to.
        if (_allPetsEnabled.Count < 2)
        {
            return;
        }

        var delta = finger.SwipeDelta;

        if (delta.x < -Mathf.Abs(delta.y))
        {
            ShowPrevPet();
        }
        else if (delta.x > Mathf.Abs(delta.y))
        {
            ShowNextPet();
        }
    }

    public override void Show()
    {
        base.Show();

        if (_birdOffer != null)
        {
            _birdOffer.SetVisible(false);
        }

        ShowPetInfo();
        LayoutTopPanels();

        _backButton.GetComponent<RectTransform>().DOAnchorPosX(0f, 0.5f).SetEase(Ease.OutBack, 2f);
        // ShowAnimDone runs once the top panel has finished sliding in.
        _topPanel.GetComponent<RectTransform>().DOAnchorPosY(-12f, 0.5f).SetEase(Ease.OutBack, 2f).OnComplete(() => ShowAnimDone());

        _petButtons.Show();
        PlayPetAnimation();
    }

    public void ShowUI()
    {
        _backButton.GetComponent<RectTransform>().DOAnchorPosX(0f, 0.5f).SetEase(Ease.OutBack, 2f);
        _topPanel.GetComponent<RectTransform>().DOAnchorPosY(-12f, 0.5f).SetEase(Ease.OutBack, 2f);
        _petButtons.ShowUI();
        _pagingBtnLeft.GetComponent<RectTransform>().DOAnchorPosX(80f, 0.3f);
        _pagingBtnRight.GetComponent<RectTransform>().DOAnchorPosX(-80f, 0.3f);
        _scrollPanel.DOAnchorPosY(-450f, 0.3f);
    }

    public void HideUI()
    {
        _backButton.GetComponent<RectTransform>().DOAnchorPosX(-350f, 0.3f);
        _topPanel.GetComponent<RectTransform>().DOAnchorPosY(250f, 0.3f);
        _petButtons.HideUI();
        _pagingBtnLeft.GetComponent<RectTransform>().DOAnchorPosX(-150f, 0.3f);
        _pagingBtnRight.GetComponent<RectTransform>().DOAnchorPosX(150f, 0.3f);
        _scrollPanel.DOAnchorPosY(-900f, 0.3f);
    }

    /// <summary>
    /// The overlap check needs final rect positions, so it runs in a coroutine after the current
    /// frame has been laid out.
    /// </summary>
    private void LayoutTopPanels()
    {
        StartCoroutine(DelayedTopPanelsLayout());
    }

    private IEnumerator DelayedTopPanelsLayout()
    {
        yield return new WaitForEndOfFrame();

        var backBtn = _backButton.transform.parent.GetComponent<RectTransform>();
        var topPetPanel = _topPanel.GetComponent<RectTransform>();
        var backBtnRect = RectTransformToScreenSpace(backBtn);
        var topPetPanelRect = RectTransformToScreenSpace(topPetPanel);

        // If the top panel's left edge reaches the back button's right edge, the panel is
        // re-anchored and pivoted to the left and placed just right of the button. Example: button
        // x 20, width 200, pivot 0.5, scale 1 gives 20 + 100 + 10 = 130.
        if (topPetPanelRect.min.x <= backBtnRect.max.x)
        {
            topPetPanel.anchorMin = new Vector2(0.0f, topPetPanel.anchorMin.y);
            topPetPanel.anchorMax = new Vector2(0.0f, topPetPanel.anchorMax.y);
            topPetPanel.pivot = new Vector2(0.0f, topPetPanel.pivot.y);
            topPetPanel.anchoredPosition = new Vector2(backBtn.anchoredPosition.x +
                                                        backBtn.rect.width * (1 - backBtn.pivot.x) * backBtn.localScale.x +
                                                        10f * backBtn.localScale.x, topPetPanel.anchoredPosition.y);
        }
    }

    /// <summary>
    /// Returns a screen rect with y measured down from the top of the screen, offset by the pivot.
    /// Example: position (400, 300) on a 1000-high screen, size 200x100, pivot (0.5, 0.5) gives x
    /// 300, y 650.
    /// </summary>
    public static Rect RectTransformToScreenSpace(RectTransform transform)
    {
        var size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        var rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
        rect.x -= (transform.pivot.x * size.x);
        rect.y -= ((1.0f - transform.pivot.y) * size.y);
        return rect;
    }

    /// <summary>
    /// Previews arrive through a callback; once the items controller has rebuilt its list from
    /// them, the items panel is slid in.
    /// </summary>
    private void CreateItems()
    {
        var petId = _allPetsEnabled[_petIndex];
        PetSkinHelper.GetPreviews(petId, previews => _itemsController.UpdateItems(petId, previews, ShowItemsPanel));
    }

    /// <summary>
    /// Special input stays locked until OnAssetBundleLoadDone applies the skin. With reset, the
    /// pet's quest material is also restored after loading.
    /// </summary>
    private void OnItemClick(PetSkinLibItem skin, bool reset = false)
    {
        _currentAnimToPlay = 1;
        InputUtility.LockSpecialInput();

        if (reset)
        {
            PetSkinHelper.GetPetSkin(skin, OnAssetBundleLoadDoneWithReset);
        }
        else
        {
            PetSkinHelper.GetPetSkin(skin, OnAssetBundleLoadDone);
        }

        // Recorded so ResetPetSkin can tell whether the pet is wearing something other than its
        // saved skin.
        _selectedSkin = skin;
    }

    private void OnAssetBundleLoadDoneWithReset(PetSkinData data)
    {
        OnAssetBundleLoadDone(data);
        GetPetController(data.LibItem.pet).RetrieveQuestMaterial();
    }

    private void OnAssetBundleLoadDone(PetSkinData data)
    {
        var pet = GetPetController(data.LibItem.pet);
        pet.SetPetSkin(data);
        
        InputUtility.UnlockSpecialInput();
    }

    /// <summary>
    /// Does nothing while _currentAnimToPlay is 0 or less; OnClose sets it to 0 to stop further
    /// animation. The finish action freezes the pet, plays "UIDrop" and starts the turntable
    /// rotation.
    /// </summary>
    private void PlayPetAnimation()
    {
        if (_currentAnimToPlay <= 0)
        {
            return;
        }

        var petId = _allPetsEnabled[_petIndex];
        var pet = GetPetController(petId);
        var destination = pet.transform.localPosition;
        var animId = UserData.Instance.GetLastEnabledAnim(pet.PetId);
        var animsAvailable = AnimationLibrary.Instance.GetAnimIdsForPet(pet.PetId, animId);

        Action finishAction = () =>
        {
            if (this == null)
            {
                return;
            }
            pet.Deactivate();
            pet.GetComponentInChildren<Animator>().Play("UIDrop");
            StartPetPodium(pet);
        };

        // If the chosen animation id is not offered for this pet, the finish step runs at once;
        // otherwise the pet is moved to its current position and finishes on arrival.
        if (animsAvailable.Count == 0 || animsAvailable.FindIndex(o => o == _currentAnimToPlay) == -1)
        {
            finishAction.Invoke();
            return;
        }

        pet.MoveTo(destination, true, finishAction);
    }

    /// <summary>
    /// Each cycle turns the pet 90 degrees about y over 2 seconds from its current angles and
    /// restarts itself on completion, so the rotation runs until StopPetPodium kills it.
    /// </summary>
    void StartPetPodium(PetController pet)
    {
        StopPetPodium();
        _podiumSeq = DOTween.Sequence();
        _podiumSeq.Insert(0, pet.transform.DORotate(new Vector3(pet.transform.eulerAngles.x, pet.transform.eulerAngles.y - 90, pet.transform.eulerAngles.z), 2f).SetEase(Ease.Linear));
        _podiumSeq.OnComplete(() => StartPetPodium(pet));
    }

    void StopPetPodium()
    {
        if (_podiumSeq != null)
        {
            _podiumSeq.Kill();
            _podiumSeq = null;
        }
    }

    private void ShowPrevPet()
    {
        _itemsController.GetInfoPanelController().HidePanel(true);
        ResetPetSkin();
        ShowNextPet(_petIndex - 1);
    }

    private void ShowNextPet()
    {
        _itemsController.GetInfoPanelController().HidePanel(true);
        ResetPetSkin();
        ShowNextPet(_petIndex + 1);
    }

    /// <summary>
    /// Adding the count before the modulo wraps both directions. With 3 pets, index -1 becomes 2
    /// and 2 % 3 = 2, while index 3 becomes 6 and 6 % 3 = 0.
    /// </summary>
    private void ShowNextPet(int index)
    {
        index += _allPetsEnabled.Count;
        _petIndex = index % _allPetsEnabled.Count;

        ShowPetInfo();
        PlayPetAnimation();
        _petButtons.SetButtonsByPet(_petIndex);
    }

    private void ShowPetInfo()
    {
        var petId = CurrentPetId;

        HideAllPetsExceptCurrent(petId);
        SetPetName();

        // Uses the pet's last enabled animation id, falling back to 1 when none is stored.
        _currentAnimToPlay = UserData.Instance.GetLastEnabledAnim(petId);
        if (_currentAnimToPlay <= 0)
        {
            _currentAnimToPlay = 1;
        }

        ShowPet(PetLibrary.Instance.GetItem(petId));
        // Items are rebuilt only after the panel has slid out, so the list does not change while
        // visible.
        HideItemsPanel(CreateItems);
    }

    void SetPetName()
    {
        _petName.text = UserData.Instance.pets.GetName(CurrentPetId);
    }

    private void HideAllPetsExceptCurrent(int petId)
    {
        foreach (var pet in _allPetsEnabledControllers)
        {
            pet.gameObject.SetActive(pet.PetId == petId);
        }
    }

    /// <summary>
    /// With fewer than two pets the paging buttons are disabled.
    /// </summary>
    void UpdatePetButtons()
    {
        _petButtons.SetButtonsByPet(_petIndex);

        if (_allPetsEnabled.Count < 2)
        {
            _petButtons.Disable();
        }
    }

    private void ShowPet(PetLibItem libItem)
    {
        var pet = GetPetController(libItem.id);
        if (FeedBubbleController.ReminderToy)
        {
            FeedBubbleController.ReminderToy.ShowBubble();
        }
        MessagePanelManager.Instance.Hide();

        // Clears the pet's toy and deactivates its behaviour before the camera focuses on it.
        pet.currentToy = null;
        pet.Deactivate();

        MoveCameraToObject(pet.transform);
        HideOverlappingDecor(pet.transform);
    }

    /// <summary>
    /// First snaps every decor piece hidden for the previous pet back to its recorded x and alpha,
    /// with no tween, and forgets it. Then each active child of "Decor" whose z is greater than the
    /// pet's z minus 1 is recorded and faded to 0.4 alpha, disabled, or pushed 3 units away on the
    /// side it is already on.
    /// </summary>
    private void HideOverlappingDecor(Transform pet)
    {
        Color o;

        foreach (var item in _hidesObjects)
        {

            var ctrl = item.Key.GetComponentInParent<DecorController>();
            if (ctrl == null)
            {
                continue;
            }

            if (!ctrl.NotMovable)
            {
                item.Key.DOKill();
                item.Key.transform.position = new Vector3(item.Value.pos, item.Key.transform.position.y, item.Key.transform.position.z);
            }

            var spr = item.Key.GetComponent<SpriteRenderer>();
            if (spr != null)
            {
                spr.DOKill();
                o = spr.color;
                o.a = item.Value.fade;
                spr.color = o;
            }
        }
        _hidesObjects.Clear();

        var decor = GameObject.Find("Decor");
        var childsUnderDecor = decor.GetComponentsInChildren<Transform>();

        foreach (var child in childsUnderDecor.Where(t => t != decor.transform))
        {
            if (child.position.z > pet.transform.position.z - 1 && child.gameObject.activeSelf && child.gameObject.activeInHierarchy)
            {
                var ctrl = child.GetComponentInParent<DecorController>();
                var spr = child.GetComponent<SpriteRenderer>();

                _hidesObjects.Add(child, new DecorDefaultValues(child.position.x, spr != null ? spr.color.a : 1f));

                if (ctrl.UseFade)
                {
                    if (spr != null)
                    {
                        spr.DOFade(0.4f, 0.5f);
                    }
                }
                else if (!ctrl.NotMovable)
                {
                    // Decor to the right of the pet moves further right, anything else moves left,
                    // so it clears the pet without crossing it.
                    if (child.position.x > pet.transform.position.x)
                    {
                        if (ctrl.DisableGameObject)
                        {
                            child.gameObject.SetActive(false);
                            if (!_disabledObjects.Contains(child.gameObject))
                                _disabledObjects.Add(child.gameObject);
                        }
                        else
                        {
                            child.DOMoveX(child.position.x + 3, 0.5f);
                        }
                    }
                    else
                    {
                        if (ctrl.DisableGameObject)
                        {
                            child.gameObject.SetActive(false);
                            if (!_disabledObjects.Contains(child.gameObject))
                                _disabledObjects.Add(child.gameObject);
                        }
                        else
                        {
                            child.DOMoveX(child.position.x - 3, 0.5f);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tweens recorded decor back to its original x and alpha over 0.5 seconds, reactivates
    /// disabled pieces, and clears both collections. Entries whose object has been destroyed are
    /// skipped.
    /// </summary>
    private void ShowHiddenItems()
    {
        foreach (var item in _hidesObjects)
        {
            if(item.Key == null)
            {
                continue;
            }

            var ctrl = item.Key.GetComponentInParent<DecorController>();
            if (ctrl == null)
            {
                continue;
            }

            if (!ctrl.NotMovable)
            {
                item.Key.DOMoveX(item.Value.pos, 0.5f);
            }

            var spr = item.Key.GetComponent<SpriteRenderer>();
            if (spr != null)
            {
                spr.DOFade(item.Value.fade, 0.5f);
            }
        }

        foreach (var o in _disabledObjects)
        {
            o.SetActive(true);
        }

        _hidesObjects.Clear();
        _disabledObjects.Clear();
    }

    /// <summary>
    /// Turns off the pan clamp component and moves the camera itself within the clamp's x limits.
    /// Example: target x 25 with MaxX 20 gives x 20; target z 5 gives z 15, while target z 12 is
    /// capped at 18.
    /// </summary>
    private void MoveCameraToObject(Transform target)
    {
        if (_simplePanClamp != null)
        {
            _simplePanClamp.enabled = false;
        }

        var newPos = _camera.transform.localPosition;
        var panClamp = FindObjectOfType<SimplePanClamp>();
        newPos.x = Math.Max(panClamp.MinX, Math.Min(target.localPosition.x, panClamp.MaxX));
        newPos.y = 3.5f;
        newPos.z = Math.Min(18.0f, target.localPosition.z + 10);
        _camera.transform.DOKill();
        _camera.transform.DOLocalMove(newPos, 1.0f);
    }

    /// <summary>
    /// Linear search of the collected controllers; returns null if the id has no controller.
    /// </summary>
    private PetController GetPetController(int id)
    {
        foreach (var pet in _allPetsEnabledControllers)
        {
            if (pet.PetId == id)
            {
                return pet;
            }
        }
        return null;
    }

    private void ShowItemsPanel()
    {
        _scrollPanel.DOAnchorPosY(-450, 0.5f).SetEase(Ease.OutBack).OnComplete(() => {
            if (OnCardsShown != null)
            {
                OnCardsShown();
            }
        });    
    }

    /// <summary>
    /// The callback runs only after the slide-out tween completes.
    /// </summary>
    private void HideItemsPanel(Action callback = null)
    {
        _scrollPanel.DOAnchorPosY(-900, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
        {
            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>
    /// onAnimateComplete is tied to the scroll panel tween, the longest at 0.6 seconds. The camera
    /// returns to its starting height and depth with x clamped, and _camera is set to null so a
    /// second call skips this step.
    /// </summary>
    protected override void CloseAnimation(Action onAnimateComplete)
    {
        _backButton.GetComponent<RectTransform>().DOAnchorPosX(-350f, 0.3f);
        _topPanel.GetComponent<RectTransform>().DOAnchorPosY(250f, 0.3f);
        _petButtons.CloseAnimation();
        _scrollPanel.DOAnchorPosY(-900f, 0.6f).OnComplete(() => onAnimateComplete());
        _pagingBtnLeft.GetComponent<RectTransform>().DOAnchorPosX(-150f, 0.3f);
        _pagingBtnRight.GetComponent<RectTransform>().DOAnchorPosX(150f, 0.3f);

        if (_camera != null)
        {
            var newPos = _camera.transform.localPosition;
            var panClamp = FindObjectOfType<SimplePanClamp>();
            newPos.x = Math.Max(panClamp.MinX, Math.Min(newPos.x, panClamp.MaxX));
            newPos.y = _startingCamPos.y;
            newPos.z = _startingCamPos.z;
            _camera.transform.DOKill();
            _camera.transform.DOMove(newPos, 0.5f);
            _camera = null;
        }

        ShowHiddenItems();

        if (_onCloseCallback != null)
        {
            _onCloseCallback();
        }
    }

    /// <summary>
    /// If a skin other than the saved one was tried on, the saved skin is reloaded with reset;
    /// otherwise only the quest material is restored.
    /// </summary>
    private void ResetPetSkin()
    {
        var skinId = UserData.Instance.pets.GetSkin(_allPetsEnabled[_petIndex]);
        if (_selectedSkin != null && skinId != _selectedSkin.id)
        {
            OnItemClick(PetSkinLibrary.Instance.GetItem(skinId), true);
        }
        else
        {
            GetPetController(CurrentPetId).RetrieveQuestMaterial();
        }
    }

    /// <summary>
    /// Restores the scene after the window closes. Pets that were active before opening are
    /// reactivated and sent back to their destinations with wishes ended, pets activated only for
    /// this window leave, and the pan clamp, swipe handler and bird offer are restored.
    /// </summary>
    protected override void OnClose()
    {
        ResetPetSkin();
        var petId = _allPetsEnabled[_petIndex];
        var pet = GetPetController(petId);
        pet.DeactivateAction();

        base.OnClose();

        StopPetPodium();
        DisableAllInnactivePets();
        ActivateAllHidedPets();

        // Zero stops PlayPetAnimation from running any further animation.
        _currentAnimToPlay = 0;

        foreach (var id in _allPetsEnabled)
        {
            if (_allPetsEnabledControllers.Exists(o => o.PetId == id))
            {
                if (!_petsWhichWasEnabled.Contains(id))
                {
                    GetPetController(id).Deactivate();
                    GetPetController(id).Activate();
                    GetPetController(id).SetDestination();
                    GetPetController(id).Wishes.EndWish();
                }
            }
        }

        if (_simplePanClamp != null)
        {
            _simplePanClamp.enabled = true;
        }

        Lean.LeanTouch.OnFingerSwipe -= OnFingerSwipe;

        if (_birdOffer != null)
        {
            _birdOffer.SetVisible(true);
        }
        // Frees assets no longer referenced, such as skins loaded while trying them on.
        Resources.UnloadUnusedAssets();
    }

    private int CurrentPetId
    {
        get
        {
            return _allPetsEnabled[_petIndex];
        }
    }

    /// <summary>
    /// Removes event handlers so the static swipe event and the window manager no longer refer to
    /// this destroyed panel.
    /// </summary>
    void OnDestroy()
    {
        if (WindowsManager.Instance != null)
        {
            WindowsManager.Instance.OnWindowBeginShow -= OnNewWindowShown;
            WindowsManager.Instance.OnWindowClosed -= OnNewWindowClosed;
        }
        
        Lean.LeanTouch.OnFingerSwipe -= OnFingerSwipe;

        _itemsController.Clear();
    }

    /// <summary>
    /// Original world x position and sprite alpha of a decor piece; alpha is 1 when it has no
    /// SpriteRenderer.
    /// </summary>
    private class DecorDefaultValues
    {
        public float pos;
        public float fade;
        
        public DecorDefaultValues(float p, float f)
        {
            this.pos = p;
            this.fade = f;
        }
    }
}
