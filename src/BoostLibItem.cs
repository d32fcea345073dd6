/*
 * Boost entry; IsStartBoost is true only when the private type equals 1, the value
 * BoostLibrary.START_TYPE holds.
 */
using System;
[Serializable]
public class BoostLibItem : BaseLibItem
{
    [UnityEngine.SerializeField] private int type;
    public string description;
    public Properties[] properties;

    public override void Init()
    {
    }

    public bool IsStartBoost => type == 1;

    [Serializable]
    public struct Properties
    {
        public int value;
    }
}
