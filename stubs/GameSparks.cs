// Stand-in for the GameSparks SDK and the game's GameSparks server behind it, with only the members
// the game calls. The server is a small in-memory one: every answer is computed from the requests
// it has had. Requests are answered one at a time in the order sent, each callback running before
// the next request is answered.
using System.Text.Json;
using GameSparks.Api;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using GameSparks.Core;

namespace GameSparks.Core
{
    public class GSData
    {
        internal readonly Dictionary<string, object> Values;

        public GSData(Dictionary<string, object> values = null)
        {
            Values = values ?? new Dictionary<string, object>();
        }

        public string JSON => JsonSerializer.Serialize(Values);

        public string GetString(string key) => Values.GetValueOrDefault(key)?.ToString();

        public int? GetInt(string key) => Values.TryGetValue(key, out var value) ? Convert.ToInt32(value) : null;

        public GSData GetGSData(string key) => Values.GetValueOrDefault(key) is Dictionary<string, object> values ? new GSData(values) : null;
    }

    public class GSRequestData : GSData
    {
        public GSRequestData AddString(string key, string value)
        {
            Values[key] = value;
            return this;
        }
    }

    public class GSMessage
    {
        internal readonly GSData Data = new GSData();

        public string JSONString => Data.JSON;
    }

    public static class GS
    {
        public static bool Authenticated => GameServer.Player != null;

        public static void Reset()
        {
            GameServer.Player = null;
        }
    }
}

namespace GameSparks.Api.Messages
{
    public class NewHighScoreMessage : GSMessage
    {
        public static Action<NewHighScoreMessage> Listener;

        public string LeaderboardName => Data.GetString("leaderboardName");
    }
}

namespace GameSparks.Api.Responses
{
    public class GSResponse
    {
        public bool HasErrors => Errors != null;
        public GSData Errors { get; private set; }
        public GSData ScriptData { get; internal set; } = new GSData();

        internal void Error(string key, string value)
        {
            Errors = new GSData(new Dictionary<string, object> { [key] = value });
        }
    }

    public class AuthenticationResponse : GSResponse
    {
        public string DisplayName { get; internal set; }
    }

    public class GetPropertyResponse : GSResponse
    {
        public GSData Property { get; internal set; }
    }

    public class LeaderboardDataResponse : GSResponse
    {
        public class _LeaderboardData
        {
            public long? Rank { get; internal set; }
            public string UserName { get; internal set; }
            public IDictionary<string, object> JSONData { get; internal set; }
        }

        public IEnumerable<_LeaderboardData> Data { get; internal set; }
    }
}

namespace GameSparks.Api
{
    internal class Player
    {
        public string UserName, Password, DisplayName, ResetToken, PrizeDate;
        public Dictionary<string, object> Details;
    }

    // The game's server: its players, their links to sign-in providers, leaderboards and properties.
    internal static class GameServer
    {
        internal static readonly List<Player> Players = new List<Player>();
        internal static readonly Dictionary<string, Player> Links = new Dictionary<string, Player>();
        internal static readonly Dictionary<string, Dictionary<Player, long>> Leaderboards = new Dictionary<string, Dictionary<Player, long>>();
        internal static readonly Dictionary<string, Dictionary<string, object>> Properties = new Dictionary<string, Dictionary<string, object>>
        {
            ["INTERVAL"] = new Dictionary<string, object> { ["Interval"] = 5 },
        };
        internal static Player Player;
        // While the server can't be reached, every request is answered with an error.
        internal static bool Offline;
        static readonly Queue<Action> _Queue = new Queue<Action>();
        static bool _Answering;

        /// <summary>
        /// Unlike the SDK, which answers over the network and calls back later, the work runs
        /// inside Post itself. A Post made while answering, such as one from a callback, is queued
        /// and runs after the current work returns, so one callback never runs inside another.
        /// </summary>
        internal static void Post(Action work)
        {
            _Queue.Enqueue(work);
            if (_Answering)
            {
                return;
            }
            _Answering = true;
            try
            {
                while (_Queue.Count > 0)
                {
                    _Queue.Dequeue()();
                }
            }
            finally
            {
                _Answering = false;
            }
        }

        internal static Player Create(string userName, string password, string displayName)
        {
            var player = new Player { UserName = userName, Password = password, DisplayName = displayName };
            Players.Add(player);
            return player;
        }

        internal static void SignIn(Player player, AuthenticationResponse response)
        {
            Player = player;
            response.DisplayName = player.DisplayName;
        }

        // Signs in the player linked to key, created on first use with displayName.
        internal static void Link(string key, string displayName, AuthenticationResponse response)
        {
            if (!Links.TryGetValue(key, out var player))
            {
                player = Links[key] = Create(null, null, displayName);
            }
            SignIn(player, response);
        }

        internal static bool Authorized(GSResponse response)
        {
            if (Player == null)
            {
                response.Error("authentication", "NOTAUTHORIZED");
            }
            return Player != null;
        }
    }
}

namespace GameSparks.Api.Requests
{
    public abstract class GSRequest<TResponse> where TResponse : GSResponse, new()
    {
        public void Send(Action<TResponse> callback)
        {
            GameServer.Post(() =>
            {
                var response = new TResponse();
                if (GameServer.Offline)
                {
                    response.Error("error", "NOT_CONNECTED");
                }
                else
                {
                    Answer(response);
                }
                callback(response);
            });
        }

        internal abstract void Answer(TResponse response);
    }

    public class RegistrationRequest : GSRequest<AuthenticationResponse>
    {
        string _UserName, _Password, _DisplayName;

        public RegistrationRequest SetUserName(string userName) { _UserName = userName; return this; }
        public RegistrationRequest SetPassword(string password) { _Password = password; return this; }
        public RegistrationRequest SetDisplayName(string displayName) { _DisplayName = displayName; return this; }

        internal override void Answer(AuthenticationResponse response)
        {
            if (GameServer.Players.Exists(player => player.UserName == _UserName))
            {
                response.Error("USERNAME", "TAKEN");
                return;
            }
            GameServer.SignIn(GameServer.Create(_UserName, _Password, _DisplayName), response);
        }
    }

    // Signs in by username and password, or with ScriptData "action" runs the password recovery
    // ("passwordRecoveryRequest" mails a one-time token) or reset ("resetPassword"), signing nobody in.
    public class AuthenticationRequest : GSRequest<AuthenticationResponse>
    {
        string _UserName, _Password;
        GSData _ScriptData = new GSData();

        public AuthenticationRequest SetUserName(string userName) { _UserName = userName; return this; }
        public AuthenticationRequest SetPassword(string password) { _Password = password; return this; }
        public AuthenticationRequest SetScriptData(GSRequestData scriptData) { _ScriptData = scriptData; return this; }

        internal override void Answer(AuthenticationResponse response)
        {
            switch (_ScriptData.GetString("action"))
            {
                case "passwordRecoveryRequest":
                    string email = _ScriptData.GetString("email");
                    var owner = GameServer.Players.Find(player => player.Details?.GetValueOrDefault("EMAIL") as string == email);
                    if (owner == null)
                    {
                        response.Error("email", "UNKNOWN");
                        break;
                    }
                    owner.ResetToken = Guid.NewGuid().ToString("N").Substring(0, 8);
                    Console.WriteLine("Mail to " + email + ": your password reset token is " + owner.ResetToken);
                    break;
                case "resetPassword":
                    string token = _ScriptData.GetString("token");
                    var holder = GameServer.Players.Find(player => player.ResetToken != null && player.ResetToken == token);
                    if (holder == null)
                    {
                        response.Error("token", "INVALID");
                        break;
                    }
                    holder.Password = _ScriptData.GetString("password");
                    holder.ResetToken = null;
                    break;
                default:
                    var found = GameServer.Players.Find(player => player.UserName == _UserName && player.Password == _Password);
                    if (found == null)
                    {
                        response.Error("DETAILS", "UNRECOGNISED");
                        break;
                    }
                    GameServer.SignIn(found, response);
                    break;
            }
        }
    }

    public class DeviceAuthenticationRequest : GSRequest<AuthenticationResponse>
    {
        string _DisplayName;

        public DeviceAuthenticationRequest SetDisplayName(string displayName) { _DisplayName = displayName; return this; }

        /// <summary>
        /// Every device request uses this one fixed link key, so all of them reach the same player,
        /// made on the first request with its display name; the SDK's request carries the device's
        /// own id.
        /// </summary>
        internal override void Answer(AuthenticationResponse response)
        {
            GameServer.Link("this device", _DisplayName, response);
        }
    }

    // Signs in the player linked to the provider (the request's type) and access token, created on
    // first use with the token's text as display name.
    public abstract class ConnectRequest<TRequest> : GSRequest<AuthenticationResponse> where TRequest : ConnectRequest<TRequest>
    {
        string _AccessToken;

        public TRequest SetAccessToken(string accessToken) { _AccessToken = accessToken; return (TRequest)this; }

        internal override void Answer(AuthenticationResponse response)
        {
            GameServer.Link(GetType().Name + ":" + _AccessToken, _AccessToken, response);
        }
    }

    // The stand-in always switches to the linked player, so the two options change nothing.
    public class FacebookConnectRequest : ConnectRequest<FacebookConnectRequest>
    {
        public FacebookConnectRequest SetDoNotLinkToCurrentPlayer(bool doNotLink) => this;
        public FacebookConnectRequest SetSwitchIfPossible(bool switchIfPossible) => this;
    }

    public class GooglePlusConnectRequest : ConnectRequest<GooglePlusConnectRequest>
    {
    }

    public class TwitterConnectRequest : ConnectRequest<TwitterConnectRequest>
    {
        /// <summary>
        /// The secret is dropped and only the token picks the linked player; the SDK's request
        /// carries both.
        /// </summary>
        public TwitterConnectRequest SetAccessSecret(string accessSecret) => this;
    }

    public class ChangeUserDetailsRequest : GSRequest<GSResponse>
    {
        string _UserName, _DisplayName, _NewPassword, _OldPassword;

        public ChangeUserDetailsRequest SetUserName(string userName) { _UserName = userName; return this; }
        public ChangeUserDetailsRequest SetDisplayName(string displayName) { _DisplayName = displayName; return this; }
        public ChangeUserDetailsRequest SetNewPassword(string newPassword) { _NewPassword = newPassword; return this; }
        public ChangeUserDetailsRequest SetOldPassword(string oldPassword) { _OldPassword = oldPassword; return this; }

        internal override void Answer(GSResponse response)
        {
            var player = GameServer.Player;
            if (!GameServer.Authorized(response))
            {
                return;
            }
            if (_UserName != null && GameServer.Players.Exists(other => other != player && other.UserName == _UserName))
            {
                response.Error("USERNAME", "TAKEN");
                return;
            }
            if (_NewPassword != null && _OldPassword != player.Password)
            {
                response.Error("OLD_PASSWORD", "INVALID");
                return;
            }
            player.UserName = _UserName ?? player.UserName;
            player.DisplayName = _DisplayName ?? player.DisplayName;
            player.Password = _NewPassword ?? player.Password;
        }
    }

    public class GetPropertyRequest : GSRequest<GetPropertyResponse>
    {
        string _ShortCode;

        public GetPropertyRequest SetPropertyShortCode(string shortCode) { _ShortCode = shortCode; return this; }

        internal override void Answer(GetPropertyResponse response)
        {
            if (!GameServer.Properties.TryGetValue(_ShortCode, out var property))
            {
                response.Error("propertyShortCode", "INVALID");
                return;
            }
            response.Property = new GSData(property);
        }
    }

    // The game's events: SUBMIT_TIME_<board>, SAVE_PLAYER_DETAILS, SAVE_PLAYER_PRIZE and LOAD_PLAYER_DETAILS.
    public class LogEventRequest : GSRequest<GSResponse>
    {
        const string _SubmitTime = "SUBMIT_TIME_";
        string _EventKey;
        readonly Dictionary<string, object> _Attributes = new Dictionary<string, object>();

        public LogEventRequest SetEventKey(string eventKey) { _EventKey = eventKey; return this; }
        public LogEventRequest SetEventAttribute(string key, string value) { _Attributes[key] = value; return this; }
        public LogEventRequest SetEventAttribute(string key, long value) { _Attributes[key] = value; return this; }

        internal override void Answer(GSResponse response)
        {
            var player = GameServer.Player;
            if (!GameServer.Authorized(response))
            {
                return;
            }
            if (_EventKey.StartsWith(_SubmitTime))
            {
                SubmitTime(player, _EventKey.Substring(_SubmitTime.Length));
                return;
            }
            switch (_EventKey)
            {
                case "SAVE_PLAYER_DETAILS":
                    player.Details = new Dictionary<string, object>(_Attributes);
                    break;
                case "SAVE_PLAYER_PRIZE":
                    player.PrizeDate = (string)_Attributes["DATE"];
                    break;
                case "LOAD_PLAYER_DETAILS":
                    if (player.Details == null)
                    {
                        break;
                    }
                    var data = new Dictionary<string, object> { ["playerEmail"] = player.Details["EMAIL"], ["playerPrizes"] = player.Details["PRIZES"] };
                    if (player.PrizeDate != null)
                    {
                        data["playerDate"] = player.PrizeDate;
                    }
                    response.ScriptData = new GSData(new Dictionary<string, object> { ["player_Data"] = data });
                    break;
                default:
                    response.Error("eventKey", "INVALID");
                    break;
            }
        }

        // Keeps the player's best (lowest) time; a new best is announced to the listeners after the reply.
        void SubmitTime(Player player, string board)
        {
            if (!GameServer.Leaderboards.TryGetValue(board, out var times))
            {
                times = GameServer.Leaderboards[board] = new Dictionary<Player, long>();
            }
            long time = (long)_Attributes["TIME"];
            if (times.TryGetValue(player, out long best) && best <= time)
            {
                return;
            }
            times[player] = time;
            var message = new NewHighScoreMessage();
            message.Data.Values["leaderboardName"] = board;
            GameServer.Post(() => NewHighScoreMessage.Listener?.Invoke(message));
        }
    }

    public class LeaderboardDataRequest : GSRequest<LeaderboardDataResponse>
    {
        string _ShortCode;
        long _EntryCount;

        public LeaderboardDataRequest SetLeaderboardShortCode(string shortCode) { _ShortCode = shortCode; return this; }
        public LeaderboardDataRequest SetEntryCount(long entryCount) { _EntryCount = entryCount; return this; }

        // The first entries of the board, fastest first, ranked from 1.
        internal override void Answer(LeaderboardDataResponse response)
        {
            if (!GameServer.Authorized(response))
            {
                return;
            }
            long rank = 0;
            response.Data = GameServer.Leaderboards.GetValueOrDefault(_ShortCode, new Dictionary<Player, long>())
                .OrderBy(entry => entry.Value)
                .Take((int)_EntryCount)
                .Select(entry => new LeaderboardDataResponse._LeaderboardData
                {
                    Rank = ++rank,
                    UserName = entry.Key.DisplayName,
                    JSONData = new Dictionary<string, object> { ["TIME"] = entry.Value },
                })
                .ToList();
        }
    }
}
