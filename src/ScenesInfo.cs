using UnityEngine.SceneManagement;

/// <summary>
/// Names of the game's scenes and what is loaded now. A location is the "LocationUI" scene with
/// "LocationGarden" or "LocationHouse" loaded beside it; a level is the "Level" scene.
/// </summary>
public static class ScenesInfo
{
    public static class Names
    {
        /// <summary>
        /// Serialized by DoorController, so the order is data. LocationGarden is 0, which is
        /// also where SceneLoader goes back to before any location was visited.
        /// </summary>
        public enum NamesEnum
        {
            LocationGarden = 0,
            LocationHouse = 1
        }
    }

    /// <summary>
    /// What is loaded at the time of the call: every read looks at the scenes again.
    /// </summary>
    public sealed class SceneState
    {
        private const string LocationGarden = "LocationGarden";
        private const string LocationHouse = "LocationHouse";
        private const string Level = "Level";

        public bool IsLocationGarden
        {
            get { return IsLoaded(LocationGarden); }
        }

        public bool IsLocationHouse
        {
            get { return IsLoaded(LocationHouse); }
        }

        public bool IsLocation
        {
            get { return IsLocationGarden || IsLocationHouse; }
        }

        public bool IsLevelScene
        {
            get { return IsLoaded(Level); }
        }

        private static bool IsLoaded(string sceneName)
        {
            return SceneManager.GetSceneByName(sceneName).isLoaded;
        }
    }

    private static readonly SceneState _currentScene = new SceneState();

    public static SceneState CurrentScene
    {
        get { return _currentScene; }
    }
}
