/*
 * Drives the Menu scene by clicks on named objects and follows the current screen through
 * Fresh.Menu._menuName (main, options, playersCount, play, transition, characterSelection,
 * sandbox). Host.Wait after a click gives a screen change time to finish before the next click.
 * Covered are first-start coins and the music object kept across reloads, and the options screen.
 * Also covered are the path from mode choice to the level scene with its GameManager statics and
 * analytics event, character and round selection, returning to main, the editor branch, and clicks
 * on objects of screens not shown.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    static string Tmp(string path) => Fresh.Find<TextMeshPro>(path).text;
    static Mesh MeshOf(string character) => Fresh.Find<SkinnedMeshRenderer>(character + "/Mesh").sharedMesh;

    static void ToCharacterSelection(string modeButton)
    {
        // Waits of 1, 1 and 3.5 s: the last covers the transition screen, which the match-path
        // test sees turn into characterSelection between 1.5 s and 3.5 s.
        Fresh.Click("Play Button");
        Host.Wait(1);
        Fresh.Click(modeButton);
        Host.Wait(1);
        Fresh.Click("PlayMode Sprite");
        Host.Wait(3.5f);
    }

    [Fact]
    public void FirstStartGrantsFiftyCoinsOnceAndKeepsOneMusicObject()
    {
        // A first start shows 50 coins and plays the menu music.
        Fresh.Run();
        Assert.Equal("50", Fresh.Find<Text>("MoneyBG/Money").text);
        AudioSource music = Fresh.Find<AudioSource>("MusicBG");
        Assert.Equal("Menu Music", music.clip.name);
        Assert.True(music.isPlaying);

        // Reloading the menu keeps the same MusicBG AudioSource and does not start it a second
        // time (PlayCount stays 1).
        Fresh.Load("Menu");
        Assert.True(music != null && GameObject.Find("MusicBG").GetComponent<AudioSource>() == music);
        Assert.Equal(1, music.PlayCount);

        // With PlayerPrefs kept, a stored balance of 30 is shown as is, with no 50 added.
        PlayerPrefs.SetInt("money", 30);
        Fresh.Run(keepPlayerPrefs: true);
        Assert.Equal("30", Fresh.Find<Text>("MoneyBG/Money").text);
    }

    [Fact]
    public void OptionsStepQualityWithWrapAndToggleSoundKeptOnReload()
    {
        Fresh.Run();
        Fresh.Click("Options Button");
        Host.Wait(1);
        Assert.Equal("options", Fresh.Menu._menuName);
        // Quality starts at level 3, and the label shows QualitySettings.names for the current
        // level.
        Assert.Equal(QualitySettings.names[3], Tmp("GraphicsText/GraphicsLevel"));

        // Stepping wraps: 3 → 4 → 5, then right gives 0 and left from 0 gives 5.
        Fresh.Click("Graphics Right");
        Fresh.Click("Graphics Right");
        Assert.Equal(QualitySettings.names[5], Tmp("GraphicsText/GraphicsLevel"));
        Fresh.Click("Graphics Right");
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Assert.Equal(QualitySettings.names[0], Tmp("GraphicsText/GraphicsLevel"));
        Fresh.Click("Graphics Left");
        Assert.Equal(5, QualitySettings.GetQualityLevel());

        // Sound right sets the listener volume to 0 and shows "OFF". After a menu reload the label
        // still reads "OFF", and sound left restores volume 1 and "ON".
        Fresh.Click("Sound Right");
        Assert.Equal(0, AudioListener.volume);
        Assert.Equal("OFF", Tmp("SoundText/SoundOnOff"));

        Fresh.Load("Menu");
        Fresh.Click("Options Button");
        Host.Wait(1);
        Assert.Equal("OFF", Tmp("SoundText/SoundOnOff"));
        Fresh.Click("Sound Left");
        Assert.Equal(1, AudioListener.volume);
        Assert.Equal("ON", Tmp("SoundText/SoundOnOff"));

        // The menu button returns to main without any wait.
        Fresh.Click("Menu Button");
        Assert.Equal("main", Fresh.Menu._menuName);
    }

    [Fact]
    public void TheWayToAMatchHandsTheChoicesToTheLevelScene()
    {
        Fresh.Run();
        Fresh.Click("Play Button");
        Host.Wait(1);
        Assert.Equal("playersCount", Fresh.Menu._menuName);
        Fresh.Click("PvE Button");
        Host.Wait(1);
        Assert.Equal("play", Fresh.Menu._menuName);
        // Tornado Mode comes first. Left from it wraps to Football Mode, which also swaps the
        // sprite, and four steps right from Tornado reach Trap Mode.
        Assert.Equal("Tornado Mode", Tmp("PlayModeName Text"));

        Fresh.Click("PlayMode Left");
        Assert.Equal("Football Mode", Tmp("PlayModeName Text"));
        Assert.Equal("Football Mode", Fresh.Find<SpriteRenderer>("PlayMode Sprite").sprite.name);
        Fresh.Click("PlayMode Right");
        Assert.Equal("Tornado Mode", Tmp("PlayModeName Text"));
        for (int i = 0; i < 4; i++) Fresh.Click("PlayMode Right");
        Assert.Equal("Trap Mode", Tmp("PlayModeName Text"));

        // Clicking the sprite starts the transition, and the round selector already answers 1.5 s
        // into it.
        Fresh.Click("PlayMode Sprite");
        Assert.Equal("transition", Fresh.Menu._menuName);
        Host.Wait(1.5f);
        Fresh.Click("Round Right");
        Assert.Equal("3", Tmp("RoundSelector/RoundCount"));
        Host.Wait(2);
        Assert.Equal("characterSelection", Fresh.Menu._menuName);

        // The scene is still Menu at 2.4 s and the level at 2.7 s, named by the mode plus "_PvE".
        // The choices arrive in GameManager's statics; untouched skins give Citizen 1 / Citizens
        // for player 1 and Viking 1 / Vikings for player 2.
        Fresh.Click("Start Game Button");
        Host.Wait(2.4f);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Host.Wait(0.3f);
        Assert.Equal("Trap Mode_PvE", SceneManager.GetActiveScene().name);
        Assert.Equal(3, GameManager._roundsToWin);
        Assert.Equal("Citizen 1", GameManager._player1_Mesh.name);
        Assert.Equal("Citizens", GameManager._player1_Material.name);
        Assert.Equal("Viking 1", GameManager._player2_Mesh.name);
        Assert.Equal("Vikings", GameManager._player2_Material.name);
        Assert.True(GameManager._isFirstTime);
        // Exactly one "Game Start" event is logged, with its parameters given as strings.
        var start = Analytics.Events.Single(e => e.name == "Game Start").parameters;
        Assert.Equal("Trap Mode", start["Chosen level"]);
        Assert.Equal("PvE", start["Game mode"]);
        Assert.Equal("3", start["Rounds"]);
        Assert.Equal("3", start["Quality Level"]);
    }

    [Fact]
    public void CharacterSelectionStepsTypesSkinsAndRoundsWithWrap()
    {
        Fresh.Run();
        ToCharacterSelection("PvP Button");

        // Right from the starting type gives Vikings, and two lefts from there give Western, so
        // the three types cycle Western, Citizens, Vikings. A type change puts the skin back to
        // number 1.
        Fresh.Click("Character 1/CharacterType Text/Character Type Right");
        Assert.Equal("Vikings", Tmp("Character 1/CharacterType Text"));
        Assert.Equal("Viking 1", MeshOf("Character 1").name);
        Assert.Equal("Vikings", Fresh.Find<SkinnedMeshRenderer>("Character 1/Mesh").sharedMaterial.name);
        Fresh.Click("Character 1/CharacterType Text/Character Type Left");
        Fresh.Click("Character 1/CharacterType Text/Character Type Left");
        Assert.Equal("Western", Tmp("Character 1/CharacterType Text"));
        Assert.Equal("Western 1", MeshOf("Character 1").name);

        // Western has two skins, so stepping wraps: 1 → 2 → 1, and left from 1 gives 2.
        Fresh.Click("Character 1/Character Selection Right");
        Assert.Equal("Western 2", MeshOf("Character 1").name);
        Fresh.Click("Character 1/Character Selection Right");
        Assert.Equal("Western 1", MeshOf("Character 1").name);
        Fresh.Click("Character 1/Character Selection Left");
        Assert.Equal("Western 2", MeshOf("Character 1").name);

        // Player 2's selectors are separate: two rights give Citizens, left from Citizen 1 wraps
        // to Citizen 3, and player 1 keeps Western 2.
        Fresh.Click("Character 2/CharacterType Text/Character Type Right");
        Fresh.Click("Character 2/CharacterType Text/Character Type Right");
        Assert.Equal("Citizens", Tmp("Character 2/CharacterType Text"));
        Fresh.Click("Character 2/Character Selection Left");
        Assert.Equal("Citizen 3", MeshOf("Character 2").name);
        Assert.Equal("Western 2", MeshOf("Character 1").name);

        // Rounds wrap between 1 and 9: left from 1 gives 9, and right from 9 gives 1.
        Fresh.Click("Round Left");
        Fresh.Click("Round Left");
        Assert.Equal("1", Tmp("RoundSelector/RoundCount"));
        Fresh.Click("Round Left");
        Assert.Equal("9", Tmp("RoundSelector/RoundCount"));
        Fresh.Click("Round Right");
        Assert.Equal("1", Tmp("RoundSelector/RoundCount"));
    }

    [Fact]
    public void MenuButtonsBringTheMainScreenBack()
    {
        Fresh.Run();
        Fresh.Click("Play Button");
        Host.Wait(1);
        Fresh.Click("PvP Button");
        Host.Wait(1);
        // The menu button on the mode-choice screen returns to main at once.
        Fresh.Click("Menu Button");
        Assert.Equal("main", Fresh.Menu._menuName);
        Host.Wait(1);

        ToCharacterSelection("PvE Button");
        // After the 3.5 s return, the checks cover the menu camera's position and far clip plane
        // and the Play Button's depth; Play then opens playersCount without a wait.
        Fresh.Click("Menu Button Character Selection");
        Host.Wait(3.5f);
        Assert.Equal("main", Fresh.Menu._menuName);
        Assert.Equal(new Vector3(2, 11, -5), GameObject.Find("MenuCamera").transform.position);
        Assert.Equal(-5f, GameObject.Find("Play Button").transform.position.z, 3);
        Assert.Equal(20f, Fresh.Find<Cinemachine.CinemachineVirtualCamera>("MenuCamera").m_Lens.FarClipPlane);
        Fresh.Click("Play Button");
        Assert.Equal("playersCount", Fresh.Menu._menuName);
    }

    [Fact]
    public void EditorBranchOpensTheEditorMenuAndStartsTheSandbox()
    {
        Fresh.Run();
        Fresh.Click("Play Button");
        Host.Wait(1);
        Fresh.Click("Editor Button");
        Host.Wait(1);
        // The editor branch shows EditorBG, hides the coin count with alpha 0 and sets game mode
        // "Sbx".
        Assert.True(GameObject.Find("EditorBG") != null);
        Assert.Equal(0f, Fresh.Find<Text>("MoneyBG/Money").color.a);
        Assert.Equal("sandbox", Fresh.Menu._menuName);
        Assert.Equal("Sbx", Fresh.Menu._gameMode);

        // The editor's play button is pressed rather than clicked. The usual selection then leads
        // to the Sandbox scene, with the choices in EditorManagerScript's statics instead of
        // GameManager's.
        Fresh.Press("EditorBG/PlayButton");
        Host.Wait(3.5f);
        Fresh.Click("Start Game Button");
        Host.Wait(3);
        Assert.Equal("Sandbox", SceneManager.GetActiveScene().name);
        Assert.Equal("Citizen 1", EditorManagerScript._player1_Mesh.name);
        Assert.Equal("Vikings", EditorManagerScript._player2_Material.name);
    }

    [Fact]
    public void AClickOnNothingOrOnAnotherScreensObjectChangesNothing()
    {
        Fresh.Run();
        // A click at an empty point, then clicks on the PvE and Graphics buttons of screens not
        // shown, leave the main screen, quality 3 and the empty mode label unchanged.
        Input.Click(new Vector3(5, 5, 0));
        Engine.Frame(Host.FrameSeconds);
        Fresh.Click("PvE Button");
        Fresh.Click("Graphics Right");
        Assert.Equal("main", Fresh.Menu._menuName);
        Assert.Equal(3, QualitySettings.GetQualityLevel());
        Assert.Equal("", Tmp("PlayModeName Text"));
    }
}
