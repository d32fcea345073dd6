using System;

/// <summary>
/// One text variant of a local notification.
/// </summary>
[Serializable]
public class Content
{
    public int uniqId;
    public string shortMessage;
    public string title;
    public string message;
}
