/*
 * Library entry with no fields of its own and an empty Init.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SpecialGeneratorLibItem : BaseLibItem
{
    public override void Init()
    {

    }
}
