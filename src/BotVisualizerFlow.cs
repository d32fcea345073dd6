/// <summary>
/// The bot run chosen when the analytics are visualized (BotAnalyticFlow with visualize on). It
/// plays like BotGameMainFlow; a BotVisualizerLevelScreen in the scene shows the luck checkpoints
/// as they are reached.
/// </summary>
public class BotVisualizerFlow : BotGameMainFlow
{
    public static new readonly BotVisualizerFlow Instance = new BotVisualizerFlow();
}
