/*
 * Keeps, for each decor id, a map from style id to a StyleStatus stored as an int, plus a flag and
 * decor id for a style change in progress. CreateSave and GetDecorList flatten the nested maps
 * into DecorInfo arrays, and LoadFromSave and LoadFromSync rebuild them. GetStyle reports the
 * first style marked Placed, falling back to style 1. Merging into a decor that already exists
 * goes through UpdateStyle, which first demotes every Placed style to Purchased. LoadFromSync
 * writes statuses directly without demoting, and CheckDecorValidity collapses several Placed
 * styles down to one.
 */
using System.Collections.Generic;
using Garmerel.Server;

public class UserDecorData
{
    /// <summary>
    /// These values are what the inner maps hold as ints, and GetStatus casts them back.
    /// </summary>
    public enum StyleStatus
    {
        Placed = 0,
        Purchased = 1,
        AvailableForPurchase = 2,
        None = 3
    }

    /// <summary>
    /// The outer key is the decor id and the inner map goes from style id to status; having a key
    /// here is what IsEnabled and CheckHasDecor test.
    /// </summary>
    private readonly Dictionary<int, Dictionary<int, int>> _decorWithStyles = new Dictionary<int, Dictionary<int, int>>();

    /// <summary>
    /// Both change fields are saved and loaded with the styles, and DecorChangeIsActive needs the
    /// flag set and the id above zero.
    /// </summary>
    private bool _changeInProcess;
    private int _decorInChangeProcess;

    /// <summary>
    /// These are style ids, and Default is the value GetStyle falls back to.
    /// </summary>
    public enum StyleType
    {
        Default = 1,
        France = 2,
        Japan = 3
    }

    public DecorSaveData CreateSave()
    {
        var decorList = new List<DecorSaveData.DecorInfo>();
        foreach (var st in _decorWithStyles)
        {
            var styleList = new List<DecorSaveData.DecorInfo.StyleInfo>();
            foreach (var sts in st.Value)
                styleList.Add(new DecorSaveData.DecorInfo.StyleInfo
                    {styleId = sts.Key, styleStatus = sts.Value});
            decorList.Add(new DecorSaveData.DecorInfo {decorId = st.Key, style = styleList.ToArray()});
        }

        return new DecorSaveData
        {
            decorList = decorList.ToArray(),
            changeInProcess = _changeInProcess,
            decorInChangeProcess = _decorInChangeProcess
        };
    }

    public void LoadFromSave(DecorSaveData list)
    {
        // With no decor list, the change-in-process state is not loaded either.
        if (list.decorList == null) return;

        _changeInProcess = list.changeInProcess;
        _decorInChangeProcess = list.decorInChangeProcess;

        foreach (var info in list.decorList)
        {
            Dictionary<int, int> styleDictionary = new Dictionary<int, int>();
            // Dictionary.Add throws if one entry lists the same style id twice.
            foreach(var style in info.style)
            {
                styleDictionary.Add(style.styleId, style.styleStatus);
            }

            // A decor not yet held keeps this new map; a known decor gets each style merged
            // through UpdateStyle.
            TryAdd(info.decorId, styleDictionary);
        }
    }

    /// <summary>
    /// For a known decor, each synced style's status is overwritten or added as given. Other styles
    /// stay as they are, so two styles can end up Placed.
    /// </summary>
    public void LoadFromSync(DecorSaveData.DecorInfo[] decors)
    {
        if (decors == null) return;
        if (decors.Length == 0) return;

        foreach (var info in decors)
        {
            if (_decorWithStyles.ContainsKey(info.decorId))
            {
                foreach (var style in info.style)
                {
                    if (!_decorWithStyles[info.decorId].ContainsKey(style.styleId))
                    {
                        _decorWithStyles[info.decorId].Add(style.styleId, style.styleStatus);
                    }
                    else
                    {
                        _decorWithStyles[info.decorId][style.styleId] = style.styleStatus;
                    }
                }
            }
            else
            {
                Dictionary<int, int> styleDictionary = new Dictionary<int, int>();
                foreach(var style in info.style)
                {
                    styleDictionary.Add(style.styleId, style.styleStatus);
                }

                _decorWithStyles.Add(info.decorId, styleDictionary);
            }
        }
    }

    /// <summary>
    /// A new decor stores the caller's map object itself. For a known decor, the styles are merged
    /// in enumeration order and each update demotes Placed first. Example: merging {2:Placed,
    /// 3:Purchased} into {1:Placed} leaves 1, 2 and 3 all Purchased.
    /// </summary>
    private void TryAdd(int decorId, Dictionary<int, int> style)
    {
        if (!_decorWithStyles.ContainsKey(decorId))
            _decorWithStyles.Add(decorId, style);
        else
        {
            foreach (KeyValuePair<int, int> kvp in style)
                UpdateStyle(decorId, kvp.Key, kvp.Value);
        }
    }

    public bool IsEnabled(int id)
    {
        return _decorWithStyles.ContainsKey(id);
    }

    public void Add(int decorId, Dictionary<int, int> style)
    {
        TryAdd(decorId, style);
    }

    /// <summary>
    /// Persists all user data and then asks for a sync.
    /// </summary>
    public void Save()
    {
        UserData.Instance.Save();
        RequestSync.Default(null);
    }

    /// <summary>
    /// Returns the live map, so changes made by the caller alter this state.
    /// </summary>
    public Dictionary<int, Dictionary<int, int>> GetAllEnabled()
    {
        return _decorWithStyles;
    }

    public void Clear()
    {
        _decorWithStyles.Clear();
    }

    /// <summary>
    /// Returns the first Placed style in enumeration order. Example: {2:Purchased, 3:Placed} gives
    /// 3, while an unknown decor or no Placed style gives 1.
    /// </summary>
    public int GetStyle(int decorId)
    {
        if (!_decorWithStyles.ContainsKey(decorId)) return (int) StyleType.Default;

        foreach (KeyValuePair<int, int> kvp in _decorWithStyles[decorId])
        {
            if (kvp.Value == (int) StyleStatus.Placed)
                return kvp.Key;
        }

        return (int) StyleType.Default;
    }

    /// <summary>
    /// An unknown decor gives None, while a known decor without this style gives
    /// AvailableForPurchase.
    /// </summary>
    public StyleStatus GetStatus(int decorId, int style)
    {
        if (!_decorWithStyles.ContainsKey(decorId)) return StyleStatus.None;

        if (!_decorWithStyles[decorId].ContainsKey(style)) return StyleStatus.AvailableForPurchase;

        return (StyleStatus) _decorWithStyles[decorId][style];
    }

    private void UpdateStyle(int decorId, int style, int status)
    {
        // Demoting first means that if status is Placed, this style is the only Placed one
        // afterwards.
        FixDecorStatuses(decorId);

        if (_decorWithStyles[decorId].ContainsKey(style))
        {
            _decorWithStyles[decorId][style] = status;
        }
        else
        {
            _decorWithStyles[decorId].Add(style, status);
        }
    }

    private void FixDecorStatuses(int decorId)
    {
        // The keys are copied so that values can be changed without enumerating the dictionary
        // being modified.
        var listForUpdate = new List<int>(_decorWithStyles[decorId].Keys);
        foreach (var available in listForUpdate)
        {
            if (_decorWithStyles[decorId][available] == (int)StyleStatus.Placed)
                _decorWithStyles[decorId][available] = (int)StyleStatus.Purchased;
        }
    }

    /// <summary>
    /// The decor must be present, because the indexer throws otherwise. When more than one style is
    /// Placed, only the one GetStyle returns stays Placed. Example: {1:Placed, 2:Placed} sets 2 to
    /// Purchased.
    /// </summary>
    public void CheckDecorValidity(int decorId)
    {
        var toChange = new List<int>();
        foreach (KeyValuePair<int, int> style in _decorWithStyles[decorId])
        {
            if(style.Value == (int)StyleStatus.Placed)
                toChange.Add(style.Key);
        }

        if(toChange.Count > 1)
        {
            foreach(var val in toChange)
            {
                if(GetStyle(decorId) != val)
                    _decorWithStyles[decorId][val] = (int)StyleStatus.Purchased;
            }
        }
    }

    public bool DecorChangeIsActive()
    {
        return _changeInProcess && _decorInChangeProcess > 0;
    }

    /// <summary>
    /// Saves user data right away, but does not request the sync that Save does.
    /// </summary>
    public void UpdateDecorChangeStatus(bool changeInProcess, int decorInChangeProcess)
    {
        _changeInProcess = changeInProcess;
        _decorInChangeProcess = decorInChangeProcess;
        UserData.Instance.Save();
    }

    /// <summary>
    /// Flattens the maps the same way as CreateSave, without the change-in-process state.
    /// </summary>
    public List<DecorSaveData.DecorInfo> GetDecorList()
    {
        var decorList = new List<DecorSaveData.DecorInfo>();
        foreach (var st in _decorWithStyles)
        {
            var styleList = new List<DecorSaveData.DecorInfo.StyleInfo>();
            foreach (var sts in st.Value)
                styleList.Add(new DecorSaveData.DecorInfo.StyleInfo
                    {styleId = sts.Key, styleStatus = sts.Value});
            decorList.Add(new DecorSaveData.DecorInfo {decorId = st.Key, style = styleList.ToArray()});
        }

        return decorList;
    }

    public int GetDecorInChangeProcess()
    {
        return _decorInChangeProcess;
    }

    public bool CheckHasDecor(int decorId)
    {
        return _decorWithStyles.ContainsKey(decorId);
    }
}
