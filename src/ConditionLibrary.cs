/*
 * Shared condition library; GetItem casts the stored item, and an unknown id yields null.
 */
using System;

[Serializable]
public class ConditionLibrary : BaseLibrary 
{
    public ConditionLibrary() { }

	public ConditionLibItem GetItem(int id)
	{
		return (ConditionLibItem)GetBaseItem(id);
	}
	
	public static readonly ConditionLibrary Instance = new ConditionLibrary();
}
