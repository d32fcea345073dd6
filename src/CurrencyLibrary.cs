/*
 * Single shared currency library exposed as Instance; GetItem returns its entry by id, or null.
 */
using System;

[Serializable]
public class CurrencyLibrary : BaseLibrary 
{
    public CurrencyLibrary() { }

    public CurrencyLibItem GetItem(int id)
	{
		return (CurrencyLibItem)GetBaseItem(id);
	}
	public static readonly CurrencyLibrary Instance = new CurrencyLibrary();
}
