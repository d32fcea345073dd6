// Stand-in for the game's server (not rebuilt): a plain HTTP server on a loopback port that answers what the client
// sends, in the server's envelope {error, redirect, response, system}. register gives a new player id; syncGame keeps
// the game state each player sends and answers with the last one kept; lib and appVersion answer with the catalogue
// of the language the request asks for; canvas answers a static URL on this machine; stat.log and billing.callback are accepted.
// It also answers the connectivity ping ("OK") and serves a blank asset bundle for any other path. It never bans and
// never validates a purchase.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace GameServerStandIn
{
    /// <summary>
    /// Typical use (player/ and the tests):
    /// <code>
    /// using (var server = GameServer.Start(catalogDirectory))   // or Start(catalogDirectory, dataDirectory) to keep players on disk
    /// {
    ///     server.MapHosts();                                // the hosts the game names → this server; the API URL set
    ///     ...
    /// }
    /// </code>
    /// </summary>
    public sealed class GameServer : IDisposable
    {
        /// <summary>
        /// The hosts the game fetches from: the ping hosts (DeviceInfo.CheckInternet, and the unused Backend_Const ones)
        /// and the asset CDNs (Main.staticUrl, the Gameroom one).
        /// </summary>
        public static readonly string[] NamedHosts =
        {
            "cdn7.pingcdn.example",
            "cdn2.pingcdn.example",
            "cdn7.pinghost.example",
            "cdn2.pinghost.example",
            "dw.static.example",
            "static.game-assets.example"
        };

        private const string ApiPrefix = "/api/";
        private const string StaticPrefix = "static/pets/";
        private const string PlayersFile = "players.json";

        /// <summary>
        /// The body of a blank asset bundle (the engine stand-in fills any bundle with blank placeholders).
        /// </summary>
        private static readonly byte[] BlankBundle = Encoding.ASCII.GetBytes("UnityFS\0blank\0");

        private readonly object _lock = new object();
        private readonly MiniHttpServer _http;
        private readonly string _catalogDirectory;
        private readonly string _dataDirectory;
        private readonly Dictionary<string, Player> _players = new Dictionary<string, Player>();
        private readonly List<ReceivedRequest> _received = new List<ReceivedRequest>();
        private int _nextId = 1;

        private sealed class Player
        {
            public int id;
            public string platformId;
            public long creation;
            public long lastSeen;
            public string game;
        }

        /// <summary>
        /// A request the server answered: the API method ("register", "syncGame", ...), or "ping" and "asset"; its fields.
        /// </summary>
        public sealed class ReceivedRequest
        {
            public string Method;
            public string Path;
            public Dictionary<string, string> Fields;
        }

        private GameServer(string catalogDirectory, string dataDirectory, int port)
        {
            _catalogDirectory = Path.GetFullPath(catalogDirectory);
            _dataDirectory = dataDirectory == null ? null : Path.GetFullPath(dataDirectory);
            LoadPlayers();
            _http = new MiniHttpServer(port, Handle);
        }

        /// <summary>
        /// Starts the server on 127.0.0.1. catalogDirectory: where lib and appVersion find the catalogue of the language a
        /// request asks for, Library_&lt;lang&gt;.zip as the game ships it in StreamingAssets (or Library_&lt;lang&gt;.json,
        /// LibraryData JSON as Library.txt). dataDirectory: where the players are kept between runs (null: in memory
        /// only). port 0 picks a free port.
        /// </summary>
        public static GameServer Start(string catalogDirectory, string dataDirectory = null, int port = 0)
        {
            if (catalogDirectory == null)
                throw new ArgumentNullException("catalogDirectory");
            if (!Directory.Exists(catalogDirectory))
                throw new DirectoryNotFoundException("The catalogue folder for the server stand-in is missing: " + catalogDirectory);
            return new GameServer(catalogDirectory, dataDirectory, port);
        }

        public int Port
        {
            get { return _http.Port; }
        }

        /// <summary>"http://127.0.0.1:PORT/"</summary>
        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        /// <summary>The game API's base URL (Garmerel.Server.Server.Url): BaseUrl + "api/".</summary>
        public string ApiUrl
        {
            get { return BaseUrl + ApiPrefix.TrimStart('/'); }
        }

        /// <summary>The static URL the canvas reply gives (Main.staticUrl): BaseUrl + "static/pets/".</summary>
        public string StaticUrl
        {
            get { return BaseUrl + StaticPrefix; }
        }

        /// <summary>
        /// Maps every host in NamedHosts to this server in EngineHost.HostMap and points the game's API
        /// (Garmerel.Server.Server.Url) at ApiUrl.
        /// </summary>
        public void MapHosts()
        {
            foreach (var host in NamedHosts)
                EngineHost.HostMap[host] = "127.0.0.1:" + Port;
            Garmerel.Server.Server.Url = ApiUrl;
        }

        /// <summary>
        /// Removes NamedHosts from EngineHost.HostMap: requests to them then fail as unreachable (offline).
        /// </summary>
        public static void UnmapHosts()
        {
            foreach (var host in NamedHosts)
                EngineHost.HostMap.Remove(host);
        }

        /// <summary>Every request answered so far, oldest first.</summary>
        public List<ReceivedRequest> Received
        {
            get
            {
                lock (_lock)
                    return new List<ReceivedRequest>(_received);
            }
        }

        public int CountRequests(string method)
        {
            lock (_lock)
                return _received.FindAll(r => r.Method == method).Count;
        }

        /// <summary>The game state last kept for the player (JSON), or null.</summary>
        public string GetKeptGame(string platformId)
        {
            lock (_lock)
            {
                Player player;
                return platformId != null && _players.TryGetValue(platformId, out player) ? player.game : null;
            }
        }

        public void Dispose()
        {
            _http.Dispose();
        }

        // ---- requests ----

        private HttpResponse Handle(HttpRequest request)
        {
            if (request.Path.StartsWith(ApiPrefix, StringComparison.Ordinal))
            {
                var method = request.Path.Substring(ApiPrefix.Length).Trim('/');
                var fields = request.Form();
                // The URL carries the platform and the player's id and auth fields.
                foreach (var q in request.Query)
                {
                    string value;
                    if (!fields.TryGetValue(q.Key, out value) || string.IsNullOrEmpty(value))
                        fields[q.Key] = q.Value;
                }
                lock (_lock)
                {
                    _received.Add(new ReceivedRequest { Method = method, Path = request.Path, Fields = fields });
                    return HttpResponse.Text(Answer(method, fields), "application/json; charset=utf-8");
                }
            }

            if (request.Path.EndsWith("/ping.txt", StringComparison.OrdinalIgnoreCase))
            {
                Record("ping", request.Path);
                return HttpResponse.Text("OK", "text/plain; charset=utf-8");
            }

            if (request.Method != "GET" && request.Method != "HEAD")
                return new HttpResponse { Status = 405, ContentType = "text/plain", Body = Encoding.ASCII.GetBytes("Method Not Allowed") };

            Record("asset", request.Path);
            return new HttpResponse { ContentType = "application/octet-stream", Body = BlankBundle };
        }

        private void Record(string method, string path)
        {
            lock (_lock)
                _received.Add(new ReceivedRequest { Method = method, Path = path, Fields = new Dictionary<string, string>() });
        }

        private string Answer(string method, Dictionary<string, string> fields)
        {
            switch (method)
            {
                case "register":
                    return Reply(new JsonObject { ["platformId"] = NewPlayer(NewPlatformId()).platformId });

                case "syncGame":
                    return Sync(fields);

                case "lib":
                case "appVersion":
                    return Catalogue(fields);

                case "canvas":
                    return Reply(new JsonObject
                    {
                        ["_game"] = new JsonObject { ["game"] = new JsonObject { ["staticUrl"] = StaticUrl } }
                    });

                case "stat.log":
                    return Reply(new JsonObject());

                case "billing.callback":
                {
                    // Accepted, never validated: the account's billing stays that of a player who never paid.
                    var player = FindPlayer(fields);
                    return player == null ? Error("noPlayer", "unknown platformId") : Reply(Account(player));
                }

                default:
                    return Error("unknownMethod", "no such method: " + method);
            }
        }

        /// <summary>
        /// Keeps the sent game (unless safe mode, which sends "{}" to ask) and answers the last one kept.
        /// </summary>
        private string Sync(Dictionary<string, string> fields)
        {
            var player = FindPlayer(fields);
            if (player == null)
                return Error("noPlayer", "no platformId");

            string safeMode;
            string game;
            var isSafeMode = fields.TryGetValue("safeMode", out safeMode) && safeMode == "true";
            if (!isSafeMode && fields.TryGetValue("game", out game))
            {
                var parsed = ParseObject(game);
                if (parsed == null)
                    return Error("badGame", "game is not a JSON object");
                player.game = parsed.ToJsonString();
                SavePlayers();
            }

            if (player.game == null)
                return Error("noGame", "no game kept for this player");

            var account = Account(player);
            account["game"] = JsonNode.Parse(player.game);
            return Reply(account);
        }

        /// <summary>
        /// The catalogue of the request's language (the game sends "En", "De"...; the files are named in lower case).
        /// </summary>
        private string Catalogue(Dictionary<string, string> fields)
        {
            string lang;
            fields.TryGetValue("lang", out lang);
            var path = Path.Combine(_catalogDirectory, "Library_" + (lang ?? string.Empty).ToLowerInvariant() + ".zip");
            if (!File.Exists(path))
                path = Path.ChangeExtension(path, ".json");
            string text;
            try
            {
                text = ReadCatalogue(path);
            }
            catch (Exception e)
            {
                return Error("noLibrary", e.Message);
            }
            var parsed = ParseObject(text);
            return parsed == null ? Error("badLibrary", "the catalogue is not a JSON object") : Reply(parsed);
        }

        private static string ReadCatalogue(string path)
        {
            if (!path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                return File.ReadAllText(path);
            // The shipped form: a zip whose (first) entry is the catalogue.
            using (var zip = ZipFile.OpenRead(path))
            {
                foreach (var entry in zip.Entries)
                {
                    if (entry.Length == 0)
                        continue;
                    using (var reader = new StreamReader(entry.Open()))
                        return reader.ReadToEnd();
                }
            }
            throw new InvalidDataException("empty catalogue zip " + path);
        }

        // ---- players ----

        private string NewPlatformId()
        {
            while (_players.ContainsKey(_nextId.ToString()))
                _nextId++;
            return _nextId.ToString();
        }

        private Player NewPlayer(string platformId)
        {
            var id = 0;
            if (!int.TryParse(platformId, out id) || id <= 0)
                id = _nextId;
            if (id >= _nextId)
                _nextId = id + 1;
            var now = Now();
            var player = new Player { id = id, platformId = platformId, creation = now, lastSeen = now };
            _players[platformId] = player;
            SavePlayers();
            return player;
        }

        /// <summary>
        /// The player named by the request's platformId; an id the server has not given (its players were not kept) is
        /// taken on as a new player.
        /// </summary>
        private Player FindPlayer(Dictionary<string, string> fields)
        {
            string platformId;
            if (!fields.TryGetValue("platformId", out platformId) || string.IsNullOrEmpty(platformId))
                return null;
            Player player;
            if (!_players.TryGetValue(platformId, out player))
                player = NewPlayer(platformId);
            player.lastSeen = Now();
            return player;
        }

        /// <summary>
        /// The account part of a sync reply. billing: the figures of a player with no validated payment (none is validated).
        /// </summary>
        private static JsonObject Account(Player player)
        {
            return new JsonObject
            {
                ["_id"] = player.id,
                ["type"] = "user",
                ["creation"] = player.creation,
                ["lastSeen"] = player.lastSeen,
                ["billing"] = new JsonObject { ["paid"] = 0, ["max"] = 0, ["count"] = 0, ["lastPaid"] = 0 },
                ["geoIp"] = new JsonObject { ["country"] = string.Empty, ["city"] = string.Empty },
                ["platform"] = new JsonObject { ["age"] = 0 }
            };
        }

        private void LoadPlayers()
        {
            if (_dataDirectory == null)
                return;
            var path = Path.Combine(_dataDirectory, PlayersFile);
            if (!File.Exists(path))
                return;
            var list = JsonNode.Parse(File.ReadAllText(path)) as JsonArray;
            if (list == null)
                return;
            foreach (var node in list)
            {
                var player = new Player
                {
                    id = (int)node["id"],
                    platformId = (string)node["platformId"],
                    creation = (long)node["creation"],
                    lastSeen = (long)node["lastSeen"],
                    game = (string)node["game"]
                };
                _players[player.platformId] = player;
                if (player.id >= _nextId)
                    _nextId = player.id + 1;
            }
        }

        private void SavePlayers()
        {
            if (_dataDirectory == null)
                return;
            var list = new JsonArray();
            foreach (var player in _players.Values)
            {
                list.Add(new JsonObject
                {
                    ["id"] = player.id,
                    ["platformId"] = player.platformId,
                    ["creation"] = player.creation,
                    ["lastSeen"] = player.lastSeen,
                    ["game"] = player.game
                });
            }
            Directory.CreateDirectory(_dataDirectory);
            File.WriteAllText(Path.Combine(_dataDirectory, PlayersFile), list.ToJsonString());
        }

        // ---- envelope ----

        private string Reply(JsonNode response)
        {
            return Envelope(string.Empty, string.Empty, response);
        }

        private string Error(string type, string message)
        {
            return Envelope(type, message, new JsonObject());
        }

        private string Envelope(string errorType, string errorMessage, JsonNode response)
        {
            var envelope = new JsonObject
            {
                ["error"] = new JsonObject { ["type"] = errorType, ["message"] = errorMessage, ["meta"] = string.Empty, ["stack"] = new JsonArray() },
                ["redirect"] = new JsonObject { ["project"] = string.Empty, ["host"] = string.Empty, ["pid"] = string.Empty },
                ["response"] = response,
                ["system"] = new JsonObject
                {
                    ["host"] = "127.0.0.1:" + Port,
                    ["pid"] = Environment.ProcessId.ToString(),
                    ["time"] = Now().ToString(),
                    ["generation"] = "1"
                }
            };
            return envelope.ToJsonString();
        }

        private static JsonObject ParseObject(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                return JsonNode.Parse(text, documentOptions: new JsonDocumentOptions { AllowTrailingCommas = true }) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
