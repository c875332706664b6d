/*
 * Drives the main menu end to end. Each test starts the program through Play, sometimes with a
 * session of server events, and logs in. It then presses controls by name and checks labels,
 * button states, saved options and the messages the server received. The helpers build on each
 * other: LogIn waits for the main menu panel, and OpenGarage logs in and waits for both garage
 * tanks' models before opening the garage. Text, Enabled and Tank look controls up by object name
 * in the live scene, and waits go through Play.Until, which steps frames until a condition holds
 * or time runs out.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The main menu's garage, options and news list, and the sounds, through the start's level.</summary>
public class MenuTests
{
    /// <summary>
    /// Session events replayed at login: 5000 money, an unlocked Light tank whose four upgrades
    /// cost 1000, 9000, 2000 and 3000, and a Heavy tank costing 4000 with no locked flag given,
    /// which the garage shows as locked. With 5000 money, the 9000 Gun upgrade is the one the tests
    /// expect to be unaffordable.
    /// </summary>
    const string Tanks = "{ \"events\": [" +
        " { \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"1\", \"id\": \"Player Info\", \"components\": { \"PlayerInfo\": { \"moneyAmount\": 5000 } } }," +
        " { \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"2\", \"id\": \"tank_light\", \"parent\": \"Garage Tanks\", \"components\": { \"TankInfo\": {" +
        "   \"tankName\": \"Light\", \"modelName\": \"Garage/Light Tank\", \"tankColor\": [0.2, 0.5, 0.2], \"locked\": false," +
        "   \"upgradeId\": [\"armor_1\", \"gun_1\", \"engine_1\", \"radar_1\"], \"upgradeName\": [\"Armor\", \"Gun\", \"Engine\", \"Radar\"]," +
        "   \"upgradeCost\": [1000, 9000, 2000, 3000], \"upgradeLevel\": [1, 0, 999, 1000] } } }," +
        " { \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"3\", \"id\": \"tank_heavy\", \"parent\": \"Garage Tanks\", \"components\": { \"TankInfo\": {" +
        "   \"tankName\": \"Heavy\", \"modelName\": \"Garage/Heavy Tank\", \"tankCost\": 4000, \"tankColor\": [0.5, 0.5, 0.5] } } } ] }";

    static void LogIn(Play play)
    {
        play.Do("press Login Button");
        play.Do("type \"Email Field\" tanker@example.com");
        play.Do("type \"Password Field\" secret1");
        play.Do("press Registration Button");
        // Registration is pressed rather than login, and the wait passes only once the panel
        // manager has switched to the main menu, so later presses act on its controls.
        Assert.True(play.Until(() => GameController.instance.menuPanelManager.CurrentPanel == GameController.instance.mainMenuPanel));
    }

    /// <summary>The control's text; the menus are built, but hidden behind the loading screen while no map loads.</summary>
    static string Text(string name)
    {
        GameObject go = GameObject.Find(name);
        // Returns null for a missing object so that Until loops can keep polling until the label
        // exists.
        return go == null ? null : go.GetComponent<SpriteRoot>().Text;
    }

    static bool Enabled(string name)
    {
        // Unlike Text, a missing button throws here, so callers use it only on controls already
        // shown.
        return GameObject.Find(name).GetComponent<UIButton>().controlIsEnabled;
    }

    static GameObject Tank(string id)
    {
        // The true argument includes inactive children: tanks other than the shown one are
        // deactivated, so without it a hidden tank would read as absent.
        TankInfo tank = GameObject.Find("Garage Tanks").GetComponentsInChildren<TankInfo>(true).FirstOrDefault(t => t.name == id);
        return tank == null ? null : tank.gameObject;
    }

    static void OpenGarage(Play play)
    {
        LogIn(play);
        // The arrows are set when the garage shows, so both tanks are loaded first.
        Assert.True(play.Until(() => Tank("tank_heavy") != null && Tank("tank_heavy").transform.Find("Model") != null));
        play.Do("press Garage Button");
        // The garage opens on the first tank, Light, whose play button reads PLAY because it is
        // unlocked.
        Assert.True(play.Until(() => Text("Tank Name Label") == "Light"));
        Assert.Equal("PLAY", Text("Garage Play Button"));
    }

    [Fact]
    public void ConfirmedUnlockAsksForTheTankAndCancelledAsksNothing()
    {
        using (var play = new Play(Tanks))
        {
            OpenGarage(play);
            // At the first tank the left arrow is disabled, and at the last one (Heavy) the right
            // arrow is.
            Assert.False(Enabled("Left Button"));
            play.Do("press Right Button");
            Assert.Equal("Heavy", Text("Tank Name Label"));
            Assert.Equal("LOCKED", Text("Garage Play Button"));
            Assert.Equal("UNLOCK", Text("Action Button"));
            Assert.False(Enabled("Right Button"));
            // The model's turret takes the session's tankColor with alpha 1.
            Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1f), Utils.FindFromChild(Tank("tank_heavy"), "tank_turret_01").renderer.material.color);

            // The first unlock dialog is cancelled and the second confirmed. After the purchase
            // arrives, five more frames pass, so a message from the cancel or a second one from OK
            // would also be counted before Single checks for exactly one.
            play.Do("press Action Button");
            play.Do("press Cancel");
            play.Do("press Action Button");
            play.Do("press OK");
            Assert.True(play.Until(() => play.Sent("game_content_purchase").Length > 0));
            Scene.Step(5);
            var sent = play.Sent("game_content_purchase");
            Assert.Single(sent);
            Assert.Equal("purchase_tank", sent[0]["type"]);
            Assert.Equal("tank_heavy", sent[0]["vehicle_id"]);
        }
    }

    [Fact]
    public void ATankLoadedWhileBrowsingLeavesTheShownOneSelected()
    {
        using (var play = new Play(Tanks))
        {
            OpenGarage(play);
            play.Do("press Right Button");
            play.server.SendJson("{ \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"4\", \"id\": \"tank_medium\", \"parent\": \"Garage Tanks\"," +
                " \"components\": { \"TankInfo\": { \"tankName\": \"Medium\", \"modelName\": \"Garage/Medium Tank\", \"tankCost\": 4000 } } }");
            Assert.True(play.Until(() => Tank("tank_medium") != null && Tank("tank_medium").transform.Find("Model") != null));
            // Medium arrives while Heavy is shown. Pressing Left from Heavy must still reach
            // Light, so the new tank does not shift which one is selected.
            play.Do("press Left Button");
            Assert.Equal("Light", Text("Tank Name Label"));
            // Leaving a tank deactivates its object, which is why Tank searches inactive children.
            Assert.False(Tank("tank_heavy").activeSelf);
        }
    }

    [Fact]
    public void AnUpgradeAsksTheServerAndOneTooDearStaysGreyedOut()
    {
        using (var play = new Play(Tanks))
        {
            OpenGarage(play);
            play.Do("press Action Button");
            Assert.Equal(GameController.instance.upgradePanel, GameController.instance.menuPanelManager.CurrentPanel);
            Assert.Equal("Gun", Text("Upgrade 2 Name Label"));
            // Gun costs 9000 against 5000 money, so its button is disabled.
            Assert.False(Enabled("Upgrade 2 Button"));
            // Radar, the fourth upgrade, has its button hidden rather than disabled.
            Assert.False(GameObject.Find("Upgrade 4 Button").GetComponent<UIButton>().IsShown);

            // The disabled Gun press must send nothing; only the confirmed Armor press (cost 1000)
            // does, so Single finds exactly one purchase naming armor_1.
            play.Do("press Upgrade 2 Button");
            play.Do("press Upgrade 1 Button");
            play.Do("press OK");
            Assert.True(play.Until(() => play.Sent("game_content_purchase").Length > 0));
            var sent = play.Sent("game_content_purchase").Single();
            Assert.Equal("purchase_upgrade", sent["type"]);
            Assert.Equal("armor_1", sent["upgrade_id"]);
        }
    }

    [Fact]
    public void AToggledOptionIsReadBackOnTheNextStart()
    {
        using (var play = new Play())
        {
            LogIn(play);
            play.Do("press Options Button");
            Assert.True(MusicHandler.instance.GetComponent<AudioSource>().isPlaying);
            // The control named Ambient Sounds writes the music option: toggled, it stores 0 and
            // stops the music within the two stepped frames.
            play.Do("press Ambient Sounds Toggle");
            Scene.Step(2);
            Assert.Equal(0, PlayerPrefs.GetInt(PlatformOptions.OPTION_MUSIC));
            Assert.False(MusicHandler.instance.GetComponent<AudioSource>().isPlaying);
        }
        // sameDevice keeps the data path, so the saved 0 is read at start: music stays off before
        // login and the toggle shows state 1.
        using (var play = new Play("{}", sameDevice: true))
        {
            Assert.False(MusicHandler.instance.GetComponent<AudioSource>().isPlaying);
            LogIn(play);
            play.Do("press Options Button");
            Assert.Equal(1, GameObject.Find("Ambient Sounds Toggle").GetComponent<UIStateToggleBtn>().StateNum);
        }
    }

    [Fact]
    public void ASlidOptionIsSavedAndApplied()
    {
        using (var play = new Play())
        {
            LogIn(play);
            play.Do("press Options Button");
            play.Do("slide \"Camera Sensitivity Slider\" 0.8");
            Assert.Equal(0.8f, PlayerPrefs.GetFloat(PlatformOptions.OPTION_SENSITIVITY));
            // The slider value is stored as is, while the camera gets it scaled: 0.8 gives 2.4,
            // compared to five decimal places.
            Assert.Equal(2.4f, GameCamera.instance.rotationSensitivity, 5);
        }
    }

    [Fact]
    public void AListItemLandsAfterTheNamedItem()
    {
        using (var play = new Play())
        {
            LogIn(play);
            MenuScrollList news = GameObject.Find("News List").GetComponent<MenuScrollList>();
            // Both items name News Header as their predecessor, so each is inserted right after it
            // and the later one ends up first.
            foreach (string id in new[] { "News 1", "News 2" })
            {
                // Both messages reuse _id 9, and the object's name is the text after the bracketed
                // prefix, as the name assertions below show.
                play.server.SendJson("{ \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"9\", \"id\": \"[GUI/News Item]" + id + "\", \"parent\": \"Game\"," +
                    " \"components\": { \"ListData\": { \"listName\": \"News List\", \"afterItemName\": \"News Header\" }, \"Text:SpriteText\": { \"Text\": \"" + id + "\" } } }");
                // The list starts with the header alone, so counts of 2 and then 3 mark each
                // insertion.
                Assert.True(play.Until(() => news.Count == 2 + (id == "News 2" ? 1 : 0)));
            }
            Assert.Equal(new[] { "News Header", "News 2", "News 1" }, Enumerable.Range(0, news.Count).Select(i => news.GetItem(i).gameObject.name));
            Assert.Equal("News 2", news.GetItem(1).transform.Find("Text").GetComponent<SpriteText>().Text);
            // An after-name left unset comes as an empty string: the item goes at the end.
            play.server.SendJson("{ \"_cmd\": \"goadd\", \"_type\": \"cast\", \"_id\": \"10\", \"id\": \"[GUI/News Item]News 3\", \"parent\": \"Game\"," +
                " \"components\": { \"ListData\": { \"listName\": \"News List\", \"afterItemName\": \"\" } } }");
            Assert.True(play.Until(() => news.Count == 4));
            Assert.Equal("News 3", news.GetItem(3).gameObject.name);

            // Clearing removes every item, the header included, and takes effect without a frame
            // step.
            ListHandler.instance.ClearList("News List");
            Assert.Equal(0, news.Count);
        }
    }

    [Fact]
    public void ASoundPlaysItsClipThenGoesAndNothingPlaysWithSoundsOff()
    {
        using (var play = new Play())
        {
            // A Sound component set up before the next frame plays its clip on a new object named
            // after the clip.
            Sound sound = new GameObject("Shot").AddComponent<Sound>();
            sound.clipName = "tank_fire06_pitchdown";
            sound.volume = 1f;
            sound.pitch = 1f;
            Scene.Step();
            AudioSource source = GameObject.Find("Sound: tank_fire06_pitchdown").GetComponent<AudioSource>();
            Assert.Equal("tank_fire06_pitchdown", source.clip.name);
            Assert.True(source.isPlaying);
            // The object is removed on its own once the clip ends, within three seconds of real
            // time.
            Assert.True(Scene.StepUntil(() => GameObject.Find("Sound: tank_fire06_pitchdown") == null, 3));

            // With the sounds option at 0, neither the static call nor a new component creates a
            // sound object.
            PlatformOptions.instance.SetInt(PlatformOptions.OPTION_SOUNDS, 0);
            Sound.PlaySound("distant_explosion02");
            new GameObject("Shot").AddComponent<Sound>().clipName = "tank_fire06_pitchdown";
            Scene.Step();
            Assert.Null(GameObject.Find("Sound: distant_explosion02"));
            Assert.Null(GameObject.Find("Sound: tank_fire06_pitchdown"));
        }
    }
}
