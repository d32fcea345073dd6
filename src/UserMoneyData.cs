/*
 * Keeps an amount per currency id. Both load paths add to the amounts already held rather than
 * replace them; SetValue is the path that replaces. AddCount is the main way amounts change,
 * raising onMoneyChange and saving unless told not to. SubtractMoney is AddCount with a negative
 * delta plus a purchase sound.
 */
using System.Collections.Generic;

public class UserMoneyData
{
	public delegate void MoneyChangeDelegate(int currencyid = -1, float speed = 0.01f);
	public delegate void MoneyChangeOnceDelegate(int count, int currencyid = -1);

	public MoneyChangeDelegate onMoneyChange;
	public MoneyChangeOnceDelegate onMoneyChangeOnce;

	private readonly Dictionary<int, int> _counts = new Dictionary<int, int>();

	public void SetValue(int currencyId, int value)
	{
		if (_counts.ContainsKey(currencyId))
			_counts[currencyId] = value;
		else
			_counts.Add(currencyId, value);
	}

	public void LoadFromSave(List<MoneySaveData> list)
	{
		foreach (var m in list)
		{
			TryAdd(m.id, m.count);
		}
	}

	public void LoadFromSync(SyncResponse.SyncGame.SyncGameCurrencyGet data)
	{
		// Currency ids 1, 2 and 3 receive the sum of their real and gift parts.
		TryAdd(1, data.paw.real + data.paw.gift);
		TryAdd(2, data.crystal.real + data.crystal.gift);
		TryAdd(3, data.key.real + data.key.gift);
	}

	/// <summary>
	/// Adds to the amount already held, and an id not yet held starts at delta.
	/// </summary>
	private void TryAdd(int currencyId, int delta)
	{
		if (_counts.ContainsKey(currencyId))
			_counts[currencyId] += delta;
		else
			_counts.Add(currencyId, delta);
	}

	public int GetCount(int currencyId) => _counts.ContainsKey(currencyId) ? _counts[currencyId] : 0;
	
	/// <summary>
	/// Nothing here stops an amount from going below zero; TestCovers is the separate check.
	/// </summary>
	public void AddCount(int currencyId, int delta, bool needCallAction = true, float idle = 0.01f, bool needSave = true)
	{
		TryAdd(currencyId, delta);

		if (needCallAction)
			onMoneyChange?.Invoke(currencyId, idle);

		if (needSave)
			UserData.Instance.Save();
	}
	
	/// <summary>
	/// Saves, but raises neither change event.
	/// </summary>
	public void AddCountOnce(int currencyId, int delta)
	{
		TryAdd(currencyId, delta);
		
		UserData.Instance.Save();
	}

	/// <summary>
	/// A currency never held gives false even for a price of 0, while the int overload treats it as
	/// 0 and gives true.
	/// </summary>
	public bool TestCovers(Price price)
	{
		if (_counts.TryGetValue(price.GetCurrency(), out int have))
			return have >= price.Count;
		return false;
	}

	public bool TestCovers(int currencyId, int price) => GetCount(currencyId) >= price;

	public void SubtractMoney(Price price)
	{
		AddCount(price.GetCurrency(), -price.Count);
		AudioManager.Instance.PlaySound("buy", false, 0.05f);
	}
	
	public void SubtractMoney(int currencyId, int price, bool needSave = true)
	{
		AddCount(currencyId, -price, needSave: needSave);
		AudioManager.Instance.PlaySound("buy", false, 0.05f);
	}

	public void Clear() => _counts.Clear();
}
