/*
 * Lets the train decor carry a pet: PutOnTrain parents the pet to the wagon and loads the child
 * TrainAnimController, Depart plays the ride with a looping sound, and OnTrainArrived stops the
 * sound, restores the pet's parent and calls back. Taps and reminders wait until quest 77 is
 * completed, and the fog effect under the model is switched on once it is.
 */
using System.Collections;
using UnityEngine;

public class TrainController : ToyController
{
    private readonly WaitForSeconds _wfs = new WaitForSeconds(0.5f);
    private Transform _vagonBuf;

    /// <summary>
    /// Child lookups are cached after the first successful find.
    /// </summary>
    public Transform Vagon
    {
        get
        {
            if (_vagonBuf == null) _vagonBuf = transform.Find("decor/fbx/vagon");
            return _vagonBuf;
        }
    }

    private Transform _fog;

    public Transform Fog
    {
        get
        {
            // With no children the model is not built yet, so no fog is returned and nothing is
            // cached.
            if (transform.childCount == 0) return null;
           
            if (_fog == null) _fog = transform.Find("decor/fbx/bake_fog_up");
            return _fog;
        }
    }

    private TrainAnimController _trainAnimControllerBuf;

    private TrainAnimController TrainAnimController
    {
        get
        {
            if (_trainAnimControllerBuf == null) _trainAnimControllerBuf = GetComponentInChildren<TrainAnimController>();
            return _trainAnimControllerBuf;
        }
    }

    private System.Action _onTrainArrived;
    private Transform _oldPetParent;
    private Transform _pet;

    /// <summary>
    /// Must come before Depart, since the animation controller needs the pet and the callback
    /// loaded first.
    /// </summary>
    public void PutOnTrain(Transform pet, System.Action onEnd)
    {
        _pet = pet;
        _oldPetParent = _pet.parent;
        _pet.SetParent(Vagon);
        _onTrainArrived = onEnd;
        TrainAnimController.Load(_pet, Vagon, OnTrainArrived);
    }

    public void Depart()
    {
        TrainAnimController.Play();
        AudioManager.Instance.PlayInCustomSource("Pets/hamster_train", true, false);
    }

    private void OnTrainArrived()
    {
        AudioManager.Instance.ClearCustomSound("Pets/hamster_train");
        if (_pet != null)
        {
            _pet.SetParent(_oldPetParent);
        }

        if (_onTrainArrived != null) _onTrainArrived();
    }

    #region TurnOn

    public override void TapHandler()
    {
        if(!UserData.Instance.quest.IsCompleted(77))
            return;
        
        Fog.gameObject.SetActive(true);
        base.TapHandler();
    }

    public override bool CanShowPetReminder()
    {
        return UserData.Instance.quest.IsCompleted(77);
    }

    protected override void Start()
    {
        base.Start();
        // Past that quest, the fog is switched on right away; otherwise the toy waits for the
        // quest to complete.
        if (UserData.Instance.quest.IsAllQuestsComplete() || UserData.Instance.quest.GetCurrentQuest().id > 77)
        {
            StartCoroutine(FindDecorEnumerator());
        }
        else
        {
            QuestWindow.OnQuestComplete += OnQuestComplete;
        }
    }

    private void OnQuestComplete(int id)
    {
        if (id == 77)
        {
            QuestWindow.OnQuestComplete -= OnQuestComplete;
            // When the quest completes live, prewarm is turned off so the fog starts from nothing
            // instead of appearing fully grown.
            StartCoroutine(FindDecorEnumerator(true));
        }
    }

    /// <summary>
    /// Retries every half second until the fog exists, then waits for the end of the frame and
    /// stops without enabling it if the quest is still incomplete.
    /// </summary>
    private IEnumerator FindDecorEnumerator(bool deactivatePrewarm = false)
    {
        while (true)
        {
            yield return _wfs;
            
            if(!Fog)
                continue;
            
            yield return new WaitForEndOfFrame();
            
            if (!UserData.Instance.quest.IsCompleted(77))
                yield break;

            if (deactivatePrewarm)
            {
                var ps = Fog.GetComponent<ParticleSystem>();
                var main = ps.main;
                main.prewarm = false;
            }

            Fog.gameObject.SetActive(true);

            yield break;
        }
    }

    #endregion

    /// <summary>
    /// Unsubscribing here covers toys whose quest never completed; the looping train sound is also
    /// cleared.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        QuestWindow.OnQuestComplete -= OnQuestComplete;
        AudioManager.Instance.ClearCustomSound("Pets/hamster_train");
    }
}
