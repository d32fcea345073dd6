// The start: does the engine's part for the game's first scene ("Load") and runs frames.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
