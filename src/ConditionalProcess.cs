/*
 * Runs a set of IAsyncProcess items as one process and starts each item only after every item it
 * depends on is done. Items can be processes, plain functions, functions that signal their own
 * completion, or factories, and AddDependencies links them by name. Execute starts all ready
 * items. Each item's completion runs OnItemDone, which starts newly unblocked items; once all
 * items are done, the caller's callback is scheduled through AsyncCallManager. Progress is the
 * weighted mean of the items' progress.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public sealed class ConditionalProcess : IAsyncProcess
{
    /// <summary>
    /// Only named items are stored here, so only they can be dependency targets or appear in
    /// UnfinishedItemNames.
    /// </summary>
    private readonly Dictionary<string, ConditionalProcessItem> _itemsByName;
    private readonly List<ConditionalProcessItem> _items;
    private int _itemCount;
    private int _executedItemCount;
    private int _doneItemCount;

    private Action<object[]> _callback;
    private object[] _callbackParams;

    private CallTask _fireCallbackTask;

    private bool _executionDone;
    private bool _syncMode;
    private bool _syncChildren;
    private static readonly Action AsyncFuncDoneArgDummy = () => {};

    public ConditionalProcess()
    {
        _itemsByName = new Dictionary<string, ConditionalProcessItem>();
        _items = new List<ConditionalProcessItem>();
    }

    public void AddProcess(IAsyncProcess process, string name = null, int weight = 1)
    {
        if (name != null && _itemsByName.ContainsKey(name))
        {
            throw new Exception("name '" + name + "' is already used!");
        }
        var item = new ConditionalProcessItem(process, name, weight);
        _items.Add(item);
        if (name != null)
        {
            _itemsByName[name] = item;
        }
    }

    public void AddFunc(Action<object[]> func, string name = null , object[] param = null, int weight = 1)
    {
        AddProcess(new FuncProcess(func, param), name, weight);
    }

    public void AddAsyncFunc(Action<object[]> func, string name = null, object[] param = null, int weight = 100, Func<float> getProgressFunc = null, Action killFunc = null)
    {
        var process = new AsyncFuncProcess(func, getProgressFunc, killFunc);
        if (param == null) {
            // With no params, the function gets one argument: the completion action it must call
            // when finished.
            param = new object[] {(Action)process.OnFuncDone};
        }
        else {
            for (var i = param.Length - 1; i >= 0; i--) {
                // Each slot holding the placeholder from OnAsyncFuncDone() is replaced, so new
                // object[] { 5, cp.OnAsyncFuncDone() } becomes { 5, done action }.
                if (AsyncFuncDoneArgDummy.Equals(param[i])) {
                    param[i] = (Action)process.OnFuncDone;
                }
            }
        }
        process.LoadParams(param);
        AddProcess(process, name, weight);
    }

    public Action OnAsyncFuncDone()
    {
        return AsyncFuncDoneArgDummy;
    }

    public void AddDelayedProcess(Func<object[], IAsyncProcess> subprocessFactoryMethod, object[] subprocessFactoryMethodParams = null, string name = null, int weight = 1)
    {
        AddProcess(new DelayedProcess(subprocessFactoryMethod, subprocessFactoryMethodParams), name, weight);
    }

    /// <summary>
    /// The target lookup comes before the empty check, so an unknown target name throws even when
    /// there is nothing to add. Names are stored as keys, so repeating a name has no extra effect.
    /// </summary>
    public void AddDependencies(string targetName, string[] requiredNames)
    {
        Dictionary<string, bool> requiredNamesDict = GetRequiredNamesDict(targetName);
        if (requiredNames == null || requiredNames.Length == 0)
        {
            return;
        }
        int i = requiredNames.Length;
        while (--i > -1)
        {
            string requiredName = requiredNames[i];
            if (requiredName != null)
            {
                requiredNamesDict[requiredName] = true;
            }
        }
    }

    /// <summary>
    /// Names that are not present are ignored by Dictionary.Remove.
    /// </summary>
    public void RemoveDependencies(string targetName, string[] requiredNames)
    {
        Dictionary<string, bool> requiredNamesDict = GetRequiredNamesDict(targetName);
        if (requiredNames == null || requiredNames.Length == 0)
        {
            return;
        }
        int i = requiredNames.Length;
        while (--i > -1)
        {
            string requiredName = requiredNames[i];
            if (requiredName != null)
            {
                requiredNamesDict.Remove(requiredName);
            }
        }
    }

    private Dictionary<string, bool> GetRequiredNamesDict(string targetItemName)
    {
        ConditionalProcessItem targetItem = _itemsByName[targetItemName];
        if (targetItem == null)
        {
            throw new Exception("item not found by name: " + targetItemName);
        }
        return targetItem.requiredNames;
    }

    /// <summary>
    /// With no items, the done count already equals the item count, so the callback is scheduled at
    /// once unless it is skipped or null. The return value is true only when everything finished
    /// synchronously and no callback task is pending.
    /// </summary>
    public bool Execute(Action<object[]> callback = null, bool skipCallbackIfInstant = false, bool syncMode = false, bool syncChildren = false, params object[] callbackParams)
    {
        if (Debug.isDebugBuild)
        {
            CheckDependencies();
        }
        
        _syncChildren = syncChildren;
        _itemCount = _items.Count;
        ProcessItems();
        if (_doneItemCount < _itemCount)
        {
            _callback = callback;
            _callbackParams = callbackParams;
            _syncMode = syncMode;
        }
        else if (!skipCallbackIfInstant && (callback != null))
        {
            _callback = callback;
            _callbackParams = callbackParams;
            _fireCallbackTask = AsyncCallManager.Instance.AddTask(FireCallback, syncMode);
        }
        _executionDone = true;
        return _doneItemCount == _itemCount && _fireCallbackTask == null;
    }

    /// <summary>
    /// Dependency validation runs only in development builds.
    /// </summary>
    private void CheckDependencies()
    {
        if (Debug.isDebugBuild)
        {
            CheckRequiredNames();
            CheckCyclicDependencies();
        }
    }

    private void CheckRequiredNames()
    {
        if (Debug.isDebugBuild) {
            foreach (ConditionalProcessItem item in _items)
            {

					foreach (KeyValuePair<string,bool> pair in item.requiredNames) {

						if (_itemsByName[pair.Key] == null)
						{
							throw new Exception("ConditionalProcess error! Can't find item by name: " + pair);
						}
					}
            }
        }
    }

    /// <summary>
    /// Topological check: each pass marks one named item whose requirements are all marked. If
    /// unmarked items remain but none is ready, a cycle exists; for example, A needs B and B needs
    /// A, so neither gets marked and the exception is thrown.
    /// </summary>
    private void CheckCyclicDependencies()
    {
        if (Debug.isDebugBuild)
        {
            var prevTaskDict = new Dictionary<string, bool>();

            while (true)
            {

                string currentName = null;
                bool allProcessed = true;
                // find first non-processed task
					
                foreach (var pair in _itemsByName) {
						
						if (prevTaskDict.ContainsKey(pair.Key)) {
							continue;
						}
					

                    allProcessed = false;
                    currentName = pair.Key;

                    // check required names
                    foreach (KeyValuePair<string, bool> pair2 in _itemsByName[pair.Key].requiredNames) {
                        if (!prevTaskDict.ContainsKey(pair2.Key))
                        {
                            // required process is not processed yet
                            currentName = null;
                            break;
                        }
                    }
                    if (currentName != null)
                    {
                        prevTaskDict[currentName] = true;
                        break;
                    }
                }

                if (allProcessed)
                {
                    break;
                }
                if (currentName == null)
                {
                    throw new Exception("ConditionalProcess error! Cyclic dependency found!");
                }
            }
        }
    }

    /// <summary>
    /// Passes repeat while the last pass had an item finish synchronously, because that can unblock
    /// items earlier in the list. Example: with [B needs A, A], pass one skips B and finishes A,
    /// and pass two starts B. Items that finish later re-enter through OnItemDone.
    /// </summary>
    private void ProcessItems()
    {
        var executedOnLastPass = true;
        while (_executedItemCount < _itemCount && executedOnLastPass)
        {
            executedOnLastPass = false;
            foreach (ConditionalProcessItem item in _items)
            {
                if (item.isExecuted || !TestCanExecuteItem(item))
                    continue;
                
                item.isExecuted = true;
                _executedItemCount++;
                // The item travels as the callback parameter so OnItemDone can identify it.
                // skipCallbackIfInstant is true, so an item that finishes at once is counted only
                // here and not again in OnItemDone.
                if (item.process.Execute(OnItemDone, true, _syncChildren, _syncChildren, item))
                {
                    item.isDone = true;
                    _doneItemCount++;
                    executedOnLastPass = true;
                }
            }
        }
    }

    private bool TestCanExecuteItem(ConditionalProcessItem targetItem)
    {
        foreach (KeyValuePair<string, bool> pair in targetItem.requiredNames)
        {
            ConditionalProcessItem requiredItem = _itemsByName[pair.Key];
            if (!requiredItem.isDone)
            {
                return false;
            }
        }
        return true;
    }

    private void OnItemDone(params object[] param)
    {
        var doneItem = (ConditionalProcessItem)param[0];
        doneItem.isDone = true;
        _doneItemCount++;
        // This can run inside Execute's own pass; _executionDone is then still false, so Execute
        // decides about the callback.
        if (_executedItemCount < _itemCount)
        {
            ProcessItems();
        }
        if (_doneItemCount == _itemCount && _executionDone && _callback != null)
        {
            _fireCallbackTask = AsyncCallManager.Instance.AddTask(FireCallback, _syncMode);
        }
    }

    private void FireCallback()
    {
        _fireCallbackTask = null;
        _callback(_callbackParams);
    }

    /// <summary>
    /// Kills every item and clears the list and count, so GetProgress afterwards returns 1 if
    /// Execute had run and 0 otherwise.
    /// </summary>
    public void Kill()
    {
        if (_fireCallbackTask != null)
        {
            AsyncCallManager.Instance.RemoveTask(_fireCallbackTask);
            _fireCallbackTask = null;
        }
        foreach (ConditionalProcessItem item in _items)
        {
            item.process.Kill();
        }
        _items.Clear();
        _itemCount = 0;
        _callback = null;
    }
    
    /// <summary>
    /// Example: an item of weight 1 at progress 1 and one of weight 100 at 0.5 give (1 + 50) / 101,
    /// about 0.505. AddAsyncFunc defaults to weight 100 and the other adders to 1.
    /// </summary>
    public float GetProgress()
    {
        if (_itemCount <= 0)
        {
            return _executionDone? 1f: 0f;
        }

        float progressSum = 0f;
        int weigthSum = 0;
        foreach (ConditionalProcessItem item in _items)
        {
            progressSum += item.process.GetProgress() * item.weight;
            weigthSum += item.weight;
        }
        return weigthSum == 0? 0f: (progressSum / weigthSum);
    }

    public List<string> UnfinishedItemNames
    {
        get
        {
            var names = new List<string>();
             foreach (var key in _itemsByName.Keys)
             {
                 if (_itemsByName[key].isDone == false)
                 {
                     names.Add(key);
                 }
             }
            return names;
        }
    }

    /// <summary>
    /// Unlike UnfinishedItemNames, this also counts unnamed items.
    /// </summary>
    public int GetUnfinishedItemsCount()
    {
        int ret = 0;

        foreach (ConditionalProcessItem item in _items)
        {
            if (!item.isDone)
            {
                ret += 1;
            }
        }

        return ret;
    }
}
