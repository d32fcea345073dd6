/// <summary>
/// Currency ids of the player's money (UserMoneyData), the same as Price.Currency: paws 1,
/// crystals 2, keys 3. Hard money is the crystals; Pets is the paws that buy the pets' quests.
/// </summary>
public static class MoneyType
{
    public const int Paw = 1;
    public const int Crystal = 2;
    public const int Key = 3;

    public const int Hard = Crystal;
    public const int Pets = Paw;
}
