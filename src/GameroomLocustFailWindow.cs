/*
 * Overrides the buy action of the locust-fail window. If the player can afford the market price,
 * it records the boost effect count, charges the price, logs the buy and adds the crystal part to
 * the level's hard spend. Otherwise it hides the level UI and opens the bank.
 */
using static LogTable.ActionLogTable;
using UnityEngine;

public class GameroomLocustFailWindow : MobileLocustFailWindow
{

    protected override void OnBuyClick()
    {
        if (UserData.Instance.money.TestCovers(_marketLib.Price))
        {
            // The effect count is the value of the boost's first property, or 0 when there is no
            // boost.
            _boostEffectCount = _boost != null ? _boost.properties[0].value : 0;
            UserData.Instance.money.SubtractMoney(_marketLib.Price);
            LogManager.Instance.Table.AddBoostBuy(_levelData.LibItem.id, _levelData.LibItem.order, _boost.id, _marketLib.Price.GetPaws(), 
                _marketLib.Price.GetCrystals(), BoostBuyPlace.in_level_boost_buy, 
                _levelData.RealTurnsLeft, _levelData.conditionManager.GetIds(), _levelData.conditionManager.GetPercentages());
            // Adds the crystal part of the price to the level's running hard-currency spend.
            _levelData.totalHardSpend += _marketLib.Price.GetCrystals();
            Debug.Log("Buy locust boost");
            Close();
        }
        else
        {
            LevelScreen.Instance.HideUI();
            // The bank's close callback shows the level UI again; the hard-money panel is shown
            // alongside the bank.
            WindowsManager.Instance.ShowBankWindow(()=>{LevelScreen.Instance.ShowUI(false);}, "lose", false);
            LevelScreen.Instance.ShowHardMoneyPanel(0f);
        }
    }
}
