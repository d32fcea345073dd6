/// <summary>
/// Holds the current level order, which starts at 1, and the win and fail streaks. LevelComplete
/// and LevelFail move the order and streaks, reset or raise the streaks of three special offers
/// held on UserData.Instance, and save. UpdateFailStreak is a separate path that does not save. It
/// uses _tmpWinStreak to bring a win streak back after a fail followed by a victory.
/// </summary>
public class UserLevelProgressData
{
	private int _currentLevelOrder;
	private int _winStreak;
	private int _failStreak;
	private int _tmpWinStreak;

	public UserLevelProgressData() => Init();

	public void Init() => _currentLevelOrder = 1;

	public int GetCurrentLevelOrder() => _currentLevelOrder;

	public LevelLibItem GetCurrentLevel()
	{
		// An order of 0 is treated as the first level.
		if (_currentLevelOrder== 0)
			_currentLevelOrder = 1;
		
		// Any order at or past the last level gives the last level. Example: with a last order of
		// 100, order 130 gives level 100.
		if (_currentLevelOrder >= LevelLibrary.Instance.GetLastLevel().order)
		{
			return LevelLibrary.Instance.GetLastLevel();
		}

		return LevelLibrary.Instance.GetItemByOrder(_currentLevelOrder);
	}

	public void LevelComplete()
	{
		_currentLevelOrder++;
		_winStreak++;
		_failStreak = 0;

		UserData.Instance.failSpecialOffer.CurrentStreak = 0;
		UserData.Instance.firstPaySpecialOffer.CurrentStreak = 0;
		UserData.Instance.specialOffer.currentStreak = 0;

		UserData.Instance.Save();
	}

	public void LevelFail()
	{
		_winStreak = 0;
		_failStreak++;
		
		UserData.Instance.failSpecialOffer.CurrentStreak++;
		UserData.Instance.firstPaySpecialOffer.CurrentStreak++;
		UserData.Instance.specialOffer.currentStreak++;
		
		UserData.Instance.Save();
	}
	
	public int GetWinStreak() => _winStreak;
	public int GetFailStreak() => _failStreak;

	public void ReturnLevelFail(int wins, int fails)
	{
		_winStreak = wins;
		_failStreak = fails;
	}
	
	/// <summary>
	/// Sync replaces only the order and leaves the streaks as they are.
	/// </summary>
	public void LoadFromSync(int levelOrder) => _currentLevelOrder = levelOrder;

	public void LoadFromSave(int levelOrder, LevelProgressSaveData save)
	{
		_currentLevelOrder = levelOrder;
		_failStreak = save.failStreak;
		_winStreak = save.winStreak;
	}

	/// <summary>
	/// _tmpWinStreak is not saved.
	/// </summary>
	public LevelProgressSaveData CreateSave() => new LevelProgressSaveData
	{
		level = _currentLevelOrder,
		failStreak = _failStreak,
		winStreak = _winStreak
	};

	public int WinStreak => _winStreak;

	public int FailStreak => _failStreak;

	public int TMPWinStreak => _tmpWinStreak;

	/// <summary>
	/// Only the order is reset; the streaks are kept.
	/// </summary>
	public void Clear()
	{
		_currentLevelOrder = 1;
	}

	public void SetDebugLevel(int level)
	{
		_currentLevelOrder = level;
		UserData.Instance.Save();
	}

	public bool LocationHouseAvaible => GetCurrentLevelOrder() >= 8;

	public bool IsAllLevelFinished()
	{
		return _currentLevelOrder >= SettingsLibrary.Instance.client.lastLevel;
	}

	/// <summary>
	/// Example: a win streak of 3 then a fail gives tmp 3, win 0 and fail 1, and a victory then
	/// gives win 3 and fail 0.
	/// </summary>
	public void UpdateFailStreak(bool isVictory)
	{
		if (isVictory)
		{
			_winStreak = _tmpWinStreak;
			_failStreak = 0;
		}
		else
		{
			_tmpWinStreak = _winStreak;
			_winStreak = 0;
			_failStreak++;
		}
	}
}
