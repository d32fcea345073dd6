/*
 * Serializable restriction given as an int type code and count.
 */
using System;


[Serializable]
public struct Restriction {
    public int type;
    public int count;
}
