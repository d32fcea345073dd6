/*
 * Describes one puzzle level as loaded from data: star thresholds, turn or time restriction,
 * colors, special generators, boosts, the map and the drops. Init builds the generator wrappers at
 * once, resolving each through SpecialGeneratorLibrary, so that library must already be filled.
 * Colors, the two boost lists and the condition counts are built on first read from ColorLibrary,
 * BoostLibrary and the map, then kept for the life of the item. ThroughDotId stays 0 until another
 * caller sets it with ResolveThroughDotId.
 */
using System.Collections.Generic;


[System.Serializable]
public class LevelLibItem : BaseLibItem
{
	#region Inspector Variables

	[UnityEngine.SerializeField]
	GradingPoints points;

	[UnityEngine.SerializeField]
	Restriction restriction;

	[UnityEngine.SerializeField]
	int[] color;

	[UnityEngine.SerializeField]
	Generator[] generator;

	public LevelRuleStruct[] levelRules;

	public int order;

	public Condition[] condition;

	public int[] boost;

	public Map map;

	public int giftBoostScale;

	public string type;

	public int difficulty;

	[UnityEngine.SerializeField]
	bool isHard;

	#endregion

	//dependencies
	List<ColorLibItem> _colors;

	//calculated
	readonly List<LevelGeneratorStruct> _specialGeneratorList = new List<LevelGeneratorStruct>();
	Dictionary<int, int> _conditionElementsCount;
	Dictionary<int, int> _conditionGemsCount;
	int _throughDotId;
	readonly List<BoostLibItem> _levelBoostList = new List<BoostLibItem>();
	readonly List<BoostLibItem> _startBoostList = new List<BoostLibItem>();
	bool _boostsLoaded;

	#region LibItem

	/// <summary>
	/// Reading this property has a side effect: it rewrites the stored type from undefined to
	/// simple, so a later read of the field sees simple.
	/// </summary>
	public string Type
	{
		get
		{
			if (type == LevelLibrary.LevelType.UNDEFINED)
			{
				type = LevelLibrary.LevelType.SIMPLE;
			}

			return type;
		}
	}

	public List<DropData> drop;

	public DropData GetBoostDropData()
	{
		if (drop == null)
		{
			return null;
		}

		// Returns the first drop carrying a non-empty boost array, or null when there is none or
		// drop is null.
		DropData item = drop.Find(o => o.data.boost != null && o.data.boost.Length > 0);

		return item;
	}

	public override void Init()
	{
		CreateSpecialGeneratorList();
	}

	/// <summary>
	/// Splits the ids by IsStartBoost and skips ids that BoostLibrary does not return. Whichever of
	/// LevelBoostList or StartBoostList is read first fills both lists, and the flag stops a second
	/// fill from adding duplicates.
	/// </summary>
	void LoadBoostLists()
	{
		foreach (var boostId in boost)
		{
			var bi = BoostLibrary.Instance.GetItem(boostId);
			if (bi != null)
			{
				if (!bi.IsStartBoost)
				{
					_levelBoostList.Add(bi);
				}
				else
				{
					_startBoostList.Add(bi);
				}
			}
		}

		_boostsLoaded = true;
	}

	public List<ColorLibItem> Colors
	{
		get
		{
			if (_colors == null)
			{
				_colors = new List<ColorLibItem>();
				// Adds one entry per id, in the same order as color, holding whatever ColorLibrary
				// returns for that id.
				foreach (var id in color)
				{
					_colors.Add(ColorLibrary.Instance.GetItem(id));
				}
			}

			return _colors;
		}
	}

	public int[] GradingPoints
	{
		// Builds a new three-element array on every read, so code that indexes it repeatedly
		// allocates each time.
		get { return new[] {points.point1, points.point2, points.point3}; }
	}

	public bool IsTimeRestricted
	{
		// Any restriction type other than RESTRICTION_TYPE_TURN is treated as time-limited.
		get { return restriction.type != LevelLibrary.RESTRICTION_TYPE_TURN; }
	}

	public int RestrictionCount
	{
		get { return restriction.count; }
	}

	/// <summary>
	/// Вычисляет количество звезд для данного уровня исходя из набранного счета
	/// </summary>
	public int GetCompleteStarsCount(int pointsValue)
	{
		// Checks the highest threshold first. With thresholds 100, 200 and 300, a score of 250
		// fails at i=2, passes at i=1 and gives 2 stars; a score of 50 gives 0.
		for (int i = 2; i >= 0; i--)
		{
			if (pointsValue >= GradingPoints[i])
			{
				return i + 1;
			}
		}

		return 0;
	}

	void CreateSpecialGeneratorList()
	{
		if (generator.Length > 0)
		{
			foreach (Generator specialGenerator in generator)
			{
				LevelGeneratorStruct specialLevelGenerator = new LevelGeneratorStruct(specialGenerator);
				_specialGeneratorList.Add(specialLevelGenerator);
			}
		}
	}

	public int MinGradingPoints
	{
		get { return GradingPoints[0]; }
	}

	public int TopGradingPoints
	{
		get { return GradingPoints[GradingPoints.Length - 1]; }
	}


	public bool MapIsNull()
	{
		return (map.cell == null && map.element == null && map.gem == null);
	}

	public LevelGeneratorStruct GetSpecialGeneratorById(int generatorId)
	{
		if (_specialGeneratorList == null)
		{
			return null;
		}

		// Searches linearly and returns the first wrapper whose library item id matches, or null
		// when none matches.
		for (int i = 0; i < _specialGeneratorList.Count; i++)
		{
			if (_specialGeneratorList[i].SpecialGeneratorLibItem.id == generatorId)
			{
				return _specialGeneratorList[i];
			}
		}

		return null;
	}

	public Dictionary<int, int> ConditionElementsCount
	{
		get
		{
			if (_conditionElementsCount == null)
			{
				// Only these ids are counted; map elements with any other id are ignored. Every
				// listed id is present even when its count stays 0.
				_conditionElementsCount = new Dictionary<int, int>
				{
					[7] = 0,
					[5] = 0,
					[3] = 0,
					[18] = 0,
					[25] = 0,
					[21] = 0,
					[26] = 0,
					[27] = 0,
					[31] = 0,
					[30] = 0,
				};

				CalculateConditionByListElement(_conditionElementsCount, map.element);
			}

			return _conditionElementsCount;
		}
	}

	public Dictionary<int, int> ConditionGemsCount
	{
		get
		{
			if (_conditionGemsCount == null)
			{
				_conditionGemsCount = new Dictionary<int, int>
				{
					[6] = 0
				};

				CalculateConditionByListGem(_conditionGemsCount, map.gem);
			}

			return _conditionGemsCount;
		}
	}

	void CalculateConditionByListElement(Dictionary<int, int> targetDict,
		Map.Element[] list)
	{
		foreach (Map.Element item in list)
		{
			int itemID = item.props.id;
			if (targetDict.ContainsKey(itemID))
			{
				// A positive conditionCount adds that amount, and otherwise the element adds 1.
				// Two elements with id 7, one with conditionCount 3 and one with 0, give 4.
				if (item.props.conditionCount > 0)
				{
					targetDict[itemID] += item.props.conditionCount;
				}
				else
				{
					targetDict[itemID] += 1;
				}
			}
		}
	}

	void CalculateConditionByListGem(Dictionary<int, int> targetDict,
		Map.Gem[] list)
	{
		foreach (Map.Gem item in list)
		{
			int itemID = item.props.id;
			if (targetDict.ContainsKey(itemID))
			{
				// Gems always add 1 each; their conditionCount is not read.
				targetDict[itemID] += 1;
			}
		}
	}

	public int ThroughDotId
	{
		get { return _throughDotId; }
	}

	public void ResolveThroughDotId(int throughDotId)
	{
		_throughDotId = throughDotId;
	}

	public List<BoostLibItem> LevelBoostList
	{
		get
		{
			if (!_boostsLoaded)
			{
				LoadBoostLists();
			}

			return _levelBoostList;
		}
	}

	public List<BoostLibItem> StartBoostList
	{
		get
		{
			if (!_boostsLoaded)
			{
				LoadBoostLists();
			}

			return _startBoostList;
		}
	}

	#endregion

	#region TransferLibItem

	public List<LevelGeneratorStruct> SpecialGeneratorList
	{
		get { return _specialGeneratorList; }
	}

	public bool IsHardLevel
	{
		get { return isHard; }
	}

	#endregion
}

/// <summary>
/// A class that copies a Generator's fields at construction, so later changes to the source are not
/// reflected. Props returns the Fields struct by value, so changing the returned copy does not
/// touch _props.
/// </summary>
public class LevelGeneratorStruct
{
	public struct Fields
	{
		public string colors;
		public int maxCount;
		public string overrideWithCondition;
		public float weight;
		public float probability;
		public int onFieldCount;
		public int count;
		public int totalCount;
	}

	readonly SpecialGeneratorLibItem _specialGeneratorLibItem;
	readonly Fields _props;

	public LevelGeneratorStruct(Generator source)
	{
		// The library item is resolved once, here, so SpecialGeneratorLibrary must be filled
		// before the wrapper is built.
		_specialGeneratorLibItem = SpecialGeneratorLibrary.Instance.GetItem(source.id);
		_props = new Fields
		{
			colors = source.fields.colors,
			maxCount = source.fields.maxCount,
			overrideWithCondition = source.fields.overrideWithCondition,
			weight = source.fields.weight,
			probability = source.fields.probability,
			onFieldCount = source.fields.onFieldCount,
			count = source.fields.count,
			totalCount = source.fields.totalCount,
		};
	}

	public SpecialGeneratorLibItem SpecialGeneratorLibItem
	{
		get { return _specialGeneratorLibItem; }
	}

	public Fields Props	{ get { return _props; } }

}
