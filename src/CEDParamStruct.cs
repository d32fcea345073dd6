/*
 * Parameter bag passed to a cell element's Init and returned by SaveToObject. Each element type
 * reads only the fields it needs, such as id for the library lookup, conditionCount and count for
 * cats, or Exit, Order and RoadId for roads.
 */
using System.Collections.Generic;
using UnityEngine;

public class CEDParamStruct
{
	public int id = 0;
	public int color = 0;
	public int level = 0;

	public string predefinedColors;

	public int generatesRunes;
	public int predefIndex;

	public int conditionCount;

	public int count;

	public bool isPregenerated;

	public List<CEDParamStruct> drop;

	public bool isBrick;

	public SpiderCED spider;
	public int index;
	public SpiderCED parent;

	public bool[] aliveLegs;

	public bool isOld;

	public int period;

	public int overrideDelay;
	public bool isInitialDelay;
	public int delay;
	public bool willGen;
	public int incomingTime;
	public bool hasNut;

	
	public int Exit;
	public int Order;
	public int RoadId;
}
