/*
 * Abstract base for library entries: numeric id, title, and an Init step each subclass must
 * supply.
 */
using System;
[Serializable]
public abstract class BaseLibItem
{
    public int id;
    public string title;


    public abstract void Init();
}
