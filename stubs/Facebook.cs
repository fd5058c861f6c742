// Stand-in for the Facebook SDK (Facebook.Unity): one Facebook account on this device, no network.
// Sign-in services are not rebuilt; only the members the game calls are here.
namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public class Result : IResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }
        public string TokenString { get; private set; }

        internal static void Set(string tokenString)
        {
            CurrentAccessToken = tokenString == null ? null : new AccessToken { TokenString = tokenString };
        }
    }

    public static class FB
    {
        const string _Account = "Facebook Player";

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(Action onInitComplete = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp()
        {
            UnityEngine.Debug.Log("Facebook: app activated");
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<IResult> callback)
        {
            // Always succeeds, with no dialog, whatever permissions are asked.
            AccessToken.Set(_Account);
            callback(new Result { RawResult = "{\"access_token\":\"" + _Account + "\",\"permissions\":\"" + string.Join(",", permissions) + "\"}" });
        }

        public static void LogOut()
        {
            AccessToken.Set(null);
        }

        /// <summary>
        /// The callback is never called and nothing is posted; the SDK's FeedShare reports the
        /// dialog's result through it.
        /// </summary>
        public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, Action<IResult> callback)
        {
            UnityEngine.Debug.Log("Facebook post: " + linkName + " | " + linkCaption + " | " + linkDescription + " | " + link);
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, Action<IResult> callback)
            {
                callback(new Result { RawResult = "{\"didComplete\":true,\"appLink\":\"" + appLinkUrl + "\"}" });
            }
        }
    }
}
