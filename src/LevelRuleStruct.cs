/*
 * Serializable pair of int level rules, targeting and luck, copied by value.
 */
using System;

[Serializable]
public struct LevelRuleStruct {
    public int targeting;
    public int luck;
}
