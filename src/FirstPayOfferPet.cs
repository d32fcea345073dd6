/// <summary>
/// The pets of the first-pay offer, in the order the offer goes through them. Saved as int
/// (SaveData currentPet and nextPet) and stepped with ++, so the values stay 0 to 3 in this order.
/// </summary>
public enum FirstPayOfferPet
{
    Bird = 0,
    Kitty = 1,
    Puppy = 2,
    Rabbit = 3
}
