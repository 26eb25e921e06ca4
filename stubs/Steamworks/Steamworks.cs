// Stand-in for the Steam store client library (Facepunch.Steamworks): a client with no logged-in user,
// owning nothing; workshop queries find nothing and uploads are refused; achievements are held in memory.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Steamworks
{
    public enum Result
    {
        OK = 1,
        Fail = 2,
        NotLoggedOn = 21,
    }

    public struct AppId
    {
        public uint Value;
    }

    public static class SteamClient
    {
        private static bool s_initialized;

        /// <summary>The client starts, but no user is logged on to it.</summary>
        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            AppId = new AppId { Value = appid };
            s_initialized = true;
        }

        public static AppId AppId { get; private set; }

        public static bool IsValid => s_initialized;

        public static bool IsLoggedOn => false;

        public static string Name => "";

        /// <summary>
        /// This method is empty here. The library dispatches pending Steam callbacks from this
        /// call.
        /// </summary>
        public static void RunCallbacks()
        {
        }

        public static void Shutdown()
        {
            s_initialized = false;
        }
    }

    public static class SteamApps
    {
        /// <summary>No user, so no app is owned.</summary>
        public static bool IsSubscribed => false;
    }

    public static class SteamUtils
    {
        public static bool IsOverlayEnabled => false;
    }

    public static class SteamFriends
    {
        public static void OpenStoreOverlay(uint id)
        {
        }
    }

    public static class SteamScreenshots
    {
        public static void AddScreenshot(string filename, string thumbnail, int width, int height)
        {
        }
    }
}

namespace Steamworks.Data
{
    public struct PublishedFileId
    {
        public ulong Value;

        public static explicit operator PublishedFileId(ulong value) => new PublishedFileId { Value = value };

        public override string ToString() => Value.ToString();
    }

    /// <summary>An achievement of the running app; the stand-in keeps unlocked ones in memory.</summary>
    public struct Achievement
    {
        private static readonly HashSet<string> s_unlocked = new HashSet<string>();

        private readonly string _id;

        public Achievement(string identifier)
        {
            _id = identifier;
        }

        public bool State
        {
            get
            {
                lock (s_unlocked)
                {
                    return s_unlocked.Contains(_id);
                }
            }
        }

        /// <summary>
        /// The apply argument is ignored, and the unlock lasts only as long as this process. The
        /// library sets the achievement in Steam, stores the stats when apply is true, and returns
        /// whether setting it worked.
        /// </summary>
        public bool Trigger(bool apply = true)
        {
            lock (s_unlocked)
            {
                s_unlocked.Add(_id);
            }
            return true;
        }

        public bool Clear()
        {
            lock (s_unlocked)
            {
                s_unlocked.Remove(_id);
            }
            return true;
        }
    }
}

namespace Steamworks.Ugc
{
    using Steamworks.Data;

    public struct Item
    {
        public PublishedFileId Id { get; set; }
        public bool IsInstalled => false;
        public bool IsDownloading => false;
        public bool NeedsUpdate => false;
        public string Directory => null;

        public Task<bool> DownloadAsync() => Task.FromResult(false);
    }

    public struct ResultPage
    {
        public int ResultCount;
        public int TotalCount;
        public IEnumerable<Item> Entries;
    }

    /// <summary>A workshop query: with no user logged on, every page fails (null).</summary>
    public struct Query
    {
        public static Query Items => new Query();

        public Query AddRequiredKeyValueTag(string key, string value) => this;

        public Query MatchAllTags() => this;

        public Query WhereUserSubscribed() => this;

        public Task<ResultPage?> GetPageAsync(int page) => Task.FromResult<ResultPage?>(null);
    }

    public struct PublishResult
    {
        public Result Result;
        public PublishedFileId FileId;

        public bool Success => Result == Result.OK;
    }

    /// <summary>A workshop upload: with no user logged on, submitting is refused.</summary>
    public struct Editor
    {
        private PublishedFileId _fileId;

        public Editor(PublishedFileId fileId)
        {
            _fileId = fileId;
        }

        public static Editor NewCommunityFile => new Editor();

        public Editor InLanguage(string language) => this;
        public Editor WithTitle(string title) => this;
        public Editor WithDescription(string description) => this;
        public Editor WithContent(string folderName) => this;
        public Editor WithPreviewFile(string path) => this;
        public Editor WithPrivateVisibility() => this;
        public Editor AddKeyValueTag(string key, string value) => this;

        public Task<PublishResult> SubmitAsync() => Task.FromResult(new PublishResult { Result = Result.NotLoggedOn, FileId = _fileId });
    }
}
