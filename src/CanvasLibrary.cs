/// <summary>
/// Singleton holding one CanvasLibraryItem, replaced each time Init is called.
/// </summary>
public class CanvasLibrary
{
    public static readonly CanvasLibrary Instance = new CanvasLibrary();
    public CanvasLibraryItem canvas;

    public void Init(CanvasLibraryItem lib)
    {
        canvas = lib;
    }

    public void Clear()
    {
    }
}
