/*
 * Shows the level score: Load subscribes to the level's score changes and shows 0 at once, and
 * Clear unsubscribes and empties the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScorePanel : MonoBehaviour
{
    [SerializeField]
    private Text _text;

    private LevelData _level;

    public void Init()
    {
        _text.text = string.Empty;
    }

    public void Load(LevelData levelData)
    {
        _level = levelData;
        _level.scoreChangeHandler += UpdateTF;
        UpdateTF(0);
    }

    private void UpdateTF(int score)
    {
        _text.text = "Score: " + score;
    }

    public void Clear()
    {
        // Clear is safe to call before Load, since the level may still be unset.
        if(_level!=null)_level.scoreChangeHandler -= UpdateTF;
        _level = null;
        _text.text = string.Empty;
    }
}
