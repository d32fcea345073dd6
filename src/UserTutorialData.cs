/*
 * Stores the current step of two tutorial stories as strings, loaded from and written to the same
 * save record shape.
 */
using System;
using UnityEngine;

public class UserTutorialData
{
    public enum EStory
    {
        MainStory,
        SkinStory
    }

    private string _mainStoryStep;
    private string _skinStoryStep;

    public UserTutorialData()
    {
    }

    /// <summary>
    /// Reads the shared user data's tutorial, not a particular instance; true while the main step
    /// is null or empty.
    /// </summary>
    public static bool IsStepNotExist
    {
        get { return String.IsNullOrEmpty(UserData.Instance.tutorial._mainStoryStep); }
    }

    public void LoadFromSync(TutorialSaveData data)
    {
        _mainStoryStep = data.mainStoryStep;
        _skinStoryStep = data.skinStoryStep;
    }

    public void LoadFromSave(TutorialSaveData data)
    {
        _mainStoryStep = data.mainStoryStep;
        _skinStoryStep = data.skinStoryStep;
    }

    public TutorialSaveData CreateSave()
    {
        return new TutorialSaveData()
        {
            mainStoryStep = _mainStoryStep,
            skinStoryStep = _skinStoryStep
        };
    }

    /// <summary>
    /// Clears only the main story step; the skin story step stays.
    /// </summary>
    public void Clear()
    {
        _mainStoryStep = string.Empty;
    }

    public static bool IsCreateAdditionalCompote
    {
        // True only when the stored main step equals the CreateAdditionalCompote type's name.
        get { return UserData.Instance.tutorial._mainStoryStep == typeof(CreateAdditionalCompote).Name; }
    }

    public void UpdateStoryStep(EStory story, string step)
    {
        switch (story)
        {
            case EStory.MainStory:
                _mainStoryStep = step;
                break;
            case EStory.SkinStory:
                _skinStoryStep = step;
                break;
        }
    }

    public string GetStoryStep(EStory story = EStory.MainStory)
    {
        switch (story)
        {
            case EStory.MainStory:
                return _mainStoryStep;
            case EStory.SkinStory:
                return _skinStoryStep;
        }
        // Reached only for an enum value outside the two cases.
        return String.Empty;
    }
}
