/*
 * Builds and keeps up the garden or house location. Load runs in stages chained by countdown
 * callbacks: decor models, then pets, then skins, the money box and pet walk positions, and
 * finally OnAllLoaded. Each countdown starts at the number of parts plus one, and the extra count
 * is released after the loop. A stage with nothing to load still finishes, and one whose parts
 * finish at once finishes only when all have. ShowDecor and HideDecor run as coroutines on
 * MainBehavior. The _appearing set marks decor whose asset is still loading, so later refreshes
 * neither hide it nor request it again. Camera moves carry an id, so only the latest one snaps the
 * camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using DigitalRuby.RainMaker;
using Object = UnityEngine.Object;

/// <summary>
/// The garden or house scene. Decor holders sit under "Decor" (decor_&lt;id&gt;, the DecorController
/// on the holder) and the loaded model goes under each holder as its "decor" child; the pets sit
/// under "Pets" (pet_&lt;id&gt;). Load places what the player's progress enables, then raises
/// OnAllLoaded. Every onDone/onShown callback fires, also when the decor or pet is missing.
/// </summary>
public class LocationScene : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still refers to this scene.
    /// </summary>
    public static LocationScene Instance { get; private set; }

    public static event Action OnAllLoaded;
    /// <summary>
    /// Raised once per ShowDecor with the decor id, also when nothing could be shown.
    /// </summary>
    public static event Action<int> OnDecorPlaced;
    /// <summary>
    /// Raised when a hidden model is reactivated or a model load starts, before the model is
    /// visible.
    /// </summary>
    public static event Action<int> OnDecorStartedToAppear;

    /// <summary>
    /// Location ids checked against DecorLibItem.CheckForLocation and PetLibItem.location.
    /// </summary>
    private const int LOCATION_GARDEN = 1;
    private const int LOCATION_HOUSE = 2;
    /// <summary>
    /// Every loaded model is renamed to this, so holder.Find with this name finds it.
    /// </summary>
    private const string DECOR_MODEL_NAME = "decor";
    private const string APPEAR_EFFECT_PATH = "Location/buy_effect_2";
    private const float CAMERA_MOVE_TIME = 1f;
    /// <summary>
    /// Seconds before an effect instance is destroyed.
    /// </summary>
    private const float EFFECT_LIFE_TIME = 2f;

    /// <summary>
    /// Parent pet id to its small pet id and the small pet's bowl decor: the bowls of pets 5, 7 and
    /// 9 stand beside the bowls 36, 37 and 38 of pets 2, 3 and 4.
    /// </summary>
    private static readonly Dictionary<int, int> CHILD_PET_BY_PARENT = new Dictionary<int, int> { { 2, 5 }, { 3, 7 }, { 4, 9 } };
    /// <summary>
    /// Read by GetActiveDecors, which keeps a bowl standing while its pet is owned, and by
    /// LoadChildBowlDecorByChildId.
    /// </summary>
    private static readonly Dictionary<int, int> CHILD_BOWL_BY_CHILD_PET = new Dictionary<int, int> { { 5, 108 }, { 7, 110 }, { 9, 111 } };

    /// <summary>
    /// 1 garden, 2 house; 0 reads it from the loaded scene.
    /// </summary>
    [SerializeField] private int _locationId;
    [SerializeField] private Transform _birdLocationPoint;
    [SerializeField] private Camera _camera;

    public bool camInCutscene;

    public bool DoorIsLocked { get; set; }

    private GameObject _decorCollection;
    private GameObject _petCollection;
    /// <summary>
    /// Ids added before an asset load starts and removed in its callback. While listed, a decor is
    /// neither hidden nor loaded again.
    /// </summary>
    private readonly HashSet<int> _appearing = new HashSet<int>();
    /// <summary>
    /// Raised by every MoveCameraToPosition and SetCameraToPosition. A pending move snaps the
    /// camera only while its id is still this value.
    /// </summary>
    private int _cameraMoveId;

    public int LocationId
    {
        get
        {
            if (_locationId == 0)
            {
                // Resolved once and cached: house when the scene "LocationHouse" is loaded,
                // otherwise garden.
                _locationId = SceneManager.GetSceneByName("LocationHouse").isLoaded ? LOCATION_HOUSE : LOCATION_GARDEN;
            }
            return _locationId;
        }
    }

    public Transform BirdLocationPoint
    {
        get
        {
            if (_birdLocationPoint == null)
            {
                GameObject point = GameObject.Find("BirdLocationPoint");
                // Falls back to this object's transform, so the property is never null after its
                // first read.
                _birdLocationPoint = point != null ? point.transform : transform;
            }
            return _birdLocationPoint;
        }
    }

    public GameObject PetCollection
    {
        get
        {
            if (_petCollection == null)
            {
                // Unity's null test means a destroyed or missing "Pets" object is looked up again
                // on every read.
                _petCollection = GameObject.Find("Pets");
            }
            return _petCollection;
        }
    }

    private GameObject DecorCollection
    {
        get
        {
            if (_decorCollection == null)
            {
                _decorCollection = GameObject.Find("Decor");
            }
            return _decorCollection;
        }
    }

    private Camera LocationCamera
    {
        get
        {
            if (_camera == null)
            {
                GameObject cameraObject = GameObject.Find("Main Camera");
                // Falls back to Camera.main when no object is named "Main Camera".
                _camera = cameraObject != null ? cameraObject.GetComponent<Camera>() : Camera.main;
            }
            return _camera;
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    #region Load

    /// <summary>
    /// Places the decor and pets of the player's progress, the quest skins and the money box, then
    /// raises OnAllLoaded.
    /// </summary>
    public void Load()
    {
        List<int> activeDecors = GetActiveDecors();
        // Models the progress no longer enables are hidden first, so they do not show while the
        // rest loads.
        HideInactiveDecors(activeDecors);

        // With 3 decors this starts at 4. Three callbacks bring it to 1, and the call after the
        // loop brings it to 0. With none it starts at 1. A decor whose model is already there
        // reports at once, and the extra count stops that from ending the stage early.
        int waiting = activeDecors.Count + 1;
        Action onPartLoaded = () =>
        {
            waiting--;
            if (waiting == 0)
            {
                OnDecorsLoaded();
            }
        };

        foreach (int decorId in activeDecors)
        {
            // A styled decor of quests completed without their effects (paid by paws at start) is owned too.
            if (DecorLibrary.Instance.GetItem(decorId).decorSelect && !UserData.Instance.decor.IsEnabled(decorId))
            {
                // Added with an empty style map, like the decor added in CheckForNewDecors.
                UserData.Instance.decor.Add(decorId, new Dictionary<int, int>());
            }
            ShowDecor(decorId, false, decor =>
            {
                // The holder's controller is activated before the part is counted, so every
                // controller is active by the time the pets load.
                ActivateDecorController(decor);
                onPartLoaded();
            });
        }
        onPartLoaded();
    }

    private void OnDecorsLoaded()
    {
        List<int> enabledPets = UserData.Instance.pets.GetAllEnabled();
        if (PetCollection != null)
        {
            foreach (Transform pet in PetCollection.transform)
            {
                // Objects not named "pet_<number>" get id 0 and are left alone.
                int petId = GetIdFromName(pet.name, "pet_");
                if (petId > 0 && !enabledPets.Contains(petId))
                {
                    pet.gameObject.SetActive(false);
                }
            }
        }

        var petsToShow = new List<int>();
        foreach (int petId in enabledPets)
        {
            // Only enabled pets that live in this location are shown. Pets under "Pets" that the
            // player lacks were hidden just above.
            if (IsPetOfLocation(petId))
            {
                petsToShow.Add(petId);
            }
        }

        int waiting = petsToShow.Count + 1;
        Action onPetShown = () =>
        {
            waiting--;
            if (waiting == 0)
            {
                OnPetsLoaded();
            }
        };
        foreach (int petId in petsToShow)
        {
            // ShowPet also calls back with null for a missing pet, so one missing pet does not
            // stall the stage.
            ShowPet(petId, false, false, pet => onPetShown());
        }
        onPetShown();
    }

    private void OnPetsLoaded()
    {
        // Skins are set after decor and pets, because SetSkin reaches its targets through their
        // holders and pet objects.
        foreach (int skinId in UserData.Instance.GetSkinsEnabled())
        {
            SetSkin(skinId);
        }

        MoneyBoxOfferLocation moneyBox = FindObjectOfType<MoneyBoxOfferLocation>();
        if (moneyBox != null)
        {
            moneyBox.Load();
        }

        if (PetCollection != null)
        {
            foreach (PetController pet in PetCollection.GetComponentsInChildren<PetController>())
            {
                // Runs only once all decor is placed and all pets are shown.
                pet.UpdateWalkPositions();
            }
        }

        if (OnAllLoaded != null)
        {
            OnAllLoaded();
        }
    }

    /// <summary>
    /// Places the decor the progress enables that is not shown yet (after a quest of the other
    /// location, say) and hides what it no longer enables; onDone runs when all are placed. Decor
    /// with styles that a quest has just placed (AfterQuestChangeDecorCollection) is first given
    /// its style by the player, which makes it the player's.
    /// </summary>
    public void CheckForNewDecors(Action onDone)
    {
        if (AfterQuestChangeDecorCollection.DecorsToChange.Count > 0)
        {
            // The ids are copied before CleanUp, so the recursive call that runs after the style
            // window finds the list empty and goes on to placement.
            int[] decorIds = AfterQuestChangeDecorCollection.DecorsToChange.ConvertAll(decor => decor.id).ToArray();
            AfterQuestChangeDecorCollection.CleanUp();
            foreach (int decorId in decorIds)
            {
                // Owned from now on, with no style yet: the style window records the one chosen.
                UserData.Instance.decor.Add(decorId, new Dictionary<int, int>());
            }
            // onDone is handed to the recursive call, so it runs only after the placement that
            // follows the styling.
            ChangeDecorModeController.Instance.StartAfterQuest(FindObjectOfType<LocationUI>(), decorIds, () => CheckForNewDecors(onDone));
            return;
        }

        List<int> activeDecors = GetActiveDecors();
        HideInactiveDecors(activeDecors);

        var newDecors = new List<int>();
        foreach (int decorId in activeDecors)
        {
            // Decor already shown, or whose asset is still loading, is skipped, so a call during a
            // load does not start a second one.
            if (!IsDecorShown(decorId) && !_appearing.Contains(decorId))
            {
                newDecors.Add(decorId);
            }
        }

        // Same plus-one countdown as in Load, so onDone runs once and also when nothing is new.
        int waiting = newDecors.Count + 1;
        Action onPlaced = () =>
        {
            waiting--;
            if (waiting == 0 && onDone != null)
            {
                onDone();
            }
        };
        foreach (int decorId in newDecors)
        {
            ShowDecor(decorId, false, decor =>
            {
                ActivateDecorController(decor);
                onPlaced();
            });
        }
        onPlaced();
    }

    private List<int> GetActiveDecors()
    {
        var result = new List<int>();
        foreach (int decorId in UserData.Instance.GetActiveDecors(LocationId))
        {
            // Duplicates from user data are dropped, keeping the first order.
            if (!result.Contains(decorId))
            {
                result.Add(decorId);
            }
        }
        // A small pet's bowl is no quest's decor: it stands while the player has that pet.
        foreach (KeyValuePair<int, int> bowl in CHILD_BOWL_BY_CHILD_PET)
        {
            DecorLibItem item = DecorLibrary.Instance.GetItem(bowl.Value);
            // A bowl is added only when its small pet is owned and the bowl's library item belongs
            // to this location.
            if (UserData.Instance.pets.IsEnabled(bowl.Key) && item != null && item.location != null && item.CheckForLocation(LocationId) && !result.Contains(bowl.Value))
            {
                result.Add(bowl.Value);
            }
        }
        return result;
    }

    private void HideInactiveDecors(List<int> activeDecors)
    {
        if (DecorCollection == null)
        {
            return;
        }

        foreach (Transform holder in DecorCollection.transform)
        {
            int decorId = GetIdFromName(holder.name, "decor_");
            // Holders without a numeric id, decor still enabled and decor still loading are all
            // left as they are.
            if (decorId <= 0 || activeDecors.Contains(decorId) || _appearing.Contains(decorId))
            {
                continue;
            }

            Transform model = holder.Find(DECOR_MODEL_NAME);
            if (model != null)
            {
                // Only the model is hidden. The holder stays active, so ShowDecor can reactivate
                // the model without loading it.
                model.gameObject.SetActive(false);
            }
        }
    }

    private static void ActivateDecorController(GameObject decor)
    {
        // The callback gets the model, and the DecorController sits on its parent holder.
        if (decor == null || decor.transform.parent == null)
        {
            return;
        }
        DecorController decorController = decor.transform.parent.GetComponent<DecorController>();
        if (decorController != null)
        {
            decorController.Activate();
        }
    }

    #endregion

    #region Decor

    /// <summary>
    /// Shows decor id after delay: its model is loaded (Resources for local decor, the bundle
    /// otherwise) unless it is already there. reload loads it again in the given style (the change
    /// decor preview). fx plays the appear effect; fadeTime fades the model in. onShown gets the
    /// model, or null when the decor has no place or asset here. OnDecorPlaced is raised at the end.
    /// </summary>
    public void ShowDecor(int id, bool fx = false, Action<GameObject> onShown = null, float delay = 0f, bool reload = false, int style = 0, float fadeTime = 0f)
    {
        // The coroutine runs on MainBehavior, so it keeps running if this object is destroyed.
        // That is why the load callback checks `this`.
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(ShowDecorEnumerator(id, fx, onShown, delay, reload, style, fadeTime));
    }

    private IEnumerator ShowDecorEnumerator(int id, bool fx, Action<GameObject> onShown, float delay, bool reload, int style, float fadeTime)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // create is true here, so decor of this location that the scene lacks gets an empty holder
        // to load into.
        Transform holder = GetDecorHolder(id, true);
        if (holder == null)
        {
            // The caller's callback and OnDecorPlaced still run, with null.
            Debug.LogWarning("Decor " + id + " has no place in location " + LocationId);
            DecorShown(id, null, onShown);
            yield break;
        }

        holder.gameObject.SetActive(true);
        Transform model = holder.Find(DECOR_MODEL_NAME);
        // Without reload an existing model is reused. The appear effect and fade play only when it
        // was hidden, and a visible model is just reported.
        if (model != null && !reload)
        {
            if (!model.gameObject.activeSelf)
            {
                RaiseDecorStartedToAppear(id);
                model.gameObject.SetActive(true);
                PlayAppear(model, fx, fadeTime);
            }
            DecorShown(id, model.gameObject, onShown);
            yield break;
        }

        RaiseDecorStartedToAppear(id);
        _appearing.Add(id);

        DecorLibItem item = DecorLibrary.Instance.GetItem(id);
        string assetName = item.GetAssetName();
        // When reloading a decor with styles, the asset name is "<id>_<style>", e.g. decor 12 in
        // style 3 loads "12_3".
        if (reload && item.decorSelect)
        {
            assetName = id + "_" + style;
        }

        LoadDecorAsset(item, assetName, asset =>
        {
            _appearing.Remove(id);
            // Unity's null test: the scene or the holder was destroyed while the asset was
            // downloading.
            if (this == null || holder == null)
            {
                DecorShown(id, null, onShown);
                return;
            }

            GameObject prefab = asset as GameObject;
            if (prefab == null)
            {
                Debug.LogWarning("Decor " + id + ": asset " + assetName + " not found");
                // When the asset is missing, the old model, if any, stays and is reported.
                DecorShown(id, model != null ? model.gameObject : null, onShown);
                return;
            }

            if (model != null)
            {
                Destroy(model.gameObject);
            }

            GameObject instance = Instantiate(prefab, holder);
            // Renamed so that IsDecorShown, HideDecor and later ShowDecor calls find the new
            // model.
            instance.name = DECOR_MODEL_NAME;
            instance.transform.localPosition = Vector3.zero;
            instance.transform.SetAsFirstSibling();
            instance.SetActive(true);
            PlayAppear(instance.transform, fx, fadeTime);
            DecorShown(id, instance, onShown);
        });
    }

    private void DecorShown(int id, GameObject decor, Action<GameObject> onShown)
    {
        // onShown runs before OnDecorPlaced, so listeners to the event see the caller's work
        // already done.
        if (onShown != null)
        {
            onShown(decor);
        }
        if (OnDecorPlaced != null)
        {
            OnDecorPlaced(id);
        }
    }

    private void RaiseDecorStartedToAppear(int id)
    {
        if (OnDecorStartedToAppear != null)
        {
            OnDecorStartedToAppear(id);
        }
    }

    /// <summary>
    /// Local decor comes from Resources ("Decor/&lt;id&gt;/&lt;name&gt;"), the rest from its bundle;
    /// onLoaded always runs, with null when nothing was found.
    /// </summary>
    private static void LoadDecorAsset(DecorLibItem item, string assetName, Action<Object> onLoaded)
    {
        // "chair.prefab" becomes "chair" for the Resources path. The bundle download still gets
        // the name as given.
        string name = assetName.EndsWith(".prefab") ? assetName.Substring(0, assetName.Length - ".prefab".Length) : assetName;
        // Local decor, or decor with no bundle name, comes from Resources.
        if (item.isLocal || string.IsNullOrEmpty(item.asset))
        {
            onLoaded(Resources.Load<GameObject>("Decor/" + item.id + "/" + name));
            return;
        }

        DLCManager.DownloadDecorAssetBundle(item, 0, assetName, onLoaded);
    }

    private void PlayAppear(Transform model, bool fx, float fadeTime)
    {
        if (fx)
        {
            ShowEffectAt(APPEAR_EFFECT_PATH, model);
        }

        if (fadeTime > 0f)
        {
            foreach (SpriteRenderer spriteRenderer in model.GetComponentsInChildren<SpriteRenderer>())
            {
                // Each renderer fades from 0 back to its own alpha, so one drawn at 0.5 ends at
                // 0.5, not 1.
                float alpha = spriteRenderer.color.a;
                Color color = spriteRenderer.color;
                color.a = 0f;
                spriteRenderer.color = color;
                spriteRenderer.DOFade(alpha, fadeTime);
            }
        }
    }

    /// <summary>
    /// Hides decor id after delay. The effect is left out where new decor takes its place (one of
    /// placePositions) or for the hide-and-seek quest, where the hamster stays hidden. unload drops
    /// the model, so a later ShowDecor loads it again.
    /// </summary>
    public void HideDecor(int id, List<Vector3> placePositions = null, bool fx = false, bool hamsterHideAndSeek = false, float delay = 0f, bool unload = false)
    {
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(HideDecorEnumerator(id, placePositions, fx, hamsterHideAndSeek, delay, unload));
    }

    private IEnumerator HideDecorEnumerator(int id, List<Vector3> placePositions, bool fx, bool hamsterHideAndSeek, float delay, bool unload)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // create is false, so hiding never makes a holder.
        Transform holder = GetDecorHolder(id, false);
        if (holder == null)
        {
            yield break;
        }

        ToyController toy = holder.GetComponent<ToyController>();
        if (toy != null)
        {
            // The toy is told even when the holder has no model.
            toy.OnHideDecor();
        }

        Transform model = holder.Find(DECOR_MODEL_NAME);
        if (model == null)
        {
            yield break;
        }

        bool replaced = false;
        if (placePositions != null)
        {
            foreach (Vector3 position in placePositions)
            {
                // A place position within 1 unit of the holder counts. One 0.6 units away matches,
                // one 1.2 units away does not.
                if ((position - holder.position).sqrMagnitude < 1f)
                {
                    replaced = true;
                    break;
                }
            }
        }
        // Decor listed in NONEFFECT_HIDE never gets the hide effect either.
        if (fx && !replaced && !hamsterHideAndSeek && !DecorLibrary.NONEFFECT_HIDE.Contains(id))
        {
            ShowEffectAt(APPEAR_EFFECT_PATH, holder);
        }

        if (unload)
        {
            // With no model left, a later ShowDecor takes the loading path.
            Destroy(model.gameObject);
        }
        else
        {
            model.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Placing a parent pet's bowl also places the bowl of its small pet, when the player has it.
    /// </summary>
    public void LoadChildBowlDecorByParentId(int petId)
    {
        int childPetId;
        // Only pets 2, 3 and 4 have small pets with bowls.
        if (!CHILD_PET_BY_PARENT.TryGetValue(petId, out childPetId))
        {
            return;
        }
        if (!UserData.Instance.pets.IsEnabled(childPetId))
        {
            return;
        }
        LoadChildBowlDecorByChildId(childPetId, true);
    }

    public void LoadChildBowlDecorByChildId(int childPetId, bool fx)
    {
        int bowlId;
        if (!CHILD_BOWL_BY_CHILD_PET.TryGetValue(childPetId, out bowlId))
        {
            return;
        }
        // The bowl's controller is activated once the bowl is shown. Called from the parent's
        // path, fx is always true.
        ShowDecor(bowlId, fx, ActivateDecorController);
    }

    public void HideMoneyBox()
    {
        MoneyBoxOfferLocation moneyBox = FindObjectOfType<MoneyBoxOfferLocation>();
        if (moneyBox != null)
        {
            moneyBox.Hide();
        }
    }

    private bool IsDecorShown(int id)
    {
        Transform holder = GetDecorHolder(id, false);
        if (holder == null)
        {
            return false;
        }
        Transform model = holder.Find(DECOR_MODEL_NAME);
        // activeSelf, so a model under an inactive holder still counts as shown.
        return model != null && model.gameObject.activeSelf;
    }

    /// <summary>
    /// The holder decor_&lt;id&gt; under "Decor"; create makes an empty one for decor of this location
    /// that the scene does not hold.
    /// </summary>
    private Transform GetDecorHolder(int id, bool create)
    {
        if (DecorCollection == null)
        {
            return null;
        }

        Transform holder = DecorCollection.transform.Find("decor_" + id);
        if (holder != null || !create)
        {
            return holder;
        }

        DecorLibItem item = DecorLibrary.Instance.GetItem(id);
        // A holder is created only for decor whose library item lists this location.
        if (item == null || item.location == null || !item.CheckForLocation(LocationId))
        {
            return null;
        }

        var holderObject = new GameObject("decor_" + id);
        // worldPositionStays is false, so the new holder sits at the origin of "Decor".
        holderObject.transform.SetParent(DecorCollection.transform, false);
        return holderObject.transform;
    }

    /// <summary>
    /// The x range the placed decor covers, which the pets may walk.
    /// </summary>
    public bool GetWalkBounds(out float min, out float max)
    {
        // The start values are inverted, so with no active model min stays above max and false is
        // returned. Holders at x −3 and 7 give −3 and 7, and a single holder at 2 gives 2 and 2,
        // which is still true.
        min = float.MaxValue;
        max = float.MinValue;
        if (DecorCollection == null)
        {
            return false;
        }

        foreach (Transform holder in DecorCollection.transform)
        {
            Transform model = holder.Find(DECOR_MODEL_NAME);
            if (model == null || !model.gameObject.activeInHierarchy)
            {
                continue;
            }
            min = Mathf.Min(min, holder.position.x);
            max = Mathf.Max(max, holder.position.x);
        }
        return min <= max;
    }

    #endregion

    #region Pets

    /// <summary>
    /// Shows pet id with the player's skin. fx plays the appear effect, moveCamera brings the camera
    /// to it. onShown gets the pet, or null when it has no place here.
    /// </summary>
    public void ShowPet(int id, bool fx = false, bool moveCamera = false, Action<GameObject> onShown = null)
    {
        Transform pet = PetCollection != null ? PetCollection.transform.Find("pet_" + id) : null;
        if (pet == null)
        {
            // A pet absent from the scene is made from its asset under "Pets" before it is shown.
            LoadPet(id, loaded =>
            {
                if (loaded == null)
                {
                    Debug.LogWarning("Pet " + id + " has no place in location " + LocationId);
                    if (onShown != null)
                    {
                        onShown(null);
                    }
                    return;
                }
                PetShown(loaded, fx, moveCamera, onShown);
            });
            return;
        }

        PetShown(pet, fx, moveCamera, onShown);
    }

    private void PetShown(Transform pet, bool fx, bool moveCamera, Action<GameObject> onShown)
    {
        pet.gameObject.SetActive(true);
        PetController controller = pet.GetComponent<PetController>();

        if (fx)
        {
            ShowEffectAt(APPEAR_EFFECT_PATH, pet);
        }

        Action done = () =>
        {
            if (onShown != null)
            {
                onShown(pet != null ? pet.gameObject : null);
            }
        };

        if (controller == null)
        {
            done();
            return;
        }

        // The skin may load asynchronously. The camera move, and then onShown, wait for it.
        PetSkinLibItem skinItem = PetSkinLibrary.Instance.GetItem(UserData.Instance.pets.GetSkin(controller.PetId));
        PetSkinHelper.GetPetSkin(skinItem, data =>
        {
            // The controller may have been destroyed while the skin loaded.
            if (controller != null)
            {
                controller.SetPetSkin(data);
                controller.RetrieveQuestMaterial();
            }
            if (moveCamera)
            {
                MoveCameraToPet(controller.PetId, done);
            }
            else
            {
                done();
            }
        });
    }

    /// <summary>
    /// A pet the scene does not hold is made from its asset ("pet_&lt;id&gt;"), when it lives in
    /// this location.
    /// </summary>
    private void LoadPet(int id, Action<Transform> onLoaded)
    {
        PetLibItem item = PetLibrary.Instance.GetItem(id);
        // Null when the pet has no library item, the scene has no "Pets" object, or the pet lives
        // in another location.
        if (item == null || PetCollection == null || !IsPetOfLocation(id))
        {
            onLoaded(null);
            return;
        }

        Action<Object> instantiate = asset =>
        {
            GameObject prefab = asset as GameObject;
            // Unity's null test: the scene was destroyed while the bundle downloaded.
            if (prefab == null || this == null)
            {
                onLoaded(null);
                return;
            }
            GameObject pet = Instantiate(prefab, PetCollection.transform);
            // Named like the scene's own pets, so ShowPet, HidePet and GetPet find it next time.
            pet.name = "pet_" + id;
            onLoaded(pet.transform);
        };

        if (item.isLocal || string.IsNullOrEmpty(item.asset))
        {
            instantiate(Resources.Load<GameObject>("Pets/pet_" + id));
            return;
        }
        DLCManager.DownloadAssetBundle(id, item.asset, 0, item.GetAssetName(), instantiate);
    }

    public void HidePet(int id)
    {
        if (PetCollection == null)
        {
            return;
        }
        Transform pet = PetCollection.transform.Find("pet_" + id);
        if (pet == null)
        {
            return;
        }

        PetController controller = pet.GetComponent<PetController>();
        if (controller != null)
        {
            // Interaction and toy are released before the pet is deactivated, so the pet holds no
            // toy while hidden.
            controller.StopInteraction();
            controller.currentToy = null;
        }
        pet.gameObject.SetActive(false);
    }

    private bool IsPetOfLocation(int petId)
    {
        PetLibItem item = PetLibrary.Instance.GetItem(petId);
        if (item == null)
        {
            return false;
        }
        // A pet with no location list lives in every location.
        if (item.location == null || item.location.Length == 0)
        {
            return true;
        }
        return Array.IndexOf(item.location, LocationId) >= 0;
    }

    #endregion

    #region Skins

    /// <summary>
    /// A quest skin goes to its pet or its decor.
    /// </summary>
    public void SetSkin(int skinId)
    {
        SkinLibItem item = SkinLibrary.Instance.GetItem(skinId);
        if (item == null)
        {
            return;
        }

        // A skin can target a pet, a decor, or both.
        if (item.petId > 0)
        {
            PetController pet = GetPet(item.petId);
            if (pet != null)
            {
                pet.SetSkin(skinId);
            }
        }
        if (item.decorId > 0)
        {
            Transform holder = GetDecorHolder(item.decorId, false);
            DecorController decor = holder != null ? holder.GetComponent<DecorController>() : null;
            if (decor != null)
            {
                decor.SetSkin(skinId);
            }
        }
    }

    public void RemoveSkin(int skinId)
    {
        SkinLibItem item = SkinLibrary.Instance.GetItem(skinId);
        if (item == null)
        {
            return;
        }

        if (item.petId > 0)
        {
            PetController pet = GetPet(item.petId);
            if (pet != null)
            {
                pet.CleanQuestMaterial();
                // Falls back to the pet's skin material, and to its default material when it has
                // none.
                pet.SetMaterial(pet.SkinMaterial ? pet.SkinMaterial : pet.defaultMaterial);
            }
        }
        if (item.decorId > 0)
        {
            Transform holder = GetDecorHolder(item.decorId, false);
            DecorController decor = holder != null ? holder.GetComponent<DecorController>() : null;
            if (decor != null)
            {
                decor.RemoveSkin(skinId);
            }
        }
    }

    private PetController GetPet(int petId)
    {
        if (PetCollection == null)
        {
            return null;
        }
        Transform pet = PetCollection.transform.Find("pet_" + petId);
        return pet != null ? pet.GetComponent<PetController>() : null;
    }

    #endregion

    #region Camera

    public void MoveCameraToDecor(int id, Action onDone = null)
    {
        Transform holder = GetDecorHolder(id, false);
        if (holder == null)
        {
            if (onDone != null)
            {
                onDone();
            }
            return;
        }
        // The camera moves over CAMERA_MOVE_TIME, one second.
        MoveCameraToPosition(holder.position, CAMERA_MOVE_TIME, onDone);
    }

    public void MoveCameraToPet(int petId, Action onDone = null)
    {
        PetController pet = GetPet(petId);
        if (pet == null)
        {
            if (onDone != null)
            {
                onDone();
            }
            return;
        }
        MoveCameraToPosition(pet.transform.position, CAMERA_MOVE_TIME, onDone);
    }

    /// <summary>
    /// Pans the camera along x to the point (within the pan limits) over time seconds.
    /// </summary>
    public void MoveCameraToPosition(Vector3 position, float time, Action onDone = null)
    {
        // The id is taken before the camera check, so even a call without a camera cancels the
        // snap of earlier pending moves.
        int moveId = ++_cameraMoveId;
        Camera cam = LocationCamera;
        if (cam == null)
        {
            if (onDone != null)
            {
                onDone();
            }
            return;
        }

        Vector3 target = GetCameraPosition(cam, position);
        // Stops any earlier tween so two moves do not fight.
        cam.transform.DOKill();
        if (time > 0f)
        {
            // With a time of 0 no tween starts. The coroutine has no wait, so it sets the position
            // and calls onDone within this call.
            cam.transform.DOMove(target, time).SetEase(Ease.InOutSine);
        }
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(CameraMoveEnumerator(moveId, cam, target, time, onDone));
    }

    private IEnumerator CameraMoveEnumerator(int moveId, Camera cam, Vector3 target, float time, Action onDone)
    {
        if (time > 0f)
        {
            yield return new WaitForSeconds(time);
        }
        // A move overtaken by a newer one does not snap the camera, but its onDone still runs.
        if (moveId == _cameraMoveId && cam != null)
        {
            cam.transform.position = target;
        }
        if (onDone != null)
        {
            onDone();
        }
    }

    public void SetCameraToPosition(Vector3 position)
    {
        // Cancels the snap of any move still pending.
        _cameraMoveId++;
        Camera cam = LocationCamera;
        if (cam == null)
        {
            return;
        }
        cam.transform.DOKill();
        cam.transform.position = GetCameraPosition(cam, position);
    }

    private static Vector3 GetCameraPosition(Camera cam, Vector3 position)
    {
        float x = position.x;
        SimplePanClamp clamp = FindObjectOfType<SimplePanClamp>();
        // Clamping is applied only when the limits form a range. With MinX −5 and MaxX 10, x = 14
        // becomes 10.
        if (clamp != null && clamp.MinX < clamp.MaxX)
        {
            x = Mathf.Clamp(x, clamp.MinX, clamp.MaxX);
        }
        Vector3 camPosition = cam.transform.position;
        // Only x changes. The camera keeps its own y and z.
        camPosition.x = x;
        return camPosition;
    }

    #endregion

    #region Effects

    /// <summary>
    /// Rain for seconds (the day's RainScript), then onDone.
    /// </summary>
    public void StartRain(float seconds, Action onDone)
    {
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(RainEnumerator(true, seconds, onDone));
    }

    public void StopRain(Action onDone)
    {
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(RainEnumerator(false, 0f, onDone));
    }

    private IEnumerator RainEnumerator(bool start, float seconds, Action onDone)
    {
        RainScript rain = FindObjectOfType<RainScript>();
        if (rain != null)
        {
            if (start)
            {
                rain.gameObject.SetActive(true);
            }
            float from = rain.RainIntensity;
            float to = start ? 1f : 0f;
            const float fadeTime = 1f;
            // Moves the intensity from its current value to the target over one second of frames.
            // The loop stops if the rain object is destroyed.
            for (float t = 0f; t < fadeTime && rain != null; t += Time.deltaTime)
            {
                rain.RainIntensity = Mathf.Lerp(from, to, t / fadeTime);
                yield return null;
            }
            if (rain != null)
            {
                // Set exactly, since the last lerp step stops short of the target.
                rain.RainIntensity = to;
                if (!start)
                {
                    rain.gameObject.SetActive(false);
                }
            }
        }

        // StartRain waits this long after the fade-in before onDone, and the rain stays on until
        // StopRain. StopRain passes 0.
        if (seconds > 0f)
        {
            yield return new WaitForSeconds(seconds);
        }
        if (onDone != null)
        {
            onDone();
        }
    }

    /// <summary>
    /// The effect of decor id ("Location/effect_&lt;id&gt;", else the appear effect) at place.
    /// </summary>
    public void ShowEffect(int id, Transform place)
    {
        GameObject effect = Resources.Load<GameObject>("Location/effect_" + id);
        if (effect == null)
        {
            // Decor with no effect of its own gets the appear effect.
            effect = Resources.Load<GameObject>(APPEAR_EFFECT_PATH);
        }
        ShowEffectAt(effect, place);
    }

    private void ShowEffectAt(string path, Transform place)
    {
        ShowEffectAt(Resources.Load<GameObject>(path), place);
    }

    private void ShowEffectAt(GameObject effect, Transform place)
    {
        // A missing prefab or place does nothing.
        if (effect == null || place == null)
        {
            return;
        }
        GameObject instance = Instantiate(effect, place);
        // Parented to the place at its origin, so the effect moves with it and is destroyed with
        // it.
        instance.transform.localPosition = Vector3.zero;
        SingletonBehavior<MainBehavior>.Instance.StartCoroutine(DestroyEffect(instance));
    }

    private static IEnumerator DestroyEffect(GameObject effect)
    {
        // Destroyed after two seconds unless it already went with its parent.
        yield return new WaitForSeconds(EFFECT_LIFE_TIME);
        if (effect != null)
        {
            Destroy(effect);
        }
    }

    #endregion

    private static int GetIdFromName(string objectName, string prefix)
    {
        int id;
        // "decor_12" gives 12. "decor_a", or a name without the prefix, gives 0, which callers
        // treat as no id.
        if (objectName.StartsWith(prefix) && int.TryParse(objectName.Substring(prefix.Length), out id))
        {
            return id;
        }
        return 0;
    }
}
