/// <summary>
/// Holds the luck options chosen for a level and always reports square matches as disallowed.
/// </summary>
public class RulesManager {
	private LevelData _level;
	private LuckOptions[] _rule;

	public RulesManager() { }

	public void Init(LevelData level) {
		this._level = level;
	}

	/// <summary>
	/// Takes the options of the first level rule that passes user targeting. If none passes, the
	/// rule is left unchanged.
	/// </summary>
	public void Load() {
		foreach (LevelRuleStruct itemLibrary in this._level.LibItem.levelRules) {
			if (!UserData.Instance.CheckTargeting(itemLibrary)) {
				continue;
			}
			this._rule = LuckLibrary.Instance.GetItem(itemLibrary.luck).options;
			break;
		}
	}

	public void Update(int timePassed) {
	}

	public void Clear() {
	}
	public void AddSquareRule() {
	}
	public bool AllowSquareMatches {
		get {
			return false;
		}
	}

	public LuckOptions[] Rule {
		get {
			return this._rule;
		}
	}
}
