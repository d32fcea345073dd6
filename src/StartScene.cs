/*
 * Drives the start screen: Play starts the garden location load through SceneLoader, and the sound
 * and music buttons flip their settings in SettingsManager while keeping each button's
 * ToggleButton look in step.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartScene : MonoBehaviour
{
	[SerializeField] private Button _playButton;
	[SerializeField] private Button _soundButton;
	[SerializeField] private Button _musicButton;

	private void Start()
	{
		_playButton.onClick.AddListener(() => SceneLoader.LoadLocationGarden());
		_soundButton.onClick.AddListener(SwitchSound);
		// Each toggle's look is set from the saved setting, so the buttons match before any click.
		_soundButton.GetComponent<ToggleButton>().SetState(SettingsManager.IsSoundEnable());
		_musicButton.onClick.AddListener(SwitchMusic);
		_musicButton.GetComponent<ToggleButton>().SetState(SettingsManager.IsMusicEnable());
	}

	private void SwitchMusic()
	{
		// Reads the current setting and writes its opposite; for example, music that is on is
		// switched off and its button is shown disabled.
		if(SettingsManager.IsMusicEnable())
		{
			SettingsManager.SetMusic(false);
			_musicButton.GetComponent<ToggleButton>().SetDisabled();
		}
		else
		{
			SettingsManager.SetMusic(true);
			_musicButton.GetComponent<ToggleButton>().SetEnabled();
		}
	}

	private void SwitchSound()
	{
		if (SettingsManager.IsSoundEnable())
		{
			SettingsManager.SetSound(false);
			_soundButton.GetComponent<ToggleButton>().SetDisabled();
		}
		else
		{
			SettingsManager.SetSound(true);
			_soundButton.GetComponent<ToggleButton>().SetEnabled();
		}
	}
}
