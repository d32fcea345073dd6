/*
 * Boost id and count with an integer weight exposed as a float through IElementWithWeight.
 */
using System;
using ZalmeNex;
[Serializable]
public class BoostData : IElementWithWeight
{
    public int id;
    public int count;
    public int weight;

    public float Weight => weight;
}
