using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen of the bot visualizer. While it is in the scene, LuckManager reports the luck
/// checkpoint reached and its win rate to it.
/// </summary>
public class BotVisualizerLevelScreen : MonoBehaviour
{
    public static BotVisualizerLevelScreen Instance { get; private set; }

    [SerializeField] private Text _checkpointText;
    [SerializeField] private Text _luckText;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// The completion checkpoint (0 to 1) the level has reached.
    /// </summary>
    public void SetCurrentCheckpoint(float checkpoint)
    {
        if (_checkpointText != null)
            _checkpointText.text = "Checkpoint: " + checkpoint.ToString("N2");
    }

    /// <summary>
    /// The win rate of the current checkpoint; -1 when there is none.
    /// </summary>
    public void SetCurrentLuck(float luck)
    {
        if (_luckText != null)
            _luckText.text = "Luck: " + luck.ToString("N2");
    }
}
