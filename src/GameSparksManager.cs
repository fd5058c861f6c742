/*
 * Runs the login, leaderboard, prize and lives flow for a Unity racing game against a GameSparks
 * backend. Inspector-wired panels and fields are shown or hidden by button handlers, and most
 * handlers send one asynchronous request and update the UI in its callback. The username, device,
 * Facebook, Google Play and Twitter logins each set _LoggedIn and the login button text on
 * success; the username, device and Facebook paths also call LoadPrizeTimer, which fills the prize
 * fields from the server. Update reads those fields every frame to toggle panels and refresh the
 * prize countdown. Lives are stored in PlayerPrefs under "_Lives" and are clamped and saved by
 * UpdateLives.
 */
using System;
using System.Collections.Generic;

using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using UI.Dates;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GameSparks.Core;

public class GameSparksManager : MonoBehaviour 
{
    /// <summary>
    /// Assigned in Awake with no check for an earlier value, so it holds whichever manager woke
    /// last.
    /// </summary>
    public static GameSparksManager Instance;

    public GameObject _MainPanel;
    public GameObject _LeaderboardPanel;
    public Text _LeaderBoardTextRank;
    public Text _LeaderBoardTextName;
    public Text _LeaderBoardTextTime;
	public GameObject _LoginPanel;
	public InputField _Username;
	public InputField _Password;
    public GameObject _RegisterPanel;
    public InputField _RegisterUsername;
    public InputField _RegisterPassword;
    public InputField _RegisterDisplayName;
    public InputField _RegisterEmail;
    public InputField _RegisterFirstname;
    public InputField _RegisterLastname;
    public DatePicker _DOBPicker;
    public Toggle _OptInToggle;
    public GameObject _PopupPanel;
	public Text _PopupText;
    public GameObject _LoginButton;
    public Text _LoginButtonText;
    public GameObject _PrizePanel;
    public GameObject _PrizesButton;
    public GameObject _ClaimPrizeButton;
    public Text _PrizeButtonText;
    /// <summary>
    /// Set from the server's playerPrizes value in LoadPrizeTimer; while false, Update skips the
    /// countdown and the prizes button stays hidden.
    /// </summary>
    bool _PrizesEnabled;
    DateTime _PrizeLastClaimedTime;
    /// <summary>
    /// Recomputed each frame in Update, and it gates both ShowPrizePanel and
    /// ClaimPrizeButtonPressed.
    /// </summary>
    bool _CanClaimPrize;

    public GameObject _LivesButton;
    public Text _LivesButtonText;
    public Image _LivesImage;

    public GameObject _LoggedInPanel;
    public InputField _UserNameText;
    public InputField _ChangeUsername;
    public InputField _ChangePasswordOld;
    public InputField _ChangePasswordNew;
    public InputField _ChangeDisplayName;
    public GameObject _InviteButton;
    public bool _IsFacebook;
    public GameObject _TermsPanel;
    public Toggle _PrizesOptIn;
    public Toggle _TermsAcceptedToggle;
    /// <summary>
    /// Set only when a score post succeeds, and read as minutes by ShareFacebookFriends.
    /// </summary>
    float _LatestTime;
    public GameObject _RecoveryPanel;
    public InputField _ResetEmail;
    public InputField _ResetPassword;
    public InputField _ResetToken;
    
    public bool _LoggedIn;
    public GameObject _GamePanel;
    /// <summary>
    /// Starting interval in minutes, replaced by the server's INTERVAL property once LoadPrizeTimer
    /// gets a reply.
    /// </summary>
    int _TimeInMinutesBetweenPrizes = 10;
    public int _Lives = 3;
    public int _MaxLives = 3;
    /// <summary>
    /// Leaderboard short code; SubmitScore rewrites it as "R" plus the race number (race 2 gives
    /// "R2"), and ShowLeaderboards then queries that board.
    /// </summary>
    public string _RaceID = "R1";
    public string userEmail = "blank";

    private void Awake()
    {
        Instance = this;
        // Must run before LogoutButtonPressed below, because logout casts Social.Active to the
        // Play Games platform that this call activates.
        GooglePlayGames.PlayGamesPlatform.Activate();
        NewHighScoreMessage.Listener += HighScoreMessageHandler;
        Facebook.Unity.FB.Init();
        // Starts from a signed-out state: resets the SDK, clears names, hides the invite and prize
        // buttons and deletes the AuthenticateDevice key.
        LogoutButtonPressed();
        // On first run the stored value is seeded with _MaxLives while _Lives keeps its field
        // default; either way UpdateLives below clamps, saves and redraws it.
        if(PlayerPrefs.HasKey("_Lives"))
        {
            _Lives = PlayerPrefs.GetInt("_Lives");
            
        }
        else
        {
            PlayerPrefs.SetInt("_Lives", _MaxLives);
            PlayerPrefs.Save();
            
        }
        UpdateLives();
    }

    public void GarageSceneLoaded()
    {
        _MainPanel.SetActive(true);
        _GamePanel.SetActive(false);
    }

    void HighScoreMessageHandler(NewHighScoreMessage message)
    { 
        Debug.Log("NEW HIGH SCORE \n " + message.LeaderboardName);
        // Each high score message awards one life through the Lives branch of ShowPopup.
        ShowPopup("New High Score \n " + message.LeaderboardName, Prizes.Lives, 1);
    }
	void HandleGameSparksMessageReceived(GSMessage message)
	{
		Debug.Log(message.JSONString);
	}

    void Update()
    {
        // Any held key closes an open popup or leaderboard.
        if(_PopupPanel.activeSelf && Input.anyKey)
        {
            _PopupPanel.SetActive(false);
        }
        if(_LeaderboardPanel.activeSelf && Input.anyKey)
        {
            _LeaderboardPanel.SetActive(false);
        }
        // Build index 0 is handled as the menu scene; until login, Update leaves its panels alone.
        if (SceneManager.GetActiveScene().buildIndex == 0)
        {
            if (!_LoggedIn)
            {
                return;
            }
            if (!_MainPanel.activeSelf)
            {
                _MainPanel.SetActive(true);
            }
            if (_PrizesEnabled)
            {
                // Example: with an interval of 10 and a claim 4.5 minutes ago, the button reads
                // "Next Prize In:" and 5 Mins, because (int) truncates 5.5; the check is strictly
                // greater, so at exactly 10 minutes the prize is still locked.
                TimeSpan difference = DateTime.Now - _PrizeLastClaimedTime;
                if (difference.TotalMinutes > _TimeInMinutesBetweenPrizes)
                {
                    _CanClaimPrize = true;
                    _PrizeButtonText.text = "Claim Prize";
                }
                else
                {
                    _CanClaimPrize = false;
                    _PrizeButtonText.text = "Next Prize In:\n" + (int)(_TimeInMinutesBetweenPrizes -  difference.TotalMinutes) + " Mins";
                }
            }
        }
        else
        {
            // Outside the menu scene a time scale of 0 is handled as paused, which shows the main
            // panel in place of the game panel; only the last SetActive in a frame matters.
            if(_MainPanel.activeSelf)
            {
                _MainPanel.SetActive(false);
            }
            if(Time.timeScale > 0)
            {
                _GamePanel.SetActive(true);
                _MainPanel.SetActive(false);
            }
            else
            {
                _MainPanel.SetActive(true);
                _GamePanel.SetActive(false);
            }
        }


    }

    //facebook stuff//

    protected void HandleResult(Facebook.Unity.IResult result)
    {
        // Callback for the app invite in InviteFacebookFriends. Only a result with no error, not
        // cancelled and with a non-empty raw result shows the popup, which also grants one life.
        if (result == null)
        {
            return;
        }
        if (!string.IsNullOrEmpty (result.Error)) 
		{
        }
		else if (!result.Cancelled) 
		{
            if (!string.IsNullOrEmpty(result.RawResult))
            {
                ShowPopup("Friend Invite Successful", Prizes.Lives, 1);
            }
            else
            {
            }
		}
    }

    //LEADERBOARDS//
    public void ShowLeaderboards()
    {
        // An unauthenticated player gets the login panel, or the logged-in panel if _UserNameText
        // still holds a name.
        if (!GS.Authenticated)
        {
            ShowLoginPanel();
            return;
        }
        new LeaderboardDataRequest().SetLeaderboardShortCode(_RaceID).SetEntryCount(10).Send( (leadResponse) => 
        {
            if (leadResponse.HasErrors)
            {
                Debug.Log("Leaderboard data retrieval failed ...");
                ShowPopup("Leaderboard data retrieval failed ...");
            }
            else 
            {
                Debug.Log( "Leaderboard data retrieval succeeded ..." + leadResponse );
                _LeaderboardPanel.SetActive(true);
                // The three text columns are cleared and then filled in parallel, one line per
                // entry, so rows line up by position.
                _LeaderBoardTextRank.text = string.Empty;
                _LeaderBoardTextName.text = string.Empty;
                _LeaderBoardTextTime.text = string.Empty;
                foreach ( var data in leadResponse.Data )
                {
                    // TIME is parsed as whole minutes, so 75 shows as 01:15:00 and the seconds are
                    // always 00; int.Parse throws on non-integer text. Hours excludes days, so
                    // 1500 minutes shows as 01:00:00.
                    string timeString = data.JSONData["TIME"].ToString();
                    TimeSpan time = TimeSpan.FromMinutes(int.Parse(timeString));
                    string displayTime = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);

                    string displayName = data.UserName;
                    if(string.IsNullOrEmpty(displayName))
                    {
                        displayName = "NoName";
                    }
                    
                    _LeaderBoardTextRank.text += "Rank: " + data.Rank.ToString() + "\n";
                    _LeaderBoardTextName.text += "UserName: " + displayName + "\n";
                    _LeaderBoardTextTime.text += "Time: " + displayTime + "\n";
                }
            }
        } );
    }

    /// <summary>
    /// The event key is built from the race, for example "SUBMIT_TIME_R2". The score is cast to
    /// long, so 83.7 is posted as 83, while _LatestTime keeps 83.7. _RaceID changes even if the
    /// post fails.
    /// </summary>
    public void SubmitScore(int raceNumber, float score)
    {

        //SET RACE NUMBER//
        _RaceID = "R" + raceNumber;

        //POST SCORE//
        Debug.Log( "Posting Score To Leaderboard..." );
        new LogEventRequest()
        .SetEventKey( "SUBMIT_TIME_" + _RaceID )
        .SetEventAttribute("TIME", (long)score)
         .Send( (response) => 
        {
            if(!response.HasErrors)
            {
                Debug.Log( "Score Posted Sucessfully..." );
                _LatestTime = score;
            }
            else
            {
                Debug.Log( "Error Posting Score..." );
            }
        } );

    }

    //PLAYER ACCOUNTS//
    public void AcceptTermsButton()
    {
        // Second step of registration, reached after RegisterButtonPressed has checked the fields
        // and opened this terms panel.
        if(!_TermsAcceptedToggle.isOn)
        {
            ShowPopup("Please check the terms option");
            return;
        }
        _TermsPanel.SetActive(false);
        // On success the new credentials are copied into the login fields and
        // AuthenticateUserPressed logs in. The details event is sent straight after that call
        // returns, not from its callback. Toggle states go as 0 or 1 through Convert.ToInt32.
        new RegistrationRequest().SetDisplayName(_RegisterDisplayName.text).SetPassword(_RegisterPassword.text).SetUserName(_RegisterUsername.text).Send((response) => {
        if (!response.HasErrors)
        {
            Debug.Log("Player Registered");
            _Username.text = _RegisterUsername.text;
            _Password.text = _RegisterPassword.text;
            //save details in gamesparks and authenticate//
            AuthenticateUserPressed();

            //set panels//
            _RegisterPanel.SetActive(false);
            _LoggedInPanel.SetActive(false);

            //save email and CMS data//
            new LogEventRequest()
            .SetEventKey("SAVE_PLAYER_DETAILS")
            .SetEventAttribute("EMAIL", _RegisterEmail.text)
            .SetEventAttribute("FIRSTNAME", _RegisterFirstname.text)
            .SetEventAttribute("LASTNAME", _RegisterLastname.text)
            .SetEventAttribute("DOB", _DOBPicker.SelectedDate.ToDateString())
            .SetEventAttribute("TERMS", "true")
            .SetEventAttribute("OPTIN", Convert.ToInt32(_OptInToggle.isOn))
            .SetEventAttribute("PRIZES", Convert.ToInt32(_PrizesOptIn.isOn))
            .Send((detailsResponse) =>
            {
            });
            userEmail = _RegisterEmail.text;
        }
        else
        {
            Debug.Log("Error Registering Player");
            // A USERNAME error of "TAKEN" gets its own message; every other registration error
            // gets the generic one.
            if(response.Errors.GetString("USERNAME")=="TAKEN")
            {
                Debug.Log("Username already in use, please choose a different one");
                    ShowPopup("Username already in use, please choose a different one");
            }
            else
            {
                ShowPopup("Error Registering Player");
            }
        }
        });
    }
    /// <summary>
    /// Fields are checked in order, and only the first empty one is reported.
    /// </summary>
    public void RegisterButtonPressed()
    {
        // check that all fields are entered //
        if(string.IsNullOrEmpty(_RegisterUsername.text))
        {
            ShowPopup("Please enter a username");
            return;
        }
        if(string.IsNullOrEmpty(_RegisterDisplayName.text))
        {
            ShowPopup("Please enter a display name");
            return;
        }
        if(string.IsNullOrEmpty(_RegisterEmail.text))
        {
            ShowPopup("Please enter email address");
            return;
        }
        if(string.IsNullOrEmpty(_RegisterFirstname.text))
        {
            ShowPopup("Please enter a first name");
            return;
        }
        if(string.IsNullOrEmpty(_RegisterLastname.text))
        {
            ShowPopup("Please enter a last name");
            return;
        }
        // open terms //
        _RegisterPanel.SetActive(false);
        _TermsPanel.SetActive(true);
    }
    /// <summary>
    /// _UserNameText holding a name is what ShowLoginPanel uses to tell a signed-in player apart,
    /// so success fills it and failure clears it.
    /// </summary>
    public void AuthenticateUserPressed()
    {
        new AuthenticationRequest().SetUserName(_Username.text).SetPassword(_Password.text).Send((response) => {
        if (!response.HasErrors)
        {
            Debug.Log("Player Authenticated...");
            _LoginButtonText.text = "Logged In:\n" + response.DisplayName;
            _LoginPanel.SetActive(false);
            _UserNameText.text = response.DisplayName;
            LoadPrizeTimer();
             _LoggedIn = true;
        }
        else
        {
            Debug.Log("Error Authenticating Player...");
            ShowPopup("Error Authenticating Player");
            _UserNameText.text = string.Empty;
        }
        });
    }
    public void AuthenticateDevicePressed()
    {
        // On success the PlayerPrefs flag AuthenticateDevice is set to 1; LogoutButtonPressed
        // deletes it.
        new DeviceAuthenticationRequest().SetDisplayName("Device").Send((response) => 
        {
        if (!response.HasErrors)
        {
            Debug.Log("Device Authenticated...");
            _LoginButtonText.text = "Logged In:\nDevice";
            _LoginPanel.SetActive(false);
            _UserNameText.text = "Device";
            LoadPrizeTimer();
            _LoggedIn = true;
            PlayerPrefs.SetInt("AuthenticateDevice", 1);
            PlayerPrefs.Save();
        }
        else
        {
            Debug.Log("Error Authenticating Device...");
            ShowPopup("Error Authenticating Device");
            _UserNameText.text = string.Empty;
        }
        });
    }
    /// <summary>
    /// Works together with ConnectFacebookToGameSparks: if the SDK is still not initialized when
    /// that callback runs, it calls back here, and this calls FB.Init again, until initialization
    /// is done.
    /// </summary>
    public void AuthenticateFacebookPressed()
    {
        Debug.Log("Connecting Facebook With GameSparks...");
        if(!Facebook.Unity.FB.IsInitialized)
        {
            Debug.Log("Initializing Facebook...");
            Facebook.Unity.FB.Init(ConnectFacebookToGameSparks);
        }
        else
        {
            Facebook.Unity.FB.ActivateApp ();
            ConnectFacebookToGameSparks ();
        }
    }
    void ConnectFacebookToGameSparks()
    {
        if(Facebook.Unity.FB.IsInitialized)
		{
			// Signal an app activation App Event
			Facebook.Unity.FB.ActivateApp ();
            // Continue with Facebook SDK
            Debug.Log("Logging Into Facebook...");
            // Read permissions requested at login.
            var perms = new List<string>(){"public_profile", "email", "user_friends"};

            Facebook.Unity.FB.LogInWithReadPermissions(perms, result => {
                if (Facebook.Unity.FB.IsLoggedIn == true)
                {
                    Debug.Log("Logged In, Connecting GS via FB..");
                    // The GameSparks connect request uses the current Facebook access token, so it
                    // is only sent once FB.IsLoggedIn is true.
                    new FacebookConnectRequest().SetAccessToken(Facebook.Unity.AccessToken.CurrentAccessToken.TokenString)
                    .SetDoNotLinkToCurrentPlayer(false)
                    .SetSwitchIfPossible(true)
                    .Send( (fbauth_response) =>
                    {
                        if(!fbauth_response.HasErrors)
                        {
                            _LoginButtonText.text = "Logged In:\n" + fbauth_response.DisplayName;
                            _LoginPanel.SetActive(false);
                            _UserNameText.text = fbauth_response.DisplayName;
                             LoadPrizeTimer();
                            // Only this path sets _IsFacebook and shows the invite button; logout
                            // reverses both.
                            _InviteButton.SetActive(true);
                            _IsFacebook = true;
                            _LoggedIn = true;
                        }
                        else
                        {
                            Debug.LogWarning(fbauth_response.Errors.JSON);
                            _UserNameText.text = string.Empty;
                        }
                    });
                }
                else
                {
                    Debug.LogWarning("Facebook Login Failed:" + result.Error);
                }
            });
        }   
        else
        {
            AuthenticateFacebookPressed();
        }
        
    }
    public void AuthenticateGooglePressed()
    {
        Debug.Log("AuthenticateGooglePressed");
        // Authenticates through the active social platform, which Awake set to Play Games; a
        // failed sign-in does nothing.
        Social.localUser.Authenticate((bool success) => {
            if (success)
            {
                GoogleGameSparksLogin();
            }
        });
    }
	/// <summary>
	/// Sends the Play Games ID token to GameSparks. Success updates the same login UI as the other
	/// paths but does not call LoadPrizeTimer, so the prize fields keep their earlier values;
	/// errors are ignored.
	/// </summary>
	void GoogleGameSparksLogin(){
		new GooglePlusConnectRequest ().SetAccessToken(GooglePlayGames.PlayGamesPlatform.Instance.GetIdToken()).Send((googleAuthResponse) => {
			if (!googleAuthResponse.HasErrors) {
				_LoginButtonText.text = "Logged In:\n" + googleAuthResponse.DisplayName;
				_LoginPanel.SetActive(false);
				_UserNameText.text = googleAuthResponse.DisplayName;
				_LoggedIn = true;
			}
		});
	}
    public void AuthenticateTwitterButtonPressed()
    {
        // Connects with fixed token strings; on failure it clears the name so ShowLoginPanel
        // offers the login panel again.
        new GameSparks.Api.Requests.TwitterConnectRequest ()
        .SetAccessSecret("TWITTER_ACCESS_SECRET_PLACEHOLDER")
        .SetAccessToken("TWITTER_ACCESS_TOKEN_PLACEHOLDER")
        .Send((response) => {
            if (!response.HasErrors)
            {
                _LoginButtonText.text = "Logged In:\n" + response.DisplayName;
                _LoginPanel.SetActive(false);
                _UserNameText.text = response.DisplayName;
                _LoggedIn = true;
            }
            else
            {
                Debug.Log("Error Authenticating Twitter...");
                ShowPopup("Error Authenticating Twitter");
                _UserNameText.text = string.Empty;
            }
		});
    }

	//PASSWORD RESET//
    public void RecoveryButtonPressed()
    {
        _RecoveryPanel.SetActive(true);
        _LoginPanel.SetActive(false);
    }
    public void SendRecoveryEmail()
    {
        if(string.IsNullOrEmpty(_ResetEmail.text))
        {
            ShowPopup("Please enter a recovery email");
            return;
        }
        
        // The recovery request travels as script data on an authentication request under a fixed
        // account. The response is ignored, so the player gets no confirmation either way.
        var data = new GameSparks.Core.GSRequestData()
       .AddString("action", "passwordRecoveryRequest")
       .AddString("email", _ResetEmail.text);

            new AuthenticationRequest()
           .SetUserName("recovery_user")
           .SetPassword("RECOVERY_PASSWORD_PLACEHOLDER")
           .SetScriptData(data)
           .Send( (response) => { 
       });
    }
    public void ResetButtonPressed()
    {

        // Both fields must be filled; the reset is then sent the way SendRecoveryEmail sends its
        // request, and the reply is not read.
        if(string.IsNullOrEmpty(_ResetToken.text))
        {
            ShowPopup("Please enter the reset token");
            return;
        }
        if(string.IsNullOrEmpty(_ResetPassword.text))
        {
            ShowPopup("Please enter a new password");
            return;
        }

        var data = new GameSparks.Core.GSRequestData()
       .AddString("action", "resetPassword")
       .AddString("token", _ResetToken.text)
       .AddString("password", _ResetPassword.text);

            new AuthenticationRequest()
           .SetUserName("recovery_user")
           .SetPassword("RECOVERY_PASSWORD_PLACEHOLDER")
           .SetScriptData(data)
           .Send( (response) => { 
       });
    }
	//ACCOUNT DETAILS//
	public void ChangeUserNameButtonPressed()
    {
        // Errors from this and the other two detail changes are shown as the raw error JSON in the
        // popup.
        new ChangeUserDetailsRequest()
        .SetUserName(_ChangeUsername.text)
        .Send( (response) => {
            if (!response.HasErrors)
            {
                ShowPopup("Username Changed");
            }
            else
            {
                ShowPopup(response.Errors.JSON);
            }
        });
    }
    public void ChangeDisplayButtonPressed()
    {
        new ChangeUserDetailsRequest()
       .SetDisplayName(_ChangeDisplayName.text)
       .Send( (response) => {
            if (!response.HasErrors)
            {
                // On success the new display name is copied into the login button and
                // _UserNameText, as a fresh login would do.
                _LoginButtonText.text = "Logged In:\n" + _ChangeDisplayName.text;
                _LoginPanel.SetActive(false);
                _UserNameText.text = _ChangeDisplayName.text;
            }
            else
            {
                ShowPopup(response.Errors.JSON);
            }
        });
    }
    public void ChangePasswordButtonPressed()
    {
        new ChangeUserDetailsRequest()
       .SetNewPassword(_ChangePasswordNew.text)
       .SetOldPassword(_ChangePasswordOld.text)
       .Send( (response) => {
            if (!response.HasErrors)
            {
                ShowPopup("Password Changed");
            }
            else
            {
                ShowPopup(response.Errors.JSON);
            }
        });
    }
    /// <summary>
    /// Needs Social.Active to be the Play Games platform that Awake activates; with any other
    /// platform the cast throws. The prize fields are not reset, but the prizes button is hidden.
    /// </summary>
    public void LogoutButtonPressed()
    {
		((GooglePlayGames.PlayGamesPlatform)Social.Active).SignOut();
        if(Facebook.Unity.FB.IsLoggedIn == true)
        {
            Facebook.Unity.FB.LogOut();
        }
        GS.Reset();
        _LoggedInPanel.SetActive(false);
		_LoginButtonText.text = "Log In";
        _PrizeButtonText.text = string.Empty;
        _UserNameText.text = string.Empty;
        _InviteButton.SetActive(false);
        _IsFacebook = false;
        _PrizesButton.SetActive(false);
       _LoggedIn = false;
       PlayerPrefs.DeleteKey("AuthenticateDevice");
       PlayerPrefs.Save();
    }

    //POPUPS//
    public void ShowLoginPanel()
    {
        // An empty _UserNameText means nobody is signed in, since every login failure and logout
        // clears it.
        if(string.IsNullOrEmpty(_UserNameText.text))
        {
           _LoginPanel.SetActive(true);
        }
        else
        {
            _LoggedInPanel.SetActive(true);
        }
    }

	public void ShowRegisterPanel()
	{
         _RegisterPanel.SetActive(true);
	}
    /// CUSTOM //
    public enum Prizes
    {
        None,
        Lives,
        Cars
    }
    /// <summary>
    /// A Lives prize adds the amount to the text and changes lives through UpdateLives. For
    /// example, a high score on R1 reads "New High Score", then R1, then "You Won Extra Lives 1". A
    /// Cars prize only changes the text.
    /// </summary>
    public void ShowPopup(string text, Prizes prize = Prizes.None, int amount = 0)
    {
        _PopupPanel.SetActive(true);
        _PopupText.text = text;
        switch (prize)
        {
            case Prizes.Lives:
                _PopupText.text += "\nYou Won Extra Lives " + amount;
                UpdateLives(amount);
                break;
            case Prizes.Cars:
                _PopupText.text += "\nYou Won Extra Cars ";
                break;
            default:

                break;

        }
        
    }

    /// <summary>
    /// Opens only while Update has marked a prize as claimable.
    /// </summary>
    public void ShowPrizePanel()
    {
        if(_CanClaimPrize == false)
        {
            return;
        }
        _PrizePanel.SetActive(true);
    }

    public void ClaimPrizeButtonPressed()
    {
        if(_CanClaimPrize == false)
        {
            return;
        }
         // The date goes as DateTime.Now.ToString() in the device's current culture;
         // LoadPrizeTimer parses it back with Convert.ToDateTime.
         new LogEventRequest()
         .SetEventKey("SAVE_PLAYER_PRIZE")
         .SetEventAttribute("DATE", System.DateTime.Now.ToString())
         .Send((response) => 
        {
            if(!response.HasErrors)
            {
                Debug.Log("Player Saved To GameSparks...");
                // The local claim time is updated on success, so the countdown shows on the next
                // frame without reloading from the server.
                _PrizeLastClaimedTime = System.DateTime.Now;
                ShowPopup("Well Done!", Prizes.Cars);
            }
            else
            {
                Debug.Log("Error Saving Player Data...");
            }
        });
    }

    public void LoadPrizeTimer()
    {
        new GetPropertyRequest ()
        .SetPropertyShortCode("INTERVAL")
        .Send( (response) => 
        {
            // Replaces the default of 10 minutes when the server sends an interval; this reply and
            // the player details below may arrive in either order.
            if (!response.HasErrors)
            {
                // If Property is null or has no Interval key, the ?. and ?? keep the current
                // value.
                _TimeInMinutesBetweenPrizes = response.Property?.GetInt("Interval") ?? _TimeInMinutesBetweenPrizes;
            }
        } );

     

        new LogEventRequest()
        .SetEventKey("LOAD_PLAYER_DETAILS")
        .Send((response) => 
        {
            if(!response.HasErrors)
            {
                Debug.Log("Recieved Player Data From GameSparks...");
                GSData playerData = response.ScriptData.GetGSData("player_Data");
                 // Reset before reading, so a reply without player data leaves prizes disabled.
                 _PrizesEnabled = false;
                if(playerData != null)
                {
                    string dateString = playerData.GetString ("playerDate");
                    // Convert.ToDateTime returns DateTime.MinValue for a null string, which makes
                    // the prize claimable at once when prizes are enabled.
                    _PrizeLastClaimedTime = Convert.ToDateTime(dateString);
                    userEmail = playerData.GetString("playerEmail");
                    int prizeEnabled = (int)playerData.GetInt("playerPrizes");
                    _PrizesEnabled = prizeEnabled > 0;
                }
                else
                {
                    // A past date, so the elapsed time exceeds any interval.
                    _PrizeLastClaimedTime = new DateTime(1990, 1, 1);
                }

                _PrizesButton.SetActive(_PrizesEnabled);
            }
            else
            {
                Debug.Log("Error Loading Player Data...");
            }
        });


    }

    /// <summary>
    /// Example: with 1 life, a change of +3 and _MaxLives 3, the sum 4 is clamped to 3 and the fill
    /// becomes 1.0. At 0 lives the button reads "Add fuel" and the fill is 0. The float cast avoids
    /// integer division, which would give 0 for 2/3.
    /// </summary>
    public void UpdateLives(int livesChange = 0)
    {
        _Lives += livesChange;
        _Lives = Mathf.Clamp(_Lives, 0, _MaxLives);
        PlayerPrefs.SetInt("_Lives", _Lives);
        PlayerPrefs.Save();
        _LivesButtonText.text = string.Empty;
        if(_Lives == 0)
        {
            _LivesButtonText.text = "Add fuel";
        }
        _LivesImage.fillAmount = (float)_Lives / _MaxLives;
    }

    public void LivesButtonPressed()
    {
        // Only at zero lives: it calls ShowRewardVideo and then adds 3 lives as soon as that call
        // returns.
        if(_Lives == 0)
        {
            ChartBoostManager.Instance.ShowRewardVideo();
            UpdateLives(3);
        }
        
        
    }

    public void InviteFacebookFriends()
    {
        // Needs an active Facebook login; the invite result goes to HandleResult.
        if(!Facebook.Unity.FB.IsLoggedIn)
        {
            return;
        }
        Facebook.Unity.FB.Mobile.AppInvite(
        new System.Uri("https://invite.example/app"),
        null,
        HandleResult);
    }

    public void ShareFacebookFriends()
    {
        // _LatestTime is read as minutes with a fractional part kept, so 83.7 formats as 01:23:42,
        // unlike the whole-minute leaderboard times.
        TimeSpan time = TimeSpan.FromMinutes(_LatestTime);
        string displayTime = string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
      Facebook.Unity.FB.FeedShare(
      string.Empty,
      new System.Uri("https://developers.facebook.com/"),
      "Check out my time!",
      "Race " + _RaceID,
      "Time " + displayTime,
      new System.Uri("http://i.imgur.com/zkYlB.jpg"),
      string.Empty,
      null
      );
    }
}
