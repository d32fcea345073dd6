using UnityEngine;

namespace Garmerel.Log
{
    /// <summary>
    /// One log message as shown by a ConsoleItemView row.
    /// </summary>
    public class ConsoleItem
    {
        public string message;
        public string stackTrace;
        public LogType type;
    }
}
