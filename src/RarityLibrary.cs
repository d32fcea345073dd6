/*
 * Creates one RarityLibrary lazily on the first read of Instance.
 */
using UnityEngine;

public class RarityLibrary : BaseLibrary
{

    private static RarityLibrary _instance;
    public static RarityLibrary Instance
    {
        get { return _instance ?? (_instance = new RarityLibrary()); }
    }
}
