using System.Text.RegularExpressions;
using Facebook.Unity;
using GameSparks.Core;
using GooglePlayGames;
using UnityEngine;
using Xunit;

// PlayerPrefs, the server and the sign-in stand-ins are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test drives the menu the way the example host does: a command, then a frame.
public class JobTests
{
    /// <summary>
    /// A new menu for each test, built through the same Awake as the host.
    /// </summary>
    readonly GameSparksManager _Menu = Host.Build();

    /// <summary>
    /// Null while the popup panel is hidden, so a dismissed popup reads as null rather than its
    /// stale text.
    /// </summary>
    string Popup => _Menu._PopupPanel.activeSelf ? _Menu._PopupText.text : null;

    void Run(params string[] lines)
    {
        foreach (var line in lines)
        {
            Host.Run(_Menu, line);
        }
    }

    static string Captured(Action action)
    {
        // The old writer is put back in finally, so a failing command doesn't leave later output
        // redirected.
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    // Registers through the register and terms panels; the display name is the username in capitals.
    string Register(string name = null, bool prizes = false)
    {
        // "p" followed by eight hex digits keeps tests from clashing on the shared server, where a
        // repeated username is taken.
        name ??= "p" + Guid.NewGuid().ToString("N")[..8];
        Run("ShowRegisterPanel", "set _RegisterUsername " + name, "set _RegisterPassword pw", "set _RegisterDisplayName " + name.ToUpper(),
            "set _RegisterEmail " + name + "@mail.test", "set _RegisterFirstname Ann", "set _RegisterLastname Lee", "set _PrizesOptIn " + prizes,
            "RegisterButtonPressed", "set _TermsAcceptedToggle true", "AcceptTermsButton");
        return name;
    }

    void LogIn(string name, string password)
    {
        // Logging out first means the sign-in starts with no session, whatever the earlier steps
        // left.
        Run("LogoutButtonPressed", "set _Username " + name, "set _Password " + password, "AuthenticateUserPressed");
    }

    [Fact]
    public void Start_IsSignedOut_AndSeedsLivesOnceThenKeepsThem()
    {
        // With the key gone, Build has to seed three lives.
        PlayerPrefs.DeleteKey("_Lives");
        var menu = Host.Build();
        Assert.Equal("Log In", menu._LoginButtonText.text);
        Assert.False(menu._PrizesButton.activeSelf || menu._InviteButton.activeSelf);
        Assert.Equal(3, PlayerPrefs.GetInt("_Lives"));
        Assert.Equal(1f, menu._LivesImage.fillAmount);
        // The lost life must survive into the next Build through PlayerPrefs: 2 lives and a fill
        // of 2/3, compared to three decimals.
        menu.UpdateLives(-1);
        var next = Host.Build();
        Assert.Equal(2, next._Lives);
        Assert.Equal(2f / 3, next._LivesImage.fillAmount, 3);
    }

    [Fact]
    public void Lives_AreClamped_AndRefilledByARewardVideoAtZero()
    {
        // Lives stay within 0 to 3: plus 5 from 3 stays 3, minus 9 gives 0.
        Run("UpdateLives 5");
        Assert.Equal(3, _Menu._Lives);
        Run("UpdateLives -9");
        Assert.Equal(0, _Menu._Lives);
        Assert.Equal("Add fuel", _Menu._LivesButtonText.text);
        // At zero the lives button plays a reward video, seen as the ChartBoost stub's log line,
        // and refills to 3.
        Assert.Contains("reward video", Captured(() => Run("LivesButtonPressed")));
        Assert.Equal(3, _Menu._Lives);
        Assert.Equal(1f, _Menu._LivesImage.fillAmount);
    }

    [Fact]
    public void Panels_FollowSignInState_ScenesAndKeys()
    {
        Run("ShowLoginPanel");
        Assert.True(_Menu._LoginPanel.activeSelf);
        // Once signed in, ShowLoginPanel opens the logged-in panel instead.
        Run("AuthenticateDevicePressed", "ShowLoginPanel");
        Assert.True(_Menu._LoggedInPanel.activeSelf);
        try
        {
            Run("scene 1");
            Assert.True(_Menu._GamePanel.activeSelf && !_Menu._MainPanel.activeSelf);
            // Time.timeScale is static, so finally puts it back to 1 for later tests.
            Run("timescale 0");
            Assert.True(_Menu._MainPanel.activeSelf && !_Menu._GamePanel.activeSelf);
        }
        finally
        {
            Run("timescale 1");
        }
        // Going back to scene 0 leaves the game panel up; GarageSceneLoaded brings back the main
        // panel.
        Run("scene 1", "scene 0");
        Assert.True(_Menu._GamePanel.activeSelf);
        Run("GarageSceneLoaded");
        Assert.True(_Menu._MainPanel.activeSelf && !_Menu._GamePanel.activeSelf);
        Run("ShowPopup hi");
        Assert.Equal("hi", Popup);
        // A key held during a frame closes the popup.
        Run("key");
        Assert.Null(Popup);
    }

    [Fact]
    public void Register_ChecksFieldsAndTerms_ThenSignsInWithDetailsSaved()
    {
        Run("ShowRegisterPanel", "RegisterButtonPressed");
        Assert.Equal("Please enter a username", Popup);
        Run("set _RegisterUsername x", "set _RegisterDisplayName x", "set _RegisterEmail x", "set _RegisterFirstname x", "RegisterButtonPressed");
        Assert.Equal("Please enter a last name", Popup);
        Run("AcceptTermsButton");
        Assert.Equal("Please check the terms option", Popup);
        string name = Register(prizes: true);
        Assert.Equal("Logged In:\n" + name.ToUpper(), _Menu._LoginButtonText.text);
        Assert.True(_Menu._PrizesButton.activeSelf);
        Run("LogoutButtonPressed");
        // The same username a second time: the server's TAKEN error is shown as this message.
        Register(name);
        Assert.Equal("Username already in use, please choose a different one", Popup);
    }

    [Fact]
    public void Login_WithTheRightPassword_WrongOneShowsAnError()
    {
        string name = Register();
        LogIn(name, "wrong");
        Assert.Equal("Error Authenticating Player", Popup);
        Assert.False(GS.Authenticated);
        LogIn(name, "pw");
        Assert.Equal("Logged In:\n" + name.ToUpper(), _Menu._LoginButtonText.text);
    }

    [Theory]
    [InlineData("AuthenticateDevicePressed", "Device")]
    [InlineData("AuthenticateGooglePressed", "Google Player")]
    [InlineData("AuthenticateTwitterButtonPressed", "TWITTER_ACCESS_TOKEN_PLACEHOLDER")]
    public void ProviderLogin_SignsInWithTheLinkedName(string button, string name)
    {
        Run(button);
        Assert.Equal("Logged In:\n" + name, _Menu._LoginButtonText.text);
        Assert.True(GS.Authenticated);
    }

    [Fact]
    public void TwitterLogin_FailingOnTheServer_StaysSignedOut()
    {
        // Offline is static, so finally clears it even when the command throws.
        GameSparks.Api.GameServer.Offline = true;
        try
        {
            Run("AuthenticateTwitterButtonPressed");
        }
        finally
        {
            GameSparks.Api.GameServer.Offline = false;
        }
        Assert.Equal("Error Authenticating Twitter", Popup);
        Assert.Equal("Log In", _Menu._LoginButtonText.text);
        Assert.False(_Menu._LoggedIn);
    }

    [Fact]
    public void FacebookLogin_SignsInWithTheLinkedName_AndShowsInvite()
    {
        Run("AuthenticateFacebookPressed");
        Assert.Equal("Logged In:\nFacebook Player", _Menu._LoginButtonText.text);
        Assert.True(_Menu._InviteButton.activeSelf);
    }

    [Fact]
    public void Logout_DropsEverySignIn()
    {
        Run("AuthenticateGooglePressed", "AuthenticateFacebookPressed", "LogoutButtonPressed");
        // Facebook, the server session and the invite button are all cleared, and Google's token
        // is gone.
        Assert.False(FB.IsLoggedIn || GS.Authenticated || _Menu._InviteButton.activeSelf);
        Assert.Null(PlayGamesPlatform.Instance.GetIdToken());
        Assert.Equal("Log In", _Menu._LoginButtonText.text);
    }

    [Fact]
    public void Leaderboard_RanksBestTimesFastestFirst_AndANewBestGivesALife()
    {
        // While signed out, the leaderboard button leads to the login panel.
        Run("ShowLeaderboards");
        Assert.True(_Menu._LoginPanel.activeSelf && !_Menu._LeaderboardPanel.activeSelf);
        string slow = Register();
        // A life is lost, then this player's first time on board 7 is a new best: the popup names
        // R7 and lives are back at 3.
        Run("UpdateLives -1", "SubmitScore 7 95.5");
        Assert.Equal("New High Score \n R7\nYou Won Extra Lives 1", Popup);
        Assert.Equal(3, _Menu._Lives);
        // "key" clears the earlier popup; 120 is slower than the stored 95.5, so there is no new
        // best and no popup.
        Run("key", "SubmitScore 7 120");
        Assert.Null(Popup);
        Run("LogoutButtonPressed");
        string fast = Register();
        Run("SubmitScore 7 61", "ShowLeaderboards");
        // The 61 run ranks above the 95.5 one; the board shows 01:35:00 for 95.5, unlike the
        // 01:35:30 of the share test.
        Assert.Equal("Rank: 1\nRank: 2\n", _Menu._LeaderBoardTextRank.text);
        Assert.Equal("UserName: " + fast.ToUpper() + "\nUserName: " + slow.ToUpper() + "\n", _Menu._LeaderBoardTextName.text);
        Assert.Equal("Time: 01:01:00\nTime: 01:35:00\n", _Menu._LeaderBoardTextTime.text);
    }

    [Fact]
    public void PasswordReset_WithTheMailedToken_LetsTheNewPasswordLogIn()
    {
        string name = Register();
        Run("LogoutButtonPressed", "RecoveryButtonPressed", "SendRecoveryEmail");
        Assert.Equal("Please enter a recovery email", Popup);
        string mail = Captured(() => Run("set _ResetEmail " + name + "@mail.test", "SendRecoveryEmail"));
        string token = Regex.Match(mail, "Mail to " + name + "@mail.test: .* token is (\\w+)").Groups[1].Value;
        // The token is checked before the new password.
        Run("ResetButtonPressed");
        Assert.Equal("Please enter the reset token", Popup);
        Run("set _ResetToken " + token, "ResetButtonPressed");
        Assert.Equal("Please enter a new password", Popup);
        Run("set _ResetPassword pw2", "ResetButtonPressed");
        LogIn(name, "pw2");
        Assert.Equal("Logged In:\n" + name.ToUpper(), _Menu._LoginButtonText.text);
    }

    [Fact]
    public void AccountDetails_AreChanged_AndATakenUsernameShowsTheServerError()
    {
        string other = Register();
        Run("LogoutButtonPressed");
        string name = Register();
        Run("set _ChangeUsername " + other, "ChangeUserNameButtonPressed");
        // The server's error data is shown raw, as its JSON.
        Assert.Equal("{\"USERNAME\":\"TAKEN\"}", Popup);
        Run("set _ChangeUsername " + name + "x", "ChangeUserNameButtonPressed");
        Assert.Equal("Username Changed", Popup);
        Run("set _ChangeDisplayName Zed", "ChangeDisplayButtonPressed");
        Assert.Equal("Logged In:\nZed", _Menu._LoginButtonText.text);
        // "key" first clears the last popup, so the wrong-password error is a new one.
        Run("key", "set _ChangePasswordOld wrong", "set _ChangePasswordNew pw2", "ChangePasswordButtonPressed");
        Assert.StartsWith("{\"", Popup);
        Run("set _ChangePasswordOld pw", "ChangePasswordButtonPressed");
        Assert.Equal("Password Changed", Popup);
        // Both changes must hold: the new username with the new password signs in and still shows
        // Zed.
        LogIn(name + "x", "pw2");
        Assert.Equal("Logged In:\nZed", _Menu._LoginButtonText.text);
    }

    [Fact]
    public void Prize_IsClaimableWhenDue_ThenCountsDownTheServersInterval()
    {
        string name = Register(prizes: true);
        Assert.Equal("Claim Prize", _Menu._PrizeButtonText.text);
        Run("ShowPrizePanel");
        Assert.True(_Menu._PrizePanel.activeSelf);
        Run("ClaimPrizeButtonPressed");
        Assert.Equal("Well Done!\nYou Won Extra Cars ", Popup);
        Assert.Equal("Next Prize In:\n4 Mins", _Menu._PrizeButtonText.text);
        // After signing in again the countdown is unchanged, so the prize date comes back from the
        // server.
        LogIn(name, "pw");
        Assert.Equal("Next Prize In:\n4 Mins", _Menu._PrizeButtonText.text);
    }

    [Fact]
    public void InviteFriends_GivesALife()
    {
        // A completed Facebook invite gives back the lost life.
        Run("UpdateLives -1", "AuthenticateFacebookPressed", "InviteFacebookFriends");
        Assert.Equal("Friend Invite Successful\nYou Won Extra Lives 1", Popup);
        Assert.Equal(3, _Menu._Lives);
    }

    [Fact]
    public void ShareTime_NamesTheRaceAndTheLastPostedTime()
    {
        Run("AuthenticateFacebookPressed", "SubmitScore 3 95.5");
        // The stub's FeedShare only logs the post, so the captured console holds its text.
        string post = Captured(() => Run("ShareFacebookFriends"));
        Assert.Contains("Race R3", post);
        Assert.Contains("Time 01:35:30", post);
    }
}
