/*
 * First-launch camera intro. Once the location scene is loaded, the location UI is hidden and the
 * camera is placed at x = 20, then moved toward x = -20. A greeting bubble appears half a second
 * after the move starts and closes three seconds later. The step then sets
 * CorgiGreeting2.needAutoStartLevel and completes, about 4.5 seconds after Show. The timing runs
 * in coroutines on MainBehavior.Instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

// тьютор первого запуска игры корги
public class CorgiGreeting1 : TutorialStep
{
    private LocationUI _ui;

    public CorgiGreeting1(int levelId) : base(levelId, TutorialScene.Unknow)
    {
    }

    protected override void Init()
    {
        saveStep = true;

        // If the scene is already loaded, sceneLoaded will not fire for it, so preparation runs at
        // once. Otherwise the handler waits and unsubscribes on the first matching load.
        if (SceneManager.GetSceneByName(LOCATION_SCENE_NAME).isLoaded)
        {
            Preparations();
        }
        else
        {
            SceneManager.sceneLoaded += SceneLoaded;
        }
    }

    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == LOCATION_SCENE_NAME && scene.isLoaded)
        {
            SceneManager.sceneLoaded -= SceneLoaded;
            Preparations();
        }
    }

    private void Preparations()
    {
        _ui = Object.FindObjectOfType<LocationUI>();
        _ui.HideUI(true, true, true, true, true);
        LocationScene.Instance.SetCameraToPosition(new Vector3(20, 0, 0));
        Show();
    }

    protected override void Show()
    {
        MainBehavior.Instance.StartCoroutine(ShowEnumerator());
    }

    private IEnumerator ShowEnumerator()
    {
        yield return new WaitForSeconds(1);
        LocationScene.Instance.MoveCameraToPosition(new Vector3(-20f, 0, 0), 10, null);
        yield return new WaitForSeconds(0.5f);
        ShowBubble();
    }

    private void ShowBubble()
    {
        bubble = WindowsManager.Instance.ShowTutorialBubble(Localization.Instance.locale.tutorial.location.corgiGreeting1);
        bubble.MoveToSide(ObjectSide.Top);
        MainBehavior.Instance.StartCoroutine(HideBubbleEnumerator());
    }

    private IEnumerator HideBubbleEnumerator()
    {
        yield return new WaitForSeconds(3);

        if (bubble != null)
        {
            bubble.Close();
        }

        // Read by CorgiGreeting2.Complete, which loads level 1 when this flag is set and then
        // resets it.
        CorgiGreeting2.needAutoStartLevel = true;
        Complete();
    }
}
