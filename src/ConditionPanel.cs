/*
 * Builds the level's goal list, one row per condition inside a vertical layout group, and answers
 * lookups on those rows. Init must run before Load, Clear or any lookup, because it creates the
 * item list. When the level's library item type is "super", Load hides the whole panel; otherwise
 * it creates a row for each condition, choosing the row prefab by condition type. Rows are found
 * later by condition type, by type plus color id, or by index in creation order.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ConditionPanel : MonoBehaviour {
    [SerializeField]
    private GameObject _prefab;
    [SerializeField]
    private Image _backgroundImage;
    [SerializeField]
    private VerticalLayoutGroup _group;

    private List<IConditionItem> _items;

    private RectTransform _rectTransform;
    public RectTransform RectTransform { get { return _rectTransform; } }

    private void Awake() {
        _rectTransform = GetComponent<RectTransform>();
    }

    public void Init() {
        _items      = new List<IConditionItem>();
    }

    public void Load(LevelData levelData) {
        // The panel is hidden and left empty, so GetColItems returns 0 and index lookups return
        // their defaults.
        if (levelData.LibItem.Type == "super") {
            gameObject.SetActive(false);
            return;
        }
        // Rows are appended, not replaced, so call Clear before loading another level.
        foreach (var item in levelData.ConditionList) {
            var panelItem = CreatePanelItem(item);
            if (panelItem == null) { continue; }
            _items.Add(panelItem);
        }
    }

    private IConditionItem CreatePanelItem(BaseConditionData conditionData) {

        int condType = conditionData.Type;

        // Type -1 produces no row, so _items can hold fewer entries than ConditionList and the
        // indexes can shift.
        if (condType == -1) { return null; }

        // FLOWERPOT_ID gets the fountain row and FLOWERPOT_V2_ID gets the pot row. Every other
        // type uses the generic prefab.
        if (condType == (int)CondType.FLOWERPOT_ID) {
            return CreateFountain(conditionData);
        }

        if (condType == (int)CondType.FLOWERPOT_V2_ID) {
            return CreateFlowerPot(conditionData);
        }

        return CreateSimple(conditionData);

    }

    public void Clear() {

        foreach (var item in _items) {
            Destroy(item.gameObject);
        }
        _items.Clear();
    }

    public IConditionItem GetItem(int type) {
        foreach (var item in _items) {
            // The first match in creation order wins, and null is returned when nothing matches.
            if (item.ConditionData.Type == type) {
                return item;
            }
        }
        return null;
    }

    public IConditionItem GetItemByColorId(int type, int colorId) {
        // Rows without a Color are skipped instead of being dereferenced.
        return _items.Find(o => o.ConditionData.Type == type
            && o.ConditionData.Color      != null
            && o.ConditionData.Color.id   == colorId);
    }

    public int GetColItems(){
        return _items.Count;
    }

    public Vector3 GetPosOfItemIcon(int id) {
        // Ids outside 0 to Count - 1 return Vector3.zero instead of throwing.
        if (id < 0) { return Vector3.zero; }
        if (id >= _items.Count) { return Vector3.zero; }
        return _items[id].BubblePosition();
    }

    public void SpawnEffect(int id) {
        // Ids at or beyond Count are ignored.
        if (_items.Count > id) {
            _items[id].SpawnEffect();
        }
    }

    public float BackgroundImageHeight {
        get { return _backgroundImage.GetComponent<RectTransform>().rect.height; }
    }

    public float BackgroundImageWidth {
        get { return _backgroundImage.GetComponent<RectTransform>().rect.width; }
    }

    //Condition item creation helpers

    private IConditionItem CreateSimple(BaseConditionData conditionData) {
        var simpleItem = Instantiate(_prefab).GetComponent<ConditionPanelItem>();
        simpleItem.Load(conditionData);
        // SetParent keeps world scale by default, so localScale is reset to one afterwards to
        // match the layout group. The two other creation helpers do the same.
        simpleItem.transform.SetParent(_group.transform);
        simpleItem.transform.localScale = Vector3.one;
        return simpleItem;
    }

    private IConditionItem CreateFountain(BaseConditionData conditionData) {
        var resourcePrefab = Resources.Load<GameObject>("UI/FountainConditionPanelItem");
        var fountainItem   = Instantiate(resourcePrefab).GetComponent<FountainConditionPanelItem>();
        fountainItem.Load(conditionData);
        fountainItem.transform.SetParent(_group.transform);
        fountainItem.transform.localScale = Vector3.one;
        return fountainItem;
    }

    private IConditionItem CreateFlowerPot(BaseConditionData conditionData) {
        var resourcePrefab = Resources.Load<GameObject>("UI/PotConditionPanelItem");
        var potItem        = Instantiate(resourcePrefab).GetComponent<PotConditionPanelItem>();
        potItem.Load(conditionData);
        potItem.transform.SetParent(_group.transform);
        potItem.transform.localScale = Vector3.one;
        return potItem;
    }
}
