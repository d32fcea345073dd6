// тьютор первого запуска игры корги
public class StartMovie : TutorialStep
{
    public StartMovie(int levelId) : base(levelId, TutorialScene.Unknow)
    {
    }

    protected override void Init()
    {
        saveStep = false;
        Show();
    }

    protected override void Show()
    {
        // Complete is passed as the callback, so the step finishes when the intro loader calls it.
        SceneLoader.LoadIntro(Complete);
    }
}
