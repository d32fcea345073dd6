using System;

namespace Garmerel.Server
{
    /// <summary>
    /// The canvas reply: the game's settings on the server, of which the static URL is read.
    /// </summary>
    [Serializable]
    public class CanvasResponse
    {
        public GameData _game;

        [Serializable]
        public class GameData
        {
            public Game game;
        }

        [Serializable]
        public class Game
        {
            public string staticUrl;
        }
    }
}
