/*
 * Holds a price as three currency counts and reports the first positive one, checking paw, then
 * crystal, then key.
 */
using UnityEngine;

public class Price
{
	public enum Currency { 
		Paw = 1,
		Crystal = 2,
		Key = 3
	}
	
	private int _paw;
	private int _crystal;
	private int _key;
	public Price(PriceData[] data)
	{
		// Entries whose Id matches no MoneyType case are ignored, and a repeated Id keeps the last
		// Count.
		foreach (var d in data) {
			if (d.Id == MoneyType.Paw) {
				_paw = d.Count;
			}
			if (d.Id == MoneyType.Crystal) {
				_crystal = d.Count;
			}
			if (d.Id == MoneyType.Key) {
				_key = d.Count;
			}
		}
	}
	public Price(int paw, int crystal, int key)
	{
		_paw = paw;
		_crystal = crystal;
		_key = key;
	}

    /// <summary>
    /// With (0, 5, 3) this gives 5 and GetCurrency gives 2; with all three at zero, both fall
    /// through to key, giving 0 and 3.
    /// </summary>
    public int Count {
		get {
			if (_paw > 0) {
				return _paw;
			}
			if (_crystal > 0) {
				return _crystal;
			}
			return _key;
		}
	}

	public int GetCurrency ()
	{
		if (_paw > 0) {
			return (int)Currency.Paw; 
		}
		if (_crystal > 0) {
			 return (int)Currency.Crystal;
		}
		return (int)Currency.Key;
	}

	public int GetPaws ()
	{
		return _paw;
	}

	public int GetCrystals ()
	{
		return _crystal;
	}

	public int GetKeys ()
	{
		return _key;
	}
}
