// Stand-in for the game's ranked web server, which cannot be had here: a small working server on
// 127.0.0.1 answering the routes the game's APIService (Toplevel/Ranked/API/RankedAPI.cs) calls,
// and no others. Each week and difficulty has a seed made from the week's number; submitted
// results are kept per player, week and difficulty, ranked once their save has arrived, and
// answered from in places, scores around a player and the week's top list. Kept in memory, or in
// the folder given as the second argument.
//   dotnet run --project stubs/RankedServer -- <port> [folder]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace RankedServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: RankedServer <port> [folder]");
                Environment.ExitCode = 2;
                return;
            }
            var app = Server.Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine($"Ranked server on http://127.0.0.1:{port}");
            app.WaitForShutdown();
        }
    }

    public static class Server
    {
        /// <summary>Week 1 starts here; a week runs from Monday 00:00 UTC for seven days.</summary>
        private static readonly DateTime s_firstWeek = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private const int MaxDifficulty = 4;
        private const int TopListLength = 10;
        private const int PlacesAround = 3;
        private const int BucketWidth = 200;
        private const int NameLength = 24;

        public static WebApplication Start(int port, string folder)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            var store = new Store(folder);

            app.MapGet("/ranked/v2/current-seed/{difficulty:int}", (int difficulty) =>
                Seed(store, CurrentWeek(), difficulty));
            app.MapGet("/ranked/v2/seed/{week:int}/{difficulty:int}", (int week, int difficulty) =>
                week < 1 || week > CurrentWeek() ? Error(404, "no_such_week", "There is no such week.") : Seed(store, week, difficulty));
            app.MapPost("/ranked/v2/submit", async (HttpRequest request) =>
                Results.Text(store.Submit(await JsonDocument.ParseAsync(request.Body))));
            app.MapPost("/ranked/v2/upload-savefile/{code}/{playerKey}", async (string code, string playerKey, HttpRequest request) =>
            {
                using var body = new MemoryStream();
                await request.Body.CopyToAsync(body);
                return store.Upload(code, playerKey, body.ToArray()) ? Results.Text("confirmed")
                    : Error(404, "unknown_upload", "No result waits for this save.");
            });
            app.MapGet("/ranked/v2/download-savefile/{savefileId}", (string savefileId) =>
                store.Savefile(savefileId) is { } data ? Results.Bytes(data, "application/octet-stream")
                    : Error(404, "no_such_savefile", "There is no such save."));
            app.MapGet("/ranked/v2/place/{week:int}/{difficulty:int}/{score:int}", (int week, int difficulty, int score) =>
            {
                var better = store.Ranking(week, difficulty).Where(e => e.Score > score).ToList();
                return Results.Json(new { place = better.Count + 1, toBeat = better.Count == 0 ? (int?)null : better.Min(e => e.Score) });
            });
            app.MapGet("/ranked/v2/scores-around/{week:int}/{difficulty:int}/{score:int}/{playerId}", (int week, int difficulty, int score, string playerId) =>
            {
                var ranking = store.Ranking(week, difficulty);
                int own = ranking.FindIndex(e => e.PlayerId == playerId);
                int place = own >= 0 ? own + 1 : ranking.Count(e => e.Score > score) + 1;
                var around = ranking.Select((e, i) => (e, place: i + 1)).Where(p => Math.Abs(p.place - place) <= PlacesAround);
                return Results.Json(new { place, results = around.Select(p => store.Highscore(p.e, p.place, week, playerId)).ToList() });
            });
            app.MapPost("/ranked/v2/change-player-name", async (HttpRequest request) =>
            {
                var change = await JsonDocument.ParseAsync(request.Body);
                string playerId = Text(change.RootElement, "playerId");
                string newName = Text(change.RootElement, "newName");
                if (string.IsNullOrEmpty(playerId))
                    return Error(400, "no_player", "The request names no player.");
                if (!ValidName(newName))
                    return Error(400, "invalid_name", $"A name holds 1 to {NameLength} letters, digits, spaces or underscores.");
                store.SetName(playerId, newName.Trim());
                return Results.Text("ok");
            });

            app.Start();
            return app;
        }

        public static int CurrentWeek() => (int)((DateTime.UtcNow - s_firstWeek).TotalDays / 7) + 1;

        /// <summary>The week's seed for a difficulty, as the game's seeds read: "STD-" and eight base-36 digits.</summary>
        public static string SeedFor(int week, int difficulty)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes($"ranked:{week}:{difficulty}"));
            long number = BitConverter.ToInt64(hash, 0) & ((1L << 40) - 1);
            var digits = new char[8];
            for (int i = 7; i >= 0; i--, number /= 36)
                digits[i] = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"[(int)(number % 36)];
            return "STD-" + new string(digits);
        }

        /// <summary>The game's name rule (HVChangeNameDialog): letters, digits, spaces and underscores, at most 24.</summary>
        private static bool ValidName(string name) =>
            !string.IsNullOrWhiteSpace(name) && name.Length <= NameLength && name.All(c => char.IsLetterOrDigit(c) || c == ' ' || c == '_');

        private static IResult Seed(Store store, int week, int difficulty)
        {
            if (difficulty < 0 || difficulty > MaxDifficulty)
                return Error(404, "no_such_difficulty", "There is no such difficulty.");
            var ranking = store.Ranking(week, difficulty);
            var starts = s_firstWeek.AddDays(7 * (week - 1));
            // Buckets alternate a bucket's number (score / 200) and how many results fall in it.
            var buckets = ranking.GroupBy(e => e.Score / BucketWidth).OrderBy(g => g.Key).SelectMany(g => new[] { g.Key, g.Count() }).ToList();
            return Results.Json(new
            {
                week,
                difficulty,
                seed = SeedFor(week, difficulty),
                starts,
                ends = starts.AddDays(7),
                perks = "",
                special = "",
                current = CurrentWeek(),
                buckets,
                topScore = ranking.Count == 0 ? (int?)null : ranking[0].Score,
                highscores = ranking.Take(TopListLength).Select((e, i) => store.Highscore(e, i + 1, week, null)).ToList(),
            });
        }

        private static IResult Error(int status, string key, string error) =>
            Results.Json(new { error, key }, statusCode: status);

        internal static string Text(JsonElement e, string name) =>
            e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;

        internal static int? Number(JsonElement e, string name) =>
            e.TryGetProperty(name, out var p) && p.ValueKind == JsonValueKind.Number ? p.GetInt32() : null;

        /// <summary>A kept result: one a player, week and difficulty.</summary>
        public class Entry
        {
            public int Week { get; set; }
            public int Difficulty { get; set; }
            public string PlayerId { get; set; }
            public string GameId { get; set; }
            public int Score { get; set; }
            public string Savefile { get; set; }
            public DateTime Confirmed { get; set; }
        }

        private class State
        {
            public List<Entry> Results { get; set; } = new List<Entry>();
            /// <summary>Results waiting for their save, by upload code.</summary>
            public Dictionary<string, Entry> Pending { get; set; } = new Dictionary<string, Entry>();
            public Dictionary<string, string> Names { get; set; } = new Dictionary<string, string>();
        }

        private class Store
        {
            private readonly string _folder;
            private readonly State _state;
            private readonly Dictionary<string, byte[]> _savefiles = new Dictionary<string, byte[]>();
            private readonly object _lock = new object();

            public Store(string folder)
            {
                _folder = folder;
                _state = new State();
                if (folder != null)
                {
                    Directory.CreateDirectory(Path.Combine(folder, "savefiles"));
                    if (File.Exists(StatePath))
                        _state = JsonSerializer.Deserialize<State>(File.ReadAllText(StatePath));
                }
            }

            private string StatePath => Path.Combine(_folder, "state.json");

            private void Keep()
            {
                if (_folder != null)
                    File.WriteAllText(StatePath, JsonSerializer.Serialize(_state));
            }

            /// <summary>A week's ranked results, best first; equal scores by who confirmed first.</summary>
            public List<Entry> Ranking(int week, int difficulty)
            {
                lock (_lock)
                    return _state.Results.Where(e => e.Week == week && e.Difficulty == difficulty)
                        .OrderByDescending(e => e.Score).ThenBy(e => e.Confirmed).ToList();
            }

            /// <summary>
            /// A result of the running week on its seed asks for its save ("savefile_requested:code");
            /// one of an ended week is too late, one on another seed is rejected.
            /// </summary>
            public string Submit(JsonDocument result)
            {
                var r = result.RootElement;
                int? week = Number(r, "week");
                int difficulty = Number(r, "difficulty") ?? -1;
                string playerId = Text(r, "playerID");
                if (Text(r, "mode") != "ranked" || week == null || string.IsNullOrEmpty(playerId) || Number(r, "score") == null)
                    return "rejected";
                if (week != CurrentWeek())
                    return "too_late";
                if (Text(r, "seed") != SeedFor(week.Value, difficulty))
                    return "rejected";

                string code = Guid.NewGuid().ToString("N");
                lock (_lock)
                {
                    _state.Pending[code] = new Entry
                    {
                        Week = week.Value,
                        Difficulty = difficulty,
                        PlayerId = playerId,
                        GameId = Text(r, "gameID"),
                        Score = Number(r, "score").Value,
                    };
                    Keep();
                }
                return "savefile_requested:" + code;
            }

            /// <summary>The save of a pending result: the result is ranked, replacing the player's lower one.</summary>
            public bool Upload(string code, string playerKey, byte[] data)
            {
                lock (_lock)
                {
                    if (!_state.Pending.Remove(code, out var entry))
                        return false;
                    entry.Savefile = Guid.NewGuid().ToString("N");
                    entry.Confirmed = DateTime.UtcNow;
                    if (_folder != null)
                        File.WriteAllBytes(Path.Combine(_folder, "savefiles", entry.Savefile), data);
                    else
                        _savefiles[entry.Savefile] = data;

                    var kept = _state.Results.FirstOrDefault(e => e.Week == entry.Week && e.Difficulty == entry.Difficulty && e.PlayerId == entry.PlayerId);
                    if (kept == null || kept.Score < entry.Score)
                    {
                        _state.Results.Remove(kept);
                        _state.Results.Add(entry);
                    }
                    Keep();
                    return true;
                }
            }

            public byte[] Savefile(string id)
            {
                lock (_lock)
                {
                    if (_folder == null)
                        return _savefiles.GetValueOrDefault(id);
                    string path = Path.Combine(_folder, "savefiles", Path.GetFileName(id));
                    return File.Exists(path) ? File.ReadAllBytes(path) : null;
                }
            }

            public void SetName(string playerId, string name)
            {
                lock (_lock)
                {
                    _state.Names[playerId] = name;
                    Keep();
                }
            }

            /// <summary>
            /// A row of a table. Other players' saves of the running week are "&lt;masked&gt;" until it ends.
            /// </summary>
            public object Highscore(Entry e, int place, int week, string playerId)
            {
                bool yours = e.PlayerId == playerId;
                string name;
                lock (_lock)
                    name = _state.Names.GetValueOrDefault(e.PlayerId);
                string savefile = e.Savefile == null || yours || week < CurrentWeek() ? e.Savefile : "<masked>";
                return new { place, score = e.Score, name, savefile, yours };
            }
        }
    }
}
