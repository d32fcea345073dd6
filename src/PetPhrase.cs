using System;

/// <summary>
///  Фраза питомца.
/// </summary>
[Serializable]
public struct PetPhrase {
    /// <summary>
    /// phraseTrigger is an int, not an enum, so any integer deserializes without a range check.
    /// </summary>
    public int phraseTrigger;
    public string[] texts;
}
