using System;

/// <summary>
/// The catalogue's canvas block. Nothing of it is read on the client.
/// </summary>
[Serializable]
public class CanvasLibraryItem
{
}
