/*
 * Tests for UI components: each builds GameObjects with the component under test, assigns its
 * label and object fields, then calls Scene.Step before checking label text, logged output or
 * tooltip visibility. Each test starts with Scene.Reset.
 */
using UnityEngine;
using Xunit;

public class UITests
{
    /// <summary>
    /// Each call makes a new, separately named GameObject and returns the component of type T added
    /// to it.
    /// </summary>
    static T Add<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    [Fact]
    public void PVPInfoShowsRoundTimeAsMinutesAndSeconds()
    {
        Scene.Reset();
        PVPInfo info = Add<PVPInfo>("PVP Info");
        info.ourScoreLabel = Add<SpriteText>("Ours");
        info.theirScoreLabel = Add<SpriteText>("Theirs");
        info.roundTimeLabel = Add<SpriteText>("Time");
        info.victoryLabel = Add<SpriteText>("Victory");
        info.fundsLabel = Add<SpriteText>("Funds");
        Scene.Step();

        // 75.4 seconds is 1 minute 15 seconds, so the label is expected to drop the fraction and
        // read 01:15.
        info.roundTime = 75.4f;

        Assert.Equal("01:15", info.roundTimeLabel.Text);

        // The countdown goes on after the panel is hidden and shown again.
        info.gameObject.SetActive(false);
        System.Threading.Thread.Sleep(600);
        info.gameObject.SetActive(true);
        // After at least 0.6 s less, the remaining time is below 74.8 s, which the assertion
        // expects as 01:14.
        Assert.Equal("01:14", info.roundTimeLabel.Text);
    }

    [Fact]
    public void MenuTitleIsThePanelNameUpToItsFirstSpace()
    {
        Scene.Reset();
        UIPanelManager menus = Add<UIPanelManager>("Menus");
        GameObject go = new GameObject("Player Info");
        // On an inactive object Unity defers Awake until SetActive(true) below, so it runs after
        // every field is assigned.
        go.SetActive(false);
        PlayerInfo info = go.AddComponent<PlayerInfo>();
        info.menuPanelManager = menus;
        info.infoRootObject = new GameObject("Info");
        info.infoEnabledPanels = new UIPanelBase[0];
        info.menuTitleLabel = Add<SpriteText>("Title");
        info.moneyAmountLabel = Add<SpriteText>("Money");
        info.killAmountLabel = Add<SpriteText>("Kills");
        go.SetActive(true);
        Scene.Step();

        foreach (string name in new[] { "Options Panel", "Garage" })
        {
            UIPanel panel = Add<UIPanel>(name);
            panel.transform.parent = menus.transform;
            menus.BringIn(panel);
            Scene.Step();
            // "Options Panel" splits to "Options"; "Garage" has no space, so the whole name is
            // expected.
            Assert.Equal(name.Split(' ')[0], info.menuTitleLabel.Text);
        }
    }

    [Fact]
    public void UseCountOfAnAbilityNotOnItsButtonLeavesTheButtonAlone()
    {
        Scene.Reset();
        AbilityButtonHandler handler = Add<AbilityButtonHandler>("World");
        // Fills each slot of the handler's existing abilityButtons array.
        for (int i = 0; i < handler.abilityButtons.Length; i++)
        {
            handler.abilityButtons[i] = Add<AbilityButton>("Ability Button " + (i + 1));
        }
        Ability spare = Add<Ability>("Spare");
        spare.slot = 2;
        spare.transform.parent = handler.transform;
        Scene.Step();

        // Expects no logged text containing "Exception" when the spare ability's use count is set.
        Assert.DoesNotContain("Exception", Scene.Logged(() => spare.useCount = 3));
    }

    [Fact]
    public void TooltipShowsWhilePressedAndHidesOnRelease()
    {
        Scene.Reset();
        Tooltip tip = Add<Tooltip>("Button");
        tip.tooltip = new GameObject("Tip");
        new GameObject("Tip text").transform.parent = tip.tooltip.transform;
        tip.tooltip.transform.GetChild(0).gameObject.AddComponent<SpriteText>();
        tip.anchor = tip.transform;
        Scene.Step();
        // UIButton is not added here, so it must already be on the tooltip's object after
        // Scene.Step.
        UIButton button = tip.GetComponent<UIButton>();
        Assert.False(tip.tooltip.activeSelf);

        button.PointerDown();
        Assert.True(tip.tooltip.activeSelf);

        button.PointerUp();
        Assert.False(tip.tooltip.activeSelf);
    }
}
