using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Optional object of the Load scene. After Load it keeps the latest log messages in MessageLog,
/// which the support screenshot attaches. Global: LoadScene and Main reach it with different
/// Garmerel.Log usings.
/// </summary>
public class DebugLogger : MonoBehaviour
{
    private const int MAX_MESSAGES = 500;

    public static List<string> MessageLog = new List<string>();

    private bool _isListening;

    public void Load()
    {
        if (_isListening)
            return;
        _isListening = true;

        Application.logMessageReceived += OnLogMessage;
    }

    private void OnLogMessage(string condition, string stackTrace, LogType type)
    {
        MessageLog.Add("[" + type + "] " + condition);
        if (MessageLog.Count > MAX_MESSAGES)
            MessageLog.RemoveAt(0);
    }

    private void OnDestroy()
    {
        if (_isListening)
            Application.logMessageReceived -= OnLogMessage;
    }
}
