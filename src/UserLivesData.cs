/*
 * Keeps a lives count capped at a maximum from settings, which regains one life per respawn period
 * while it is below the maximum. _lastAutoIncrementTime anchors that timer. CheckAutoIncrement
 * credits whole elapsed periods and, while lives are still short, schedules itself again through a
 * coroutine on MainBehavior. ChangeCount, RestoreFully and both load paths call it, and
 * onLivesChange fires whenever the count changes.
 */
using System.Collections;
using UnityEngine;

public class UserLivesData
{
	public delegate void LivesChangeDelegate();

	public LivesChangeDelegate onLivesChange;

	private int _count;
	private int _maxCount;
	private int _autoIncrementPeriod;
	private int _lastAutoIncrementTime;

	public UserLivesData()
	{
		_maxCount = SettingsLibrary.Instance.client.health.max;
		_count = _maxCount;
		_autoIncrementPeriod = SettingsLibrary.Instance.client.health.respawnTime;
		
		Debug.LogFormat("*** UserLivesData constructor _count: {0} ", _count);
		Debug.LogFormat("*** UserLivesData constructor _autoIncrementPeriod: {0} ", _autoIncrementPeriod);
		// A maximum of 0 from settings is logged as an error.
		if (_maxCount==0)
		{
			Debug.LogErrorFormat("### UserLivesData  constructor _maxCount: {0} ", _maxCount);
		}
		else
		{
			Debug.LogFormat("### UserLivesData  constructor _maxCount: {0} ", _maxCount);
		}
	}

	public int GetCount() => _count;

	public void ChangeCount(int delta = 1)
	{
		if (delta == 0)
			return;

		// When spending from full, the timer restarts now, so the first life back counts from this
		// moment.
		if (IsFull())
			_lastAutoIncrementTime = ZalmeNex.DorbeVan.GetTimestamp();
		
		_count += delta;
		// The upper clamp happens before crediting and the lower clamp after it.
		if (_count > _maxCount)
			_count = _maxCount;
		
		CheckAutoIncrement();

		if (_count < 0)
			_count = 0;

		onLivesChange?.Invoke();

		UserData.Instance.Save();
	}

	public void UpdateLastAutoIncrementTime()
    {
        if (IsFull())
		{
			_lastAutoIncrementTime = ZalmeNex.DorbeVan.GetTimestamp();
		}
    }

	public void CheckAutoIncrement()
	{
		if (IsFull())
			return;

		// This is actually the seconds left until the next life, negative when overdue. Example:
		// an anchor of 1000, a period of 600 and now at 2500 gives -900 and 900/600+1 = 2 lives.
		// The anchor moves to 2200 and 300 seconds are left.
		int elapsedFromLast = _lastAutoIncrementTime + _autoIncrementPeriod - ZalmeNex.DorbeVan.GetTimestamp();
		int initialCount = _count;
		int newCount = _count;

		int increments = elapsedFromLast > 0 ? 0 : (-elapsedFromLast / _autoIncrementPeriod) + 1;
		if (increments > 0)
		{
			newCount = Mathf.Min(newCount + increments, _maxCount);
			elapsedFromLast += _autoIncrementPeriod * increments;
			_lastAutoIncrementTime += _autoIncrementPeriod * increments;
		}

		// While still short of the maximum, another check is scheduled, one second early when more
		// than one second is left.
		if (newCount < _maxCount)
		{
			if (elapsedFromLast > 1)
				elapsedFromLast -= 1;

			// WaitForSecondsRealtime counts real time, regardless of the time scale.
			MainBehavior.Instance.StartCoroutine(CheckAutoIncrementEnumerator(elapsedFromLast));
		}

		// The count is written and the event fires only if lives were credited; nothing is saved
		// here.
		if (newCount != initialCount)
		{
			_count = newCount;
			onLivesChange?.Invoke();
		}
	}

	private IEnumerator CheckAutoIncrementEnumerator(int time)
	{
		yield return new WaitForSecondsRealtime(time);
		CheckAutoIncrement();
	}

	/// <summary>
	/// Refills and notifies without saving.
	/// </summary>
	public void RestoreFully()
	{
		if (IsFull())
			return;
		
		_count = _maxCount;
		CheckAutoIncrement();
		onLivesChange?.Invoke();
	}

	/// <summary>
	/// Gives the seconds until the next life, clamped at 0.
	/// </summary>
	public int GetTimeToNextAutoIncrement()
	{
		return Mathf.Max(0, _lastAutoIncrementTime + _autoIncrementPeriod - ZalmeNex.DorbeVan.GetTimestamp());
	}

	public bool IsFull() => _count >= _maxCount;
	public int CountToFull() => _maxCount - _count;

	/// <summary>
	/// Re-reads the maximum and period from settings but keeps the timer anchor.
	/// </summary>
	public void Clear()
	{
		_maxCount = SettingsLibrary.Instance.client.health.max;
		_count = _maxCount;
		_autoIncrementPeriod = SettingsLibrary.Instance.client.health.respawnTime;
	}

	public LivesSaveData CreateSave() => new LivesSaveData { count = _count, lastAutoIncrementTime = _lastAutoIncrementTime };

	public void LoadFromSave(LivesSaveData save)
	{
		_count = save.count;
		_lastAutoIncrementTime = save.lastAutoIncrementTime;
		
		Debug.LogFormat("*** UserLivesData  loadFromSave _count: {0} ", _count);
		Debug.LogFormat("*** UserLivesData  loadFromSave _lastAutoIncrementTime: {0} ", _lastAutoIncrementTime);
		if (_maxCount==0)
		{
			Debug.LogErrorFormat("### UserLivesData  loadFromSave _maxCount: {0} ", _maxCount);
		}
		else
		{
			Debug.LogFormat("### UserLivesData  loadFromSave _maxCount: {0} ", _maxCount);
		}
		// Credits lives regained while the game was closed, measured from the saved anchor.
		CheckAutoIncrement();
	}

	public void LoadFromSync(int count, int lastAutoIncrementTime)
	{
		_count = count;
		_lastAutoIncrementTime = lastAutoIncrementTime;
		CheckAutoIncrement();
	}
}
