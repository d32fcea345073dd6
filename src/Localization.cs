/// <summary>
/// Singleton that holds the LocaleLibrary given to Init, with an enum of six languages; Clear
/// changes nothing.
/// </summary>
public class Localization
{
    public LocaleLibrary locale;

    public static readonly Localization Instance = new Localization();

    public enum Languages
    {   
        Ru,
        En,
        De,
        Fr,
        It,
        Es,
    }

    public void Init(LocaleLibrary lib)
    {
        this.locale = lib;
    }

    public void Clear()
    {
    }
}
