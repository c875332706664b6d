using UnityEngine;
using Xunit;

public class UITests
{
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

        info.roundTime = 75.4f;

        Assert.Equal("01:15", info.roundTimeLabel.Text);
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
        UIButton button = tip.GetComponent<UIButton>();
        Assert.False(tip.tooltip.activeSelf);

        button.PointerDown();
        Assert.True(tip.tooltip.activeSelf);

        button.PointerUp();
        Assert.False(tip.tooltip.activeSelf);
    }
}
