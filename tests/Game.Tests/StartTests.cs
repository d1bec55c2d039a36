/*
 * Checks that start-up loads the game name, five shop products and two modes, and leaves no
 * GameConfig behind.
 */
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void ConfigBehavioursRunOnceAtStart()
    {
        Assert.Equal("fxxker", GameDataManager.Instance.gameName);
        Assert.Equal(5, ShopManager.Instance.productDatas.Count);
        Assert.Equal(2, ModeManager.Instance.modes.Count);
        Assert.Null(Find<GameConfig>());
    }
}
