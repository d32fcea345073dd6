/*
 * Shows speech-bubble phrases above pets in response to triggers. Init wires up scene changes, pet
 * visibility, trigger activation and window closing. Queued triggers are kept highest priority
 * first. Triggers below PRIORITY_CUTOFF are dropped while the silence cooldown runs or windows or
 * popups are open. A coroutine waits a delay, takes the queue head, picks a pet and shows its
 * bubble; closing the bubble activates the next queued trigger. Muting empties the queue, and
 * unmuting works only from level order 8 up.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using ZalmeNex;
using System;

public class PhrasesManager
{
	/// <summary>
	/// Filled and emptied by the PetController visibility events, and replaced with a new list
	/// whenever a scene other than the phrase scene becomes active.
	/// </summary>
	private List<PetController> _visiblePets = new List<PetController>();

	private List<TriggerInfo> _currentPhraseTriggers = new List<TriggerInfo>();

	private string _sceneName;
	private List<int> _allPetsEnabled = new List<int>();
	private List<PetController> _allPetsEnabledControllers = new List<PetController>();
	private bool _isInited = false;

	private PetController _petForBubble;

	private long _startTimeWait;

	private static PhrasesManager _instance;
	private PetTextBubblePanel _currentPhraseBubble = null;

	/// <summary>
	/// Timestamp of the last bubble attempt; the silence cooldown in OnTriggerActivate is measured
	/// from it.
	/// </summary>
	private int _lastShowedBubbleTime = 0;
	private const int PRIORITY_CUTOFF = 2;
	private bool _muteNow;

	private PhrasesManager() {}
	
	public static PhrasesManager Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new PhrasesManager();
			}
			return _instance;
		}
	}
	
	public void Init(string sceneName = "")
	{
		// An empty scene name falls back to "LocationUI", but only the first Init call stores it;
		// later calls return before using the argument.
		if (sceneName == string.Empty)
			sceneName = "LocationUI";

		if (_isInited)
			return;
		_isInited = true;

		_sceneName = sceneName;

		SceneManager.activeSceneChanged += OnSceneChanged;
		PetController.OnPetBecameVisible += p => AddVisiblePet(p);
		PetController.OnPetBecameInvisible += RemoveVisiblePet;

		TriggersManager.Instance.OnTriggerActivate += OnTriggerActivate;
		WindowsManager.Instance.OnAllWindowsClose += OnAllWindowsClose;

		ReSearchEnabledPets();

		// Pets start muted below level order 8, the same threshold UnmutePets enforces.
		if (UserData.Instance.levelProgress.GetCurrentLevelOrder() < 8)
			MutePets();
	}

	private void ReSearchEnabledPets()
	{
		_allPetsEnabled = UserData.Instance.pets.GetAllEnabled();
		// Pets 5, 7 and 9 are removed here, so the fallback search in FindControllersOfEnabledPets
		// never picks them; visible pets are not filtered this way.
		_allPetsEnabled.Remove(5);
		_allPetsEnabled.Remove(7);
		_allPetsEnabled.Remove(9);
	}

	private void OnAllWindowsClose()
	{
		// Closing all windows replays the queue head, which may have been held back while windows
		// were open.
		if (_currentPhraseTriggers.Count == 0)
			return;

		OnTriggerActivate(_currentPhraseTriggers[0]);
	}

	private void OnTriggerActivate(TriggerInfo trigger)
	{
		if (trigger == null || _muteNow)
			return;

		// With petSilentDelay 30 and the last bubble 10 timestamp units ago, 20 units of silence
		// remain.
		float delayLeftBeforePhrase = SettingsLibrary.Instance.client.petSilentDelay - (PFExtension.GetTimestamp() - _lastShowedBubbleTime);

		if (!IsTriggerPriority(trigger))
		{
			if (delayLeftBeforePhrase > 0 || WindowsManager.Instance.OpenedWindowsExist || WindowsManager.Instance.OpenedPopupsExist)
				return;
		}

		// A trigger is queued when the queue is empty, or when its priority is at least the head's
		// and its id differs from the head's. Queuing it drops every entry of equal or lower
		// priority. A lower-priority trigger is not queued, but execution continues and can still
		// schedule the current head.
		if (_currentPhraseTriggers.Count == 0 || (_currentPhraseTriggers[0].priority <= trigger.priority && _currentPhraseTriggers[0].triggerId != trigger.triggerId))
		{
			_currentPhraseTriggers.RemoveAll(o => o.priority <= trigger.priority);

			_currentPhraseTriggers.Add(trigger);

			_currentPhraseTriggers.Sort((o1, o2) => o1.priority.CompareTo(o2.priority));
			// Sorting ascending and then reversing leaves the highest priority at index 0.
			_currentPhraseTriggers.Reverse();
		}

		// The queue is kept while another scene is active and is replayed by OnSceneChanged when
		// the phrase scene returns.
		if (SceneManager.GetActiveScene().name != _sceneName)
			return;

		if (WindowsManager.Instance.GetOpenWindowsCount() > 0)
			return;

		// A priority head waits for the incoming trigger's own delay, or 0.25 s if that is not
		// positive. Otherwise the remaining cooldown is used. For example, a cooldown of -5 is
		// raised to the 0.25 s floor.
		float delay = IsTriggerPriority(_currentPhraseTriggers[0]) ? trigger.delay > 0 ? trigger.delay : 0.25f : delayLeftBeforePhrase;
		if (delay < 0.25f)
			delay = 0.25f;

		MainBehavior.Instance.StartCoroutine(OnTriggerActivateEnumerator(_currentPhraseTriggers[0], delay));
	}

	private IEnumerator OnTriggerActivateEnumerator(TriggerInfo trigger, float delay)
	{
		yield return new WaitForSeconds(delay);

		// If a bubble is already showing, nothing happens; the queued trigger is picked up later
		// by the bubble's close callback.
		if (_currentPhraseBubble == null)
		{
			TriggerInfo showedTrigger = trigger.ShallowCopy();

			if (_currentPhraseTriggers.Count > 0) {
				_currentPhraseTriggers.RemoveAt(0);
			}

			_petForBubble = GetPetController(showedTrigger);
			// Set even if no bubble ends up shown (no pet or empty text), so the cooldown restarts
			// either way.
			_lastShowedBubbleTime = PFExtension.GetTimestamp();

			// The finish callback clears the bubble reference and activates the new queue head,
			// chaining the queued phrases one after another.
			ProcessTrigger(showedTrigger.triggerId, () => {
				_currentPhraseBubble = null;
				OnTriggerActivate(_currentPhraseTriggers.Count > 0 ? _currentPhraseTriggers[0] : null);
			});
		}
	}

	private void ProcessTrigger(int triggerId, System.Action onFinish)
	{
		ShowPetBubble(triggerId, () => { onFinish?.Invoke(); });
	}

	private void ShowPetBubble(int triggerId, System.Action onClose)
	{
		// A missing or inactive pet, like an empty phrase below, calls onClose immediately so the
		// queue keeps advancing.
		if (_petForBubble == null || _petForBubble.gameObject == null || !_petForBubble.gameObject.activeSelf)
		{
			if(onClose != null)
			{
				onClose();
			}
			return;
		}

		string text = GetPhraseText(_petForBubble.PetId, triggerId);

		if(string.IsNullOrEmpty(text))
		{
			if(onClose != null)
			{
				onClose();
			}
			return;
		}

		_currentPhraseBubble = WindowsManager.Instance.ShowPetTextBubble(text, _petForBubble, onClose);
	}

	private PetController GetPetController(TriggerInfo trigger)
	{
		if (_visiblePets.Count > 0)
		{
			// A targetPetId of 0 or less means any visible pet, chosen at random; otherwise only
			// that pet, or null if it is not visible.
			if (trigger.targetPetId <= 0)
				return _visiblePets.GetRandomElement();
			else
			{
				PetController pet = _visiblePets.Find(p => p.PetId == trigger.targetPetId);
				return pet;
			}
		}
		else
		{
			// With no visible pets, only priority triggers fall back to searching the scene for
			// enabled pets.
			if (!IsTriggerPriority(trigger))
				return null;

			FindControllersOfEnabledPets();

			if (trigger.targetPetId <= 0)
				return _allPetsEnabledControllers.GetRandomElement();
			else
			{
				PetController pet = _allPetsEnabledControllers.Find(p => p.PetId == trigger.targetPetId);
				return pet;
			}
		}
	}
		
	private bool IsTriggerPriority(TriggerInfo trigger)
	{
		return trigger.priority >= PRIORITY_CUTOFF;
	}

	private void FindControllersOfEnabledPets()
	{
		GameObject petsGroup = GameObject.Find("Pets");
		// If no "Pets" object exists, the controller list is not cleared and the previous search
		// result is reused.
		if (petsGroup == null)
			return;

		ReSearchEnabledPets();
		_allPetsEnabledControllers.Clear();
		foreach (Transform petChild in petsGroup.transform)
		{
			PetController controller = petChild.GetComponent<PetController>();
			// Only active, enabled controllers whose PetId is in the filtered enabled list are
			// kept.
			if (controller != null && controller.isActiveAndEnabled && _allPetsEnabled.Contains(controller.PetId))
			{
				_allPetsEnabledControllers.Add(controller);
			}
		}
    }

	private string GetPhraseText(int petId, int triggerId)
	{
		PhraseLibItem phrases = PhraseLibrary.Instance.GetItemByPetId(petId);
		if (phrases == null)
			return string.Empty;

		string phrase = phrases.GetTextByTrigger(triggerId);
		return phrase;
	}

	private void OnSceneChanged(Scene scene1, Scene scene2)
	{
		if(scene2.name == _sceneName)
		{
			OnTriggerActivate(_currentPhraseTriggers.Count > 0 ? _currentPhraseTriggers[0] : null);
		}
		else
		{
			if (_visiblePets.Count > 0)
				_visiblePets = new List<PetController>();
		}
	}

	private void AddVisiblePet(PetController pet)
	{
		_visiblePets.Add(pet);
	}

	private void RemoveVisiblePet(PetController pet)
	{
		_visiblePets.Remove(pet);
	}

	public void MutePets()
	{
		_muteNow = true;
		// Clearing the queue and hiding the bubble stops anything pending from showing, and
		// OnTriggerActivate ignores new triggers while muted.
		_currentPhraseTriggers.Clear();
		WindowsManager.Instance.HidePetTextBubble();
	}

	public void UnmutePets()
	{
		if (UserData.Instance.levelProgress.GetCurrentLevelOrder() < 8)
			return;

		_muteNow = false;
	}
}
