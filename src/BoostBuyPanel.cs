/*
 * A popup that offers one boost for purchase before a level. Load fills in the text, icon, price
 * and pack size from the market item that drops that boost, and wires the buy button. TryBuy looks
 * the item up again. If the player's money covers the price, it closes the panel, charges the
 * money, grants the boost, logs the spend and invokes the callback. Otherwise it closes the panel
 * and opens the bank window. A click anywhere outside the panel also closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoostBuyPanel: MonoBehaviour
{
    [SerializeField]
    private Text _title = null;

    [SerializeField]
    private Text _description = null;

    [SerializeField]
    private Image _icon = null;

    [SerializeField]
    private Text _price = null;

    [SerializeField]
    private CurrencyImage _curImage = null;

    [SerializeField]
    private Button _buyButton = null;

    [SerializeField]
    private Text _boostCount = null;
    
    private LevelLibItem _level;
    private BoostLibItem _boost;
    private System.Action _buyCallback;

    public void Load(LevelLibItem level, BoostLibItem boostLib, System.Action buyCallback)
    {
        _level = level;
        _boost = boostLib;
        _buyCallback = buyCallback;
        _title.text = boostLib.title;
        _description.text = boostLib.description;
        // The icon path is built from the boost id, so id 4 loads "Pictures/Boosts/boost_4".
        _icon.sprite = Resources.Load<Sprite>("Pictures/Boosts/boost_" + _boost.id);
        _buyButton.onClick.AddListener(TryBuy);
        var id = MarketLibrary.Instance.FindItemWithDropBoost(_boost.id);
        _price.text = id.Price.Count.ToString();
        _curImage.Load(id.Price);
        _boostCount.text = id.GetDropBoostCount(_boost.id).ToString();
    }

    private void TryBuy()
    {
        var item = MarketLibrary.Instance.FindItemWithDropBoost(_boost.id);
        if(item == null)
        {
            Debug.LogError("Market lib item with boost id " + _boost.id + " not found!");
            return;
        }
        
        if (UserData.Instance.money.TestCovers(item.Price))
        {
            // Unity defers Destroy to the end of the frame, so the purchase and logging below
            // still run.
            Destroy(this.gameObject);
            UserData.Instance.money.SubtractMoney(item.Price);
            UserData.Instance.boost.AddBoost(_boost.id, item.GetDropBoostCount(_boost.id), true);
            
            int id = item.id;
            int price = item.Price.GetCrystals();
            FacebookEventManager.LogSoftMoneySpent(id, "boost", price);
            AppsFlyerHelper.LogSoftMoneySpent(id, "boost", price);

            // Level condition ids and percentages are logged only when a LevelScreen exists, and
            // are null otherwise.
            var ids = LevelScreen.Instance != null ? LevelScreen.Instance.Level.conditionManager.GetIds() : null;
            var percentage = LevelScreen.Instance != null ? LevelScreen.Instance.Level.conditionManager.GetPercentages() : null;
            LogManager.Instance.Table.AddBoostBuy(_level.id, _level.order, _boost.id, item.Price.GetPaws(), item.Price.GetCrystals(), LogTable.ActionLogTable.BoostBuyPlace.pre_level_boost_buy,0, ids , percentage);
            Debug.Log("Buy boost before level start");
            _buyCallback?.Invoke();
            return;
        }

        Destroy(this.gameObject);
        WindowsManager.Instance.ShowBankWindow(null, string.Empty, false);
    }

    private void Update()
    {
        CheckIfClickedOutside(this.gameObject, () =>
        {
            Destroy(this.gameObject);
        });
    }
    
    private void CheckIfClickedOutside(GameObject panel, System.Action callback)
    {
        // Reacts only on the frame the button goes down. Presses inside the panel's rect, tested
        // with the UI camera, are ignored, so the buy button still works.
        if (Input.GetMouseButtonDown(0))
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(panel.GetComponent<RectTransform>(), Input.mousePosition, CameraHelper.GetUiCamera()))
            {
                return;
            }

            callback?.Invoke();
        }
    }
}
