/// <summary>
/// Pet ids (PetLibrary), as PetController.EPetID.
/// </summary>
public enum PetType
{
    Cat = PetLibrary.CAT,
    Dog = PetLibrary.DOG,
    Rabbit = PetLibrary.RABBIT,
    Hamster = (int)PetController.EPetID.Hamster
}
