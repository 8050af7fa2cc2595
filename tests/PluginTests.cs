/*
 * Loads the plugins, starts a single-player game and checks the captured console log to confirm
 * that each of three plugins logged a step before and after the player's Start.
 */
using Example;
using Xunit;

public class PluginTests : Scene
{
    [Fact]
    public void EachPluginPatchesThePlayersStart()
    {
        Host.LoadPlugins();
        Host.StartGame(false);

        // One plugin must also log its own info line.
        Assert.Contains("[Info:Pick Sound Mod for Fumos] Fumos can talk!", log.ToString());
        foreach (var plugin in new[] { "Wild Doro", "Pick Sound Mod for Fumos", "Kisaki Bomba" })
        {
            Assert.Contains($"[Debug:{plugin}] Player (PlayerController) Start Prefix", log.ToString());
            Assert.Contains($"[Debug:{plugin}] Player (PlayerController) Start Postfix", log.ToString());
        }
    }
}
