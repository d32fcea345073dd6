/*
 * Holds a fixed maximum time delta; the constructor does nothing.
 */
using UnityEngine;

public class EngineTimeManager
{
    public const int MAX_TIME_DELTA = 80;
    
    public EngineTimeManager()
    {

    }
}
