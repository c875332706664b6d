using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>From start to play, through the level the start builds and its commands.</summary>
public class FlowTests
{
    /// <summary>
    /// The Registration Button submits this login form as well as the register form, as these tests
    /// use it.
    /// </summary>
    static void LogIn(Play play, string email, string password)
    {
        play.Do("press Login Button");
        play.Do("type \"Email Field\" " + email);
        play.Do("type \"Password Field\" " + password);
        play.Do("press Registration Button");
    }

    [Fact]
    public void PlayLoginMenuShowsOnceTheNonceHasCome()
    {
        using (var play = new Play())
        {
            // The nonce is asserted straight after the constructor, before any stepping, so it is
            // in place once Play returns.
            Assert.NotNull(Talker.instance.nonce);
            play.Until(() => play.Screen.Contains("panel: Play Login Panel"));
            Assert.Contains("button Play Button: PLAY", play.Screen);
            Assert.Contains("button Login Button: LOGIN", play.Screen);
        }
    }

    [Fact]
    public void LoginSendsANoncedHashAndShowsTheScreenName()
    {
        using (var play = new Play(Play.StartSession))
        {
            LogIn(play, "tanker@example.com", "secret1");
            // Here and in the registration test, the expected screen name is the part of the email
            // before the @.
            Assert.True(play.Until(() => ApplicationState.instance.screenName == "tanker"));

            var login = play.Sent("newlogin")[0];
            Assert.Equal("tanker@example.com", login["user"]);
            // passwd must equal PasswordHash of the password, nonced with Talker's current nonce,
            // so the typed password itself never matches it.
            Assert.Equal(FeralUtils.NoncedPassword(FeralUtils.PasswordHash("secret1"), Talker.instance.nonce), login["passwd"]);
            // The loading screen goes once the map is there and the server has added the player's tank.
            Assert.True(play.Until(() => play.Screen.Contains("panel: Main Menu Panel")));
            // The main menu shows only after loading has finished.
            Assert.False(MapLoading.instance.loading);
            Assert.Contains("label Screen Name Label: tanker", play.Screen);
        }
    }

    [Fact]
    public void RefusedLoginShowsItsReasonTypedOrSaved()
    {
        // Maps a command name to the reason the server refuses it with.
        const string refuse = "{ \"refuse\": { \"newlogin\": \"Wrong password.\" } }";
        using (var play = new Play(refuse))
        {
            LogIn(play, "tanker@example.com", "wrong1");
            Assert.True(play.Until(() => play.Screen.Contains("label Please Wait Label: Wrong password.")));
        }
        // The second run reuses the credentials saved by the first: Play opens the Login form, and
        // the same refusal follows without any typing.
        using (var play = new Play(refuse, sameDevice: true))
        {
            play.Do("press Play Button");
            Assert.True(play.Until(() => play.Screen.Contains("label Title Label: Login")));
            Assert.True(play.Until(() => play.Screen.Contains("label Please Wait Label: Wrong password.")));
        }
    }

    [Fact]
    public void RegistrationChecksThePasswordThenSavesTheCredentialsForTheNextPlay()
    {
        using (var play = new Play())
        {
            play.Do("press Play Button");
            Assert.Contains("label Title Label: Register", play.Screen);
            play.Do("type \"Email Field\" new@example.com");
            play.Do("type \"Password Field\" abc");
            play.Do("press Registration Button");
            // The three-letter password is refused on the client: the label shows and no
            // registration goes out.
            Assert.Contains("label Password Info Label: Password too short.", play.Screen);
            Assert.Empty(play.Sent("registration"));

            play.Do("type \"Password Field\" secret1");
            play.Do("press Registration Button");
            // A successful registration shows up as the email saved in PlayerPrefs under "user".
            Assert.True(play.Until(() => PlayerPrefs.GetString("user") == "new@example.com"));
            Assert.Single(play.Sent("registration"));
        }
        // An empty session, with no events and no refusals.
        using (var play = new Play("{}", sameDevice: true))
        {
            play.Do("press Play Button");
            // On this device, Play sends a newlogin with the saved email without anything being
            // typed.
            Assert.True(play.Until(() => play.Sent("newlogin").Length == 1));
            Assert.Equal("new@example.com", play.Sent("newlogin")[0]["user"]);
            Assert.True(play.Until(() => ApplicationState.instance.screenName == "new"));
        }
    }

    [Fact]
    public void NameChangeChecksTheLengthThenSendsTheNewName()
    {
        using (var play = new Play(Play.StartSession))
        {
            LogIn(play, "tanker@example.com", "secret1");
            Assert.True(play.Until(() => play.Screen.Contains("label Screen Name Label: tanker")));
            play.Do("press Change Name Button");
            play.Do("type \"Player Name Field\" ab");
            play.Do("press Registration Button");
            // A two-letter name gets the too-short label and sends no changename.
            Assert.Equal("Player name too short.", GameController.instance.registrationHandler.infoPlayerNameLabel.Text);
            Assert.Empty(play.Sent("changename"));

            play.Do("type \"Player Name Field\" Rommel");
            play.Do("press Registration Button");
            // The accepted name must be sent and also answered with Success before Back is
            // pressed.
            Assert.True(play.Until(() => play.Sent("changename").Length == 1 && play.Screen.Contains("label Please Wait Label: Success.")));
            play.Do("press Back Button");
            Assert.True(play.Until(() => play.Screen.Contains("label Screen Name Label: Rommel")));
        }
    }

    [Fact]
    public void LoginStartsTheMapLoadingReportsTheDeviceAndPlaysOnceLoaded()
    {
        // The server adds the Map with its Location at the same coordinates as
        // GeometryTests.Origo.
        using (var play = new Play("{ \"events\": [ { \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"1\", \"id\": \"Map\", " +
                                   "\"components\": { \"Location\": { \"loc\": [60.17, 24.94] } } } ] }"))
        {
            LogIn(play, "tanker@example.com", "secret1");
            // These are awaited in order: loading starts, a single device_info goes out, then the
            // play state reaches Play.
            Assert.True(play.Until(() => MapLoading.instance.loading));
            Assert.True(play.Until(() => play.Sent("device_info").Length == 1));
            Assert.True(play.Until(() => ApplicationState.instance.playState == ApplicationState.PlayState.Play));
        }
    }

    [Fact]
    public void ErasingTheCacheDeletesTheSavedMapTiles()
    {
        using (var play = Play.OnTheStartMap())
        {
            // The start map leaves tiles in the cache; erasing it brings the size down to 0.
            Assert.True(ResourceCache.GetCacheSize() > 0);
            ResourceCache.EraseCache();
            Assert.Equal(0, ResourceCache.GetCacheSize());
        }
    }

    [Fact]
    public void GpsPositionIsReportedInPlayAndNothingBeforeIt()
    {
        using (var play = Play.OnTheStartMap())
        {
            // With no GPS fix, 150 steps send no location_update.
            Scene.Step(5 * 30);
            Assert.Empty(play.Sent("location_update"));
            play.Do("gps 61.4981 23.7625");
            Assert.True(play.Until(() => play.Sent("location_update").Length > 0));
            // Single also requires that exactly one update was sent for the fix.
            var update = play.Sent("location_update").Single();
            Assert.Equal(61.4981f, Convert.ToSingle(update["latitude"]));
            Assert.Equal(23.7625f, Convert.ToSingle(update["longitude"]));
        }
    }

    [Fact]
    public void LoginScreenAfterTheNameChangeShowsItsFieldsAndGivesUpOnAnUnansweredLogin()
    {
        using (var play = new Play(Play.StartSession))
        {
            LogIn(play, "tanker@example.com", "secret1");
            Assert.True(play.Until(() => play.Screen.Contains("label Screen Name Label: tanker")));
            play.Do("press Change Name Button");
            Assert.True(play.Until(() => play.Screen.Contains("label Title Label: Change Name")));
            // Opens the login input straight from the Change Name screen; both fields must be
            // shown.
            GameController.instance.ShowLoginInputScreen();
            Assert.Contains("field Email Field:", play.Screen);
            Assert.Contains("field Password Field:", play.Screen);

            // The first login's wait is over; the server then answers no more.
            Scene.Step(3 * 30);
            // From here on the server answers nothing, so the next login hangs.
            play.server.Stop();
            play.Do("type \"Email Field\" tanker@example.com");
            play.Do("type \"Password Field\" secret1");
            play.Do("press Registration Button");
            Assert.Contains("label Please Wait Label: Please wait...", play.Screen);
            // Within 540 steps the client gives up: the wait label is gone and the button is
            // enabled again.
            Scene.Step(18 * 30);
            Assert.DoesNotContain("Please Wait Label", play.Screen);
            Assert.True(GameController.instance.registrationHandler.registrationButton.controlIsEnabled);
        }
    }
}
