/*
 * Keeps statistics log entries in memory and in a JSON file under the persistent data path, and
 * sends them to the server in batches. Init must run first to set the file path and the table.
 * TrySend merges the file into memory and starts Send, which sends up to 100 entries at a time and
 * calls itself after each success until nothing is left. On a send error, the unsent batch and the
 * memory table are written back to the file. Reading the file empties it, so entries live in one
 * place at a time.
 */
using ZalmeNex;
using Garmerel.Server;
using static Garmerel.Server.Request;
using System;
using System.IO;
using UnityEngine;

public class LogManager
{
    /// <summary>
    /// Single shared instance; Table returns null until Init creates the table.
    /// </summary>
    public static readonly LogManager Instance = new LogManager();

    private LogTable _logTable;
    private string _path = String.Empty;

    public void Init()
    {
        _path = Application.persistentDataPath + "/LogTable.bin";
        _logTable = new LogTable();
    }

    /// <summary>
    /// After a successful write the in-memory table is reset, since its entries now live in the
    /// file. Any exception is swallowed and leaves the table as it was.
    /// </summary>
    public void WriteToFile()
    {
        try
        {
            if (!File.Exists(_path))
            {
                Debug.Log(_path);
                var res = File.Create(_path);
                res.Close();
            }
            // WriteAllText replaces the whole file, so the file holds only this table.
            File.WriteAllText(_path, JsonUtility.ToJson(_logTable));
            _logTable = new LogTable();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Loads the saved table and then empties the file, so the caller now holds those entries. A
    /// read or parse failure also empties the file. A missing file or a null parse result gives an
    /// empty table.
    /// </summary>
    private LogTable ReadFromFile()
    {
        LogTable res = new LogTable();
        try
        {
            if (File.Exists(_path))
            {
                res = JsonUtility.FromJson<LogTable>(File.ReadAllText(_path));
                CleanupFile();
            }
        }
        catch
        {
            CleanupFile();
        }

        if (res == null) res = new LogTable();

        return res;
    }

    /// <summary>
    /// Writes an empty table rather than deleting the file, so the file keeps valid JSON.
    /// </summary>
    private void CleanupFile()
    {
        try
        {
            if (File.Exists(_path))
                File.WriteAllText(_path, JsonUtility.ToJson(new LogTable()));
        }
        catch
        {
            /*Nothing to do*/
        }
    }

    /// <summary>
    /// Merges the file's entries into memory before sending, so entries saved after an earlier
    /// failure go out too.
    /// </summary>
    public void TrySend()
    {
        _logTable = SumLog(_logTable, ReadFromFile());
        Send();
    }

    private void Send()
    {
        if (_logTable == null)
            _logTable = new LogTable();

        // Takes up to 100 entries out of the table. An empty batch means everything is sent, so
        // the file is emptied and the chain ends.
        LogTable t = GetFirstItems(_logTable);
        if (t.IsEmpty())
        {
            CleanupFile();
            return;
        }

        try
        {
            // The callback runs later. On success it calls Send again for the next batch, so a
            // large table goes out as a chain of requests of at most 100 entries each.
            RequestStat.Log(t, (status, response) =>
            {
                if (status == ResponseStatus.Error)
                {
                    // On error, the file (which may hold newer writes) and the failed batch are
                    // merged into memory, saved, and memory is reset, so a later TrySend retries
                    // them.
                    _logTable = SumLog(_logTable, ReadFromFile());
                    _logTable = SumLog(_logTable, t);
                    WriteToFile();
                    _logTable = new LogTable();
                    return;
                }
                else Send();
            });
        }
        catch
        {
            // A synchronous failure saves what remains in memory to the file and resets the table.
            WriteToFile();
            _logTable = new LogTable();
        }
    }

    /// <summary>
    /// Replaces the in-memory table with the file's contents, which empties the file.
    /// </summary>
    public void SetTableFromFile()
    {
        _logTable = ReadFromFile();
    }

    public LogTable Table
    {
        get
        {
            return _logTable;
        }
    }

    /// <summary>
    /// Appends every list of second onto first and returns first itself, so first is changed in
    /// place. When either argument is null it logs a warning for each null one and returns null.
    /// </summary>
    private LogTable SumLog(LogTable first, LogTable second)
    {
        if (first == null || second == null)
        {
            if (first == null)
                Debug.LogWarning("LogManager.SumLog(): first LogTable null");

            if (second == null)
                Debug.LogWarning("LogManager.SumLog(): second LogTable null");

            return null;
        }

        LogTable res = first;

        foreach (LogTable.SessionLogTable item in second.sessions) res.sessions.Add(item);
        foreach (LogTable.ActionLogTable item in second.boostBuy) res.boostBuy.Add(item);
        foreach (LogTable.ActionLogTable item in second.boostSpend) res.boostSpend.Add(item);
        foreach (LogTable.ActionLogTable item in second.virality) res.virality.Add(item);
        foreach (LogTable.ActionLogTable item in second.buff) res.buff.Add(item);
        foreach (LogTable.ActionLogTable item in second.level) res.level.Add(item);
        foreach (LogTable.ActionLogTable item in second.eventLevel) res.eventLevel.Add(item);
        foreach (LogTable.ActionLogTable item in second.autoEventLevel) res.autoEventLevel.Add(item);
        foreach (LogTable.ActionLogTable item in second.superLevel) res.superLevel.Add(item);
        foreach (LogTable.ActionLogTable item in second.clickEventButton) res.clickEventButton.Add(item);
        foreach (LogTable.ActionLogTable item in second.clickSuperEventButton) res.clickSuperEventButton.Add(item);
        foreach (LogTable.ActionLogTable item in second.daily) res.daily.Add(item);
        foreach (LogTable.ActionLogTable item in second.chest) res.chest.Add(item);
        foreach (LogTable.ActionLogTable item in second.quest) res.quest.Add(item);
        foreach (LogTable.ActionLogTable item in second.tutorial) res.tutorial.Add(item);
        foreach (LogTable.ActionLogTable item in second.freeBoostBuy) res.freeBoostBuy.Add(item);
        foreach (LogTable.ActionLogTable item in second.freeBoostSpend) res.freeBoostSpend.Add(item);
        foreach (LogTable.ActionLogTable item in second.interaction) res.interaction.Add(item);
        foreach (LogTable.ActionLogTable item in second.feed) res.feed.Add(item);
        foreach (LogTable.ActionLogTable item in second.notifications) res.notifications.Add(item);
        foreach (LogTable.ActionLogTable item in second.popup) res.popup.Add(item);
        foreach (LogTable.ActionLogTable item in second.achievement) res.achievement.Add(item);
        foreach (LogTable.ActionLogTable item in second.authorize) res.authorize.Add(item);
        foreach (LogTable.PaymentLogTable item in second.payments) res.payments.Add(item);
        foreach (LogTable.ActionLogTable item in second.petRename) res.petRename.Add(item);
        foreach (LogTable.ActionLogTable item in second.decor) res.decor.Add(item);
        foreach (LogTable.ActionLogTable item in second.pig) res.pig.Add(item);
        foreach (LogTable.ActionLogTable item in second.skinChest) res.skinChest.Add(item);
        foreach (LogTable.ActionLogTable item in second.skin) res.skin.Add(item);
        foreach (LogTable.ActionLogTable item in second.advertisment) res.advertisment.Add(item);
        return res;
    }

    /// <summary>
    /// counter is shared by all the loops, so the batch holds at most 100 entries in total, taken
    /// category by category in this fixed order. Example: 70 sessions and 50 boostBuy entries give
    /// a batch of 70 sessions and 30 boostBuy, leaving 20 boostBuy in t for the next call.
    /// </summary>
    private LogTable GetFirstItems(LogTable t)
    {
        int counter = 0;
        LogTable res = new LogTable();

        for (; counter < 100 && t.sessions.Count > 0; ++counter) res.sessions.Add(t.sessions.Pop());
        for (; counter < 100 && t.boostBuy.Count > 0; ++counter) res.boostBuy.Add(t.boostBuy.Pop());
        for (; counter < 100 && t.boostSpend.Count > 0; ++counter) res.boostSpend.Add(t.boostSpend.Pop());
        for (; counter < 100 && t.virality.Count > 0; ++counter) res.virality.Add(t.virality.Pop());
        for (; counter < 100 && t.buff.Count > 0; ++counter) res.buff.Add(t.buff.Pop());
        for (; counter < 100 && t.level.Count > 0; ++counter) res.level.Add(t.level.Pop());
        for (; counter < 100 && t.eventLevel.Count > 0; ++counter) res.eventLevel.Add(t.eventLevel.Pop());
        for (; counter < 100 && t.autoEventLevel.Count > 0; ++counter) res.autoEventLevel.Add(t.autoEventLevel.Pop());
        for (; counter < 100 && t.superLevel.Count > 0; ++counter) res.superLevel.Add(t.superLevel.Pop());
        for (; counter < 100 && t.clickEventButton.Count > 0; ++counter) res.clickEventButton.Add(t.clickEventButton.Pop());
        for (; counter < 100 && t.clickSuperEventButton.Count > 0; ++counter) res.clickSuperEventButton.Add(t.clickSuperEventButton.Pop());
        for (; counter < 100 && t.daily.Count > 0; ++counter) res.daily.Add(t.daily.Pop());
        for (; counter < 100 && t.chest.Count > 0; ++counter) res.chest.Add(t.chest.Pop());
        for (; counter < 100 && t.quest.Count > 0; ++counter) res.quest.Add(t.quest.Pop());
        for (; counter < 100 && t.tutorial.Count > 0; ++counter) res.tutorial.Add(t.tutorial.Pop());
        for (; counter < 100 && t.freeBoostBuy.Count > 0; ++counter) res.freeBoostBuy.Add(t.freeBoostBuy.Pop());
        for (; counter < 100 && t.freeBoostSpend.Count > 0; ++counter) res.freeBoostSpend.Add(t.freeBoostSpend.Pop());
        for (; counter < 100 && t.interaction.Count > 0; ++counter) res.interaction.Add(t.interaction.Pop());
        for (; counter < 100 && t.feed.Count > 0; ++counter) res.feed.Add(t.feed.Pop());
        for (; counter < 100 && t.notifications.Count > 0; ++counter) res.notifications.Add(t.notifications.Pop());
        for (; counter < 100 && t.popup.Count > 0; ++counter) res.popup.Add(t.popup.Pop());
        for (; counter < 100 && t.achievement.Count > 0; ++counter) res.achievement.Add(t.achievement.Pop());
        for (; counter < 100 && t.authorize.Count > 0; ++counter) res.authorize.Add(t.authorize.Pop());
        for (; counter < 100 && t.payments.Count > 0; ++counter) res.payments.Add(t.payments.Pop());
        for (; counter < 100 && t.petRename.Count > 0; ++counter) res.petRename.Add(t.petRename.Pop());
        for (; counter < 100 && t.decor.Count > 0; ++counter) res.decor.Add(t.decor.Pop());
        for (; counter < 100 && t.pig.Count > 0; ++counter) res.pig.Add(t.pig.Pop());
        for (; counter < 100 && t.skinChest.Count > 0; ++counter) res.skinChest.Add(t.skinChest.Pop());
        for (; counter < 100 && t.skin.Count > 0; ++counter) res.skin.Add(t.skin.Pop());
        for (; counter < 100 && t.advertisment.Count > 0; ++counter) res.advertisment.Add(t.advertisment.Pop());

        return res;
    }
}
