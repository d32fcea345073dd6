/*
 * Per-item state for ConditionalProcess: the wrapped process, its weight, the names it waits on
 * (only the keys matter), and started and finished flags.
 */
using System.Collections.Generic;

public sealed class ConditionalProcessItem
{
    public string name;
    public IAsyncProcess process;
    public Dictionary<string, bool> requiredNames = new Dictionary<string, bool>();
    public bool isExecuted;
    public bool isDone;
    public int weight;

    public ConditionalProcessItem(IAsyncProcess process, string name, int weight)
    {
        this.process = process;
        this.name = name;
        this.weight = weight;
    }
}
