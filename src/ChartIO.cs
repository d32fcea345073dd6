using System.Collections.Generic;

/// <summary>
/// One chart series of the bot results (BotResultsAnalyzer.GetIO*): x values and y values by
/// index, as ChartView.Load takes them.
/// </summary>
public class ChartIO
{
    public List<float> inputs;
    public List<float> outputs;
}
