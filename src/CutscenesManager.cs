/*
 * Finds cutscenes among this singleton's child transforms by name and starts or stops their
 * CutsceneController.
 */
using System;
using UnityEngine;

public class CutscenesManager : SingletonBehavior<CutscenesManager> 
{
    public CutsceneController GetCutscene(string name)
    {
        // Transform.Find matches a child by name, or by a slash-separated path; when nothing
        // matches, GetCutscene returns null.
        Transform transform = base.transform.Find(name);

        if (transform == null)
            return null;

        return transform.GetComponent<CutsceneController>();
    }

    public void PlayCutscene(string name, Action onEnd = null)
    {
        CutsceneController c = GetCutscene(name);
        c.Play(onEnd);
    }

    public void StopCutscene(string name)
    {
        CutsceneController c = GetCutscene(name);
        c.Stop();
    }
}
