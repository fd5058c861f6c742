// Stand-in for Google Play Games (GooglePlayGames): one Google account on this device, no network.
// Sign-in services are not rebuilt; only the members the game calls are here.
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        const string _Account = "Google Player";
        bool _SignedIn;

        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public ILocalUser localUser => this;

        public static void Activate()
        {
            Social.Active = Instance;
        }

        public void Authenticate(Action<bool> callback)
        {
            _SignedIn = true;
            callback(true);
        }

        public string GetIdToken() => _SignedIn ? _Account : null;

        public void SignOut()
        {
            _SignedIn = false;
        }
    }
}
