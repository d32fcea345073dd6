/*
 * Turns reward DropData into a row of reward tiles, applies those rewards to UserData and animates
 * them into the top menu. Load stores the drops and at once flattens them into the _reward list,
 * one RewardData per tile. SaveDrop then credits the user, StartDrop instantiates one DropItem per
 * entry, and DropEnd sends the tiles to their targets. Tiles and _reward entries are created in
 * the same order, and the end animation pairs them by position. Coroutines run on
 * MainBehavior.Instance because this class is not a MonoBehaviour.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Garmerel.Server;
using Random = UnityEngine.Random;

public class VisualizeDrop
{
    /// <summary>
    /// Tile IDs for rewards that carry no id of their own: a key reward becomes a Key tile and a
    /// bird reward a Bird tile.
    /// </summary>
    public enum SpecialRewardType
    {
        Key = 1200,
        Kitty1 = 5,
        Kitty2 = 6,
        Puppy1 = 7,
        Puppy2 = 8,
        Rabbit1 = 9,
        Rabbit2 = 10,
        Bird = 100,
        Skin = 101
    }

    /// <summary>
    /// One tile: the DropData it came from and an ID whose meaning depends on the part of the drop
    /// that made it. That part can be a currency type, boost id, feed id, small pet value, skin id
    /// or a SpecialRewardType value. SaveDrop matches this ID against the DropData's lists.
    /// </summary>
    private class RewardData
    {
        public readonly DropData Rew;
        public readonly int ID;

        public RewardData(DropData d, int i = -1)
        {
            Rew = d;
            ID = i;
        }
    }

    private readonly List<RewardData> _reward = new List<RewardData>();

    private DropItem _dropItemPrefab;
    private List<DropItem> _dropItems;
    private HorizontalLayoutGroup _layoutGroup;

    /// <summary>
    /// CurrencyCount and KeysCount sum the counts of currency type 2 and type 3 entries met by
    /// GetAllDrop.
    /// </summary>
    public int CurrencyCount { get; private set; }

    public int KeysCount { get; private set; }

    /// <summary>
    /// Running totals filled by DropEndCoroutine as it meets crystal and key tiles; they set how
    /// many particles ProduceItemsCrtn launches.
    /// </summary>
    private int _crystalReward;
    private int _keysReward;

    private GameObject _ballisticsContainer;
    private GameObject _containerUI;

    private Action _closeCallback;

    private List<DropData> _drops;

    /// <summary>
    /// Skin ids this drop already hands out, fixed or random; random picks skip them so one skin is
    /// not given twice.
    /// </summary>
    private List<int> _petSkinsIds = new List<int>();

    /// <summary>
    /// Boost ids with a non-zero count, exposed through GetBoostsIds.
    /// </summary>
    private List<int> _boostIds = new List<int>();

    private GameObject _crystalsTarget;
    public GameObject CrystalsTarget
    {
        set { _crystalsTarget = value; }
    }
    
    private GameObject _keysTarget;
    public GameObject KeysTarget
    {
        set { _keysTarget = value; }
    }

    /// <summary>
    /// Takes the caller's list instance as the drop list and rebuilds the tiles from it. Without a
    /// container, the scene object named DropItems receives the particles. A null prefab is
    /// resolved later in StartDropAfterWait.
    /// </summary>
    public void Load(HorizontalLayoutGroup layoutGroup, List<DropData> d, Action closeCallback = null,
        GameObject container = null,
        DropItem dropItemPrefab = null)
    {
        _ballisticsContainer = GameObject.Find("BallisticsItems");
        _containerUI = container ? container : GameObject.Find("DropItems");
        _layoutGroup = layoutGroup;

        _drops = d;
        _closeCallback = closeCallback;
        _dropItemPrefab = dropItemPrefab;
        GetAllDrop();
    }

    /// <summary>
    /// Adds a single DropData to the drops already held, skipping it when the list already contains
    /// it. It then rebuilds tiles for the whole list, so repeated calls grow one reward set.
    /// </summary>
    public void Load(HorizontalLayoutGroup layoutGroup, DropData d, Action closeCallback = null, GameObject container = null,
        DropItem dropItemPrefab = null)
    {
        _ballisticsContainer = GameObject.Find("BallisticsItems");
        _containerUI = container ? container : GameObject.Find("DropItems");
        _layoutGroup = layoutGroup;

        if (_drops == null)
        {
            _drops = new List<DropData>();
        }

        if (!_drops.Contains(d))
        {
            _drops.Add(d);
        }

        _closeCallback = closeCallback;
        _dropItemPrefab = dropItemPrefab;
        GetAllDrop();
    }

    /// <summary>
    /// Создаем список визуальных элементов в дропе
    /// </summary>
    private void GetAllDrop()
    {
        _reward.Clear();
        for (int i = 0; i < _drops.Count; i++)
        {
            // Each currency entry becomes its own tile with the currency type as ID. For example,
            // entries of type 2 with count 50 and type 3 with count 1 give two tiles,
            // CurrencyCount 50 and KeysCount 1.
            if (_drops[i].data.currency != null)
            {
                for (int j = 0; j < _drops[i].data.currency.Length; j++)
                {
                    _reward.Add(new RewardData(_drops[i], _drops[i].data.currency[j].currency));
                    if (_drops[i].data.currency[j].currency == 2)
                    {
                        CurrencyCount += _drops[i].data.currency[j].count;
                    }
                    if (_drops[i].data.currency[j].currency == 3)
                    {
                        KeysCount += _drops[i].data.currency[j].count;
                    }
                }
            }

            if (_drops[i].data.boost != null)
            {
                for (int j = 0; j < _drops[i].data.boost.Length; j++)
                {
                    // Zero-count boosts get no tile and no entry in _boostIds.
                    if (_drops[i].data.boost[j].count == 0)
                    {
                        Debug.LogWarning("VisualizeDrop: boost id " + _drops[i].data.boost[j].boostID +
                                         " count == 0");
                        continue;
                    }

                    _reward.Add(new RewardData(_drops[i], _drops[i].data.boost[j].boostID));
                    _boostIds.Add(_drops[i].data.boost[j].boostID);
                }
            }

            if (_drops[i].data.feed != null)
            {
                for (int j = 0; j < _drops[i].data.feed.Length; j++)
                {
                    _reward.Add(new RewardData(_drops[i], _drops[i].data.feed[j].feedID));
                }
            }

            // Key, small pet and bird are single values per DropData, so each yields at most one
            // tile; the small pet value itself serves as the tile ID.
            if (_drops[i].data.key != 0)
            {
                _reward.Add(new RewardData(_drops[i], (int) SpecialRewardType.Key));
            }

            if (_drops[i].data.smallpet != 0)
            {
                _reward.Add(new RewardData(_drops[i], _drops[i].data.smallpet));
            }
            
            if (_drops[i].data.bird != 0)
            {
                _reward.Add(new RewardData(_drops[i], (int) SpecialRewardType.Bird));
            }

            if (_drops[i].data.skin != null && _drops[i].data.skin.Length > 0)
            {
                foreach (DropData.Data.DropDataSkinPet skin in _drops[i].data.skin)
                {
                    // Fixed skins the user already owns get no tile.
                    if (!UserData.Instance.petSkin.IsAquired(skin.id))
                    {
                        _reward.Add(new RewardData(_drops[i], skin.id));
                        _petSkinsIds.Add(skin.id);
                    }
                }
            }

            if (_drops[i].data.skinRarity != null && _drops[i].data.skinRarity.Length > 0)
            {
                // Candidates per rarity are cached for this DropData, so several entries of one
                // rarity draw without repeats. With two free skins and three entries of that
                // rarity, two tiles are made and the third entry is skipped.
                var _randomPetSkins = new Dictionary<PetSkinLibrary.Rarity, List<PetSkinLibItem>>();
                for (int j = 0; j < _drops[i].data.skinRarity.Length; j++)
                {
                    var rar = (PetSkinLibrary.Rarity) _drops[i].data.skinRarity[j].skinRarity;
                    if (!_randomPetSkins.ContainsKey(rar))
                    {
                        var petSkinList = PetSkinLibrary.Instance.GetItemsByRarity(rar);
                        // Owned skins and skins of pets that are not enabled are never drawn.
                        petSkinList.RemoveAll(o => UserData.Instance.petSkin.IsAquired(o.id) || !UserData.Instance.pets.IsEnabled(o.pet));
                        for (int k = 0; k < petSkinList.Count; k++)
                        {
                            foreach (int petSkinId in _petSkinsIds)
                            {
                                if (petSkinList[k].id == petSkinId)
                                {
                                    petSkinList.RemoveAt(k);
                                    // Stepping k back after RemoveAt keeps the next element from
                                    // being skipped, since the list shifted left by one.
                                    k--;
                                    break;
                                }
                            }
                        }

                        // An empty candidate list is not cached, so later entries of this rarity
                        // rebuild it and are skipped the same way.
                        if (petSkinList.Count == 0)
                        {
                            continue;
                        }

                        _randomPetSkins.Add(rar, petSkinList);
                    }

                    var currentSkin = _randomPetSkins[rar];
                    if (currentSkin.Count == 0)
                    {
                        continue;
                    }

                    // Random.Range with int arguments excludes the upper bound, so the index stays
                    // inside the list; removing the pick prevents a repeat.
                    var randomed = currentSkin[Random.Range(0, currentSkin.Count)];
                    currentSkin.Remove(randomed);
                    _reward.Add(new RewardData(_drops[i], randomed.id));
                    _petSkinsIds.Add(randomed.id);
                }
            }
        }
    }

    /// <summary>
    /// Both getters return the live lists, not copies, so callers see later additions.
    /// </summary>
    public List<int> GetSkinsIds()
    {
        return _petSkinsIds;
    }

    public List<int> GetBoostsIds()
    {
        return _boostIds;
    }

    /// <summary>
    /// Сохраняем события связанные с дропом
    /// </summary>
    public void SaveDrop(bool isNeedSave = true)
    {
        // Runs once per tile, but each branch checks the whole DropData. FindIndex gives -1 when
        // the tile's ID is not an entry of that list (which would apply the whole list), and a
        // tile's ID can match an entry of another list, so each entry is applied once.
        var applied = new HashSet<(DropData, int, int)>();
        for (int i = 0; i < _reward.Count; i++)
        {
            if (_reward[i].Rew.data.currency != null && _reward[i].Rew.data.currency.Any())
            {
                int index = _reward[i].Rew.data.currency.ToList().FindIndex(O => O.currency == _reward[i].ID);
                if (index >= 0 && applied.Add((_reward[i].Rew, 0, index)))
                    UserData.Instance.AddCurrency(_reward[i].Rew, false, index);
            }

            if (_reward[i].Rew.data.boost != null && _reward[i].Rew.data.boost.Any())
            {
                int index = _reward[i].Rew.data.boost.ToList().FindIndex(O => O.boostID == _reward[i].ID);
                if (index >= 0 && applied.Add((_reward[i].Rew, 1, index)))
                    UserData.Instance.AddBoosts(_reward[i].Rew, true, index);
            }

            if (_reward[i].Rew.data.feed != null && _reward[i].Rew.data.feed.Any())
            {
                int index = _reward[i].Rew.data.feed.ToList().FindIndex(O => O.feedID == _reward[i].ID);
                if (index >= 0 && applied.Add((_reward[i].Rew, 2, index)))
                    UserData.Instance.AddFeed(_reward[i].Rew, index);
            }

            if (_reward[i].Rew.data.key != 0)
            {
                UserData.Instance.events.SaveKey(ActiveEventData.Instance.CurrentEvent);
            }

            if (_reward[i].Rew.data.bird != 0)
            {
                UserData.Instance.firstPaySpecialOffer.PurchaseBird();
            }

            if (_reward[i].Rew.data.smallpet != 0)
            {
                UserData.Instance.AddPet(_reward[i].Rew);
            }

            if ((_reward[i].Rew.data.skinRarity != null && _reward[i].Rew.data.skinRarity.Length > 0) ||
                (_reward[i].Rew.data.skin != null && _reward[i].Rew.data.skin.Length > 0))
            {
                UserData.Instance.AddSkinPet(_reward[i].ID);
            }
        }

        // AdsDropWindow passes false and saves in its own end callback; otherwise saving and
        // RequestSync happen here at once.
        if (isNeedSave)
        {
            UserData.Instance.Save();
            RequestSync.Default();
        }
    }

    /// <summary>
    /// Создаем лоадаут визуальных элементов
    /// </summary>
    public void StartDrop(float idle = 0.3f, bool showAnim = true, bool needReverse = false, Action onComplete = null)
    {
        Debug.Log("[----------------------] STARTIN DROPS!!!!!");
        // StartDrop returns before any tile exists; the tiles appear when the coroutine runs.
        MainBehavior.Instance.StartCoroutine(StartDropAfterWait(idle, showAnim, needReverse, onComplete));
    }

    private IEnumerator StartDropAfterWait(float idle, bool showAnim = true, bool needReverse = false,
        Action onComplete = null)
    {
        if (_dropItemPrefab == null)
        {
            // Fallback prefab from Resources when none was given to Load.
            _dropItemPrefab = Resources.Load<DropItem>("UI/DropItem");
        }

        _dropItems = new List<DropItem>();
        // Tiles are created in _reward order, which DropEndCoroutine relies on to pair each tile
        // with its RewardData.
        foreach (RewardData row in _reward)
        {
            DropItem drop = UnityEngine.Object.Instantiate(_dropItemPrefab);
            if (showAnim)
            {
                // Starting at zero scale hides the tile until its pop-in tween runs.
                drop.transform.localScale = Vector3.zero;
            }

            drop.Load(row.Rew, row.ID);
            drop.transform.SetParent(_layoutGroup.transform, false);
            _dropItems.Add(drop);
        }

        yield return new WaitForSeconds(idle);
        float dt = 0;
        if (showAnim)
        {
            if (needReverse)
            {
                _dropItems.Reverse();
            }

            // Each tile's 0.7 s scale tween starts 0.1 s after the previous one. For three tiles
            // they start at 0, 0.1 and 0.2 s, dt ends at 0.3 and the sequence lasts 0.9 s.
            Sequence s = DOTween.Sequence();
            foreach (DropItem drop in _dropItems)
            {
                s.Insert(dt, drop.transform.DOScale(1, 0.7f));
                dt += 0.1f;
            }

            // onComplete is tied to this sequence, so it is only called when showAnim is true.
            s.OnComplete(() =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }

        // Waits dt + 0.1 s (just 0.1 s without animation), then rebuilds the layout so the new
        // tiles are positioned.
        yield return new WaitForSeconds(dt + 0.1f);
        if (_layoutGroup != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutGroup.GetComponent<RectTransform>());
        }
    }

    /// <summary>
    /// Отключаем лейаут и запускаем визуализацию окончания дропа
    /// </summary>
    public void DropEnd(bool needFullVisualize = true)
    {
        // Disabling the layout group stops it from repositioning the tiles while the move and
        // scale tweens that follow run.
        if (_layoutGroup != null)
        {
            _layoutGroup.enabled = false;
        }

        if (needFullVisualize)
        {
            MainBehavior.Instance.StartCoroutine(DropEndCoroutine());
        }
        else
        {
            // The short path only makes the money-change calls for types 1 and 2, without moving
            // any tile.
            OnlyTextVisualize();
        }
    }

    public void OnlyTextVisualize()
    {
        UserData.Instance.money.onMoneyChange(1, 0.01f);
        UserData.Instance.money.onMoneyChange(2, 0.01f);
    }

    /// <summary>
    /// Скрываем слой и кидаем партиклы в верхнее меню
    /// </summary>
    public IEnumerator DropEndCoroutine()
    {
        // If StartDrop never ran, _dropItems is null and only the final wait runs.
        if (_dropItems != null)
        {
            bool wasCrystals = false;
            int rewardIndex = 0;

            //наши крутые кристаллы

            GameObject crystalsTarget = _crystalsTarget;
            GameObject keysTarget = _keysTarget;
            foreach (DropItem d in _dropItems)
            {
                // Tiles with no count text or no CanvasGroup are skipped without advancing rewardIndex.
                if (d.TextCount == null)
                {
                    continue;
                }

                CanvasGroup grp = d.TextCount.GetComponent<CanvasGroup>();
                if (grp == null)
                {
                    continue;
                }

                grp.DOFade(0, 0.5f);

                // rewardIndex pairs this tile with _reward by position.
                if (_reward[rewardIndex].ID == MoneyType.Crystal && d.Data.GetCurrencyCount(MoneyType.Crystal) > 0)
                {
                    wasCrystals = true;
                    _crystalReward += d.Data.GetCurrencyCount(_reward[rewardIndex].ID);
                    // Pending pop-in tweens are killed before new tweens start on the same
                    // transform.
                    d.transform.DOKill();

                    // Targets not set through CrystalsTarget or KeysTarget are looked up by scene
                    // object name.
                    if (crystalsTarget == null)
                    {
                        crystalsTarget = GameObject.Find("one_diamond");
                    }

                    // The tile itself is destroyed by ProduceItemsCrtn after its particles are
                    // launched.
                    d.transform.DOScale(0.35f, 0.3f).OnComplete(() =>
                    {
                        MainBehavior.Instance.StartCoroutine(ProduceItemsCrtn(
                            d.transform.position, "Crystal",
                            crystalsTarget, d.gameObject, null,
                            _crystalReward, Price.Currency.Crystal));
                    });
                }

                else if (_reward[rewardIndex].ID == MoneyType.Paw && d.Data.GetCurrencyCount(MoneyType.Paw) > 0)
                {
                    d.transform.DOKill();
                    d.transform.DOScale(0.4f, 0.7f);
                    // Paw tiles fly to the object named Paw Ui Image and are destroyed on arrival;
                    // if it is missing, only the money-change call is made and the tile stays.
                    GameObject ppParticles = GameObject.Find("Paw Ui Image");
                    if (ppParticles != null)
                    {
                        d.transform.DOMove(ppParticles.transform.position, 0.7f).OnComplete(() =>
                        {
                            UserData.Instance.money.onMoneyChange(1, 0.01f);
                            UnityEngine.Object.Destroy(d.gameObject);
                        });
                    }
                    else
                    {
                        UserData.Instance.money.onMoneyChange(1, 0.01f);
                    }
                }
                else if (_reward[rewardIndex].ID == MoneyType.Key && d.Data.GetCurrencyCount(MoneyType.Key) > 0)
                {
                    _keysReward += d.Data.GetCurrencyCount(_reward[rewardIndex].ID);
                    d.transform.DOKill();

                    if (keysTarget == null)
                    {
                        keysTarget = GameObject.Find("one_key");
                    }

                    d.transform.DOScale(0.35f, 0.3f).OnComplete(() =>
                    {
                        MainBehavior.Instance.StartCoroutine(ProduceItemsCrtn(
                            d.transform.position, "Key",
                            keysTarget, d.gameObject, null,
                            _keysReward, Price.Currency.Key));
                    });
                }
                else
                {
                    //бафф
                    foreach (DropData.Data.DropDataBoost boost in d.Data.GetBoosts())
                    {
                        // Every boost in the tile's DropData repeats the same shrink and flight
                        // toward PlayButton; a tile with no boosts keeps its place unless it is a
                        // mesh object.
                        d.transform.DOKill();
                        d.transform.DOScale(0, 0.7f);
                        //иконка бафов объединена с иконкой паузы
                        GameObject buffIcon = GameObject.Find("PlayButton");
                        if (buffIcon != null)
                        {
                            d.transform.DOMove(buffIcon.transform.position, 0.7f).OnComplete(() =>
                            {
                                UnityEngine.Object.Destroy(d.gameObject);
                            });
                        }
                    }

                    // Mesh tiles are deactivated rather than destroyed once they shrink to zero.
                    if (d.IsMeshObject)
                    {
                        d.transform.DOKill();
                        d.transform.DOScale(0, 0.7f).OnComplete(() => { d.gameObject.SetActive(false); });
                    }
                }

                rewardIndex++;
            }

            // With crystals, the close callback comes from ProduceItemsCrtn when its particles
            // finish; otherwise it is called here after 0.7 s.
            if (!wasCrystals && _closeCallback != null)
            {
                yield return new WaitForSeconds(0.7f);
                _closeCallback();
            }
        }

        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Создаем лоадаут партиклов а котором кристалы прилетают
    /// в верхнее меню
    /// </summary>
    /// <param name="d">позиция с которой кристалы вылетают</param>
    /// <param name="crystalReward">сколько кристалов вылетит</param>
    private IEnumerator ProduceItemsCrtn(Vector3 d, string name, GameObject target, GameObject prevDrop,
        Action onFadein, int crystalReward, Price.Currency currency = Price.Currency.Crystal)
    {
        // Integer division sets the amount per particle: 30 gives step 2 and 15 particles, while 5
        // gives step 0, raised to 1, and five particles.
        int step = crystalReward / 12;
        if (step == 0)
        {
            step = 1;
        }

        int crystalEarned = 0;
        int colItemsFinished = 0;
        int itemsCol = 0;

        string prefabName = "CrystalImage";
        string boomName = "CrystalDropBoom";

        // Key rewards use the key image and burst effect; every other currency uses the crystal
        // ones.
        if (currency == Price.Currency.Key)
        {
            prefabName = "KeyImage";
            boomName = "KeyDropBoom";
        }

        while (crystalEarned < crystalReward)
        {
            itemsCol++;
            crystalEarned += step;
            // The last step is clamped to the reward to end the loop: with 25, crystalEarned runs
            // 2, 4, … 24, then 26 becomes 25, giving 13 particles.
            if (crystalEarned > crystalReward)
            {
                crystalEarned -= crystalEarned - crystalReward;
            }

            // Each particle is taken from the pool, placed under the BallisticsItems container and
            // given its start position, target and effect.
            BallisticGameObject bal = PFPoolManager.Instance.Spawn<BallisticGameObject>("BallisticGameObject");
            
            bal.transform.SetParent(_ballisticsContainer.transform, false);

            bal.containerUI = _containerUI;
            bal.prefabTarget = target;
            bal.templateName = name;
            bal.difStartPosVector = d;
            bal.haveEffect = true;
            bal.boomName = boomName;

            yield return new WaitForSeconds(0.1f);

            // Each finished particle credits one step; when the finished count equals the number
            // launched so far, onFadein and the close callback run.
            Action onFinish = () =>
            {
                UserData.Instance.money.onMoneyChangeOnce(step, (int) currency);
                colItemsFinished++;
                if (colItemsFinished == itemsCol)
                {
                    if (onFadein != null)
                    {
                        onFadein();
                    }

                    if (_closeCallback != null)
                    {
                        _closeCallback();
                    }
                }
            };
            bal.LaunchImage(onFinish, 0.5f, false, prefabName);
        }

        // The source tile is destroyed once all particles have been launched, while they may still
        // be in flight.
        UnityEngine.Object.Destroy(prevDrop);
    }
}
