/*
 * Checks the main menu's quit and play actions and the two-pad character select. Slot sprite names
 * show the normal, hover and ready states, and PlayerPrefs shows the saved picks.
 */
using UnityEngine;
using Xunit;

public class MenuTests : SceneTest
{
    [Fact]
    public void MainMenuQuitsAndPlayLoadsBoss1()
    {
        Load("MainMenu");
        EngineHost.Frame();
        Scenes.Menu.QuitGame();
        Assert.Contains("Game Quit!", log);
        Assert.True(EngineHost.quitRequested);

        Scenes.Menu.PlayGame();
        // A frame is stepped so the load started by PlayGame has run before Scenes.Boss is read.
        EngineHost.Frame();
        Assert.IsType<BossController>(Scenes.Boss);
        Assert.Contains("Scene Boss1 loaded", log);
    }

    [Fact]
    public void BothReadySavesThePicksAndLoadsTheNextScene()
    {
        Load("CharacterSelect");
        var select = Scenes.Select;
        Stick(0, 1, 0);
        // Holding right for 0.3 s moves P1's cursor one slot, from the first slot to the second.
        EngineHost.Run(0.3f);
        Stick(0, 0, 0);
        Assert.Equal("slot 1 normal", select.slotImages[0].sprite.name);
        Assert.Equal("slot 2 hover", select.slotImages[1].sprite.name);
        Assert.Equal(select.slotPositions[1].position, select.cursorP1.position);

        Scenes.Pads[0].buttonSouth.Press();
        EngineHost.Frame();
        Assert.Equal("slot 2 ready", select.slotImages[1].sprite.name);
        Assert.False(select.cursorP1.gameObject.activeSelf);

        Scenes.Pads[1].buttonSouth.Press();
        EngineHost.Frame();
        // Saved picks are zero-based slot indices. P1 readied on slotImages[1] and saves 1, while
        // P2 never moved and saves 2.
        Assert.Equal(1, PlayerPrefs.GetInt("P1Char", -1));
        Assert.Equal(2, PlayerPrefs.GetInt("P2Char", -1));
        Assert.IsType<BossController>(Scenes.Boss);
    }

    [Fact]
    public void CursorsClampAtTheEndsAndEastCancelsReady()
    {
        Load("CharacterSelect");
        var select = Scenes.Select;
        Stick(0, -1, 0);
        Stick(1, 1, 0);
        // A full second of pushing outward leaves the cursors clamped at the first and last slots.
        EngineHost.Run(1f);
        Assert.Equal(select.slotPositions[0].position, select.cursorP1.position);
        Assert.Equal(select.slotPositions[2].position, select.cursorP2.position);

        Scenes.Pads[1].buttonSouth.Press();
        EngineHost.Frame();
        Assert.Equal("slot 3 ready", select.slotImages[2].sprite.name);
        Scenes.Pads[1].buttonEast.Press();
        EngineHost.Frame();
        Assert.Equal("slot 3 hover", select.slotImages[2].sprite.name);
        Assert.True(select.cursorP2.gameObject.activeSelf);

        // Only one player is ready now, so the scene stays.
        Scenes.Pads[0].buttonSouth.Press();
        EngineHost.Run(0.5f);
        Assert.Null(Scenes.Boss);
        Assert.Equal("slot 1 ready", select.slotImages[0].sprite.name);
    }
}
