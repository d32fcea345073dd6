// Stand-in for the page-curl book asset's Paper and FlipMode (the page-curl rendering is not rebuilt).
using System;
using UnityEngine;

/// <summary>
/// One sheet of the book: its front side (a right page) and its back side (a left page once flipped).
/// </summary>
[Serializable]
public class Paper
{
    public GameObject Front;

    public GameObject Back;
}

/// <summary>
/// The direction a page is turned.
/// </summary>
public enum FlipMode
{
    RightToLeft,
    LeftToRight
}
