/*
 * Drives the level editor menu through the real menu flow. Each test starts a run, opens the
 * editor from the play menu, types names into the create field and presses rows and buttons. It
 * then checks both the list rows and the PlayerPrefs keys the editor keeps: LevelsCount, LevelName
 * N, LevelDate N and per-level object keys. Fresh.Run(keepPlayerPrefs: true) reopens the same
 * prefs file, which is how a second run sees the levels the first one saved.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class EditorMenuTests
{
    /// <summary>
    /// This is the create-level name field; its Placeholder shows while the field is empty.
    /// </summary>
    const string Field = "EditorBG/CreateLevelBG/LevelNameImage/InputField";
    static Transform Content => GameObject.Find("EditorBG/Scroll View/Viewport/Content").transform;
    static string[] RowNames => Content.Cast<Transform>().Select(r => r.Find("LevelName").GetComponent<Text>().text).ToArray();

    /// <summary>
    /// Fresh.Click fails unless the button is in view, so the 1 s wait comes before clicking Editor
    /// Button.
    /// </summary>
    static void OpenEditor()
    {
        Fresh.Click("Play Button");
        Assert.Equal("playersCount", Fresh.Menu._menuName);
        Host.Wait(1);
        Fresh.Click("Editor Button");
    }

    static void Create(string name)
    {
        Assert.True(Host.Type(Field, name));
        Fresh.Press("EditorBG/CreateLevelBG/CreateButton");
    }

    /// <summary>
    /// Single throws if no row, or more than one, carries the name, so it also checks that names
    /// stay unique.
    /// </summary>
    static Button Row(string name) => Content.Cast<Transform>().Single(r => r.Find("LevelName").GetComponent<Text>().text == name).GetComponent<Button>();

    [Fact]
    public void CreateSavesANewNameOnlyTheLevelsLastToTheNextRunAndCloseGoesBackToTheMainMenu()
    {
        Fresh.Run();
        OpenEditor();
        Assert.True(Fresh.Find<Text>(Field + "/Placeholder").enabled);
        // An empty name creates nothing and a repeated "Arena" is ignored, so the presses below
        // leave two levels. The newest one is dated today as yyyy-MM-dd.
        Create("");
        Assert.Equal(0, PlayerPrefs.GetInt("LevelsCount"));

        Create("Arena");
        Create("Arena");
        Create("Docks");
        Assert.Equal(2, PlayerPrefs.GetInt("LevelsCount"));
        Assert.Equal(("Arena", "Docks"), (PlayerPrefs.GetString("LevelName 0"), PlayerPrefs.GetString("LevelName 1")));
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), PlayerPrefs.GetString("LevelDate 1"));
        Assert.Equal(new[] { "Arena", "Docks" }, RowNames);
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Content.GetChild(1).Find("LevelDate").GetComponent<Text>().text);

        // A second run on the same prefs rebuilds the list in saved order, with each row named
        // "Level".
        Fresh.Run(keepPlayerPrefs: true);
        OpenEditor();
        // Close removes the editor panel, and 1 s later the main menu is back with the money text
        // fully opaque.
        Fresh.Press("EditorBG/CloseButton");
        Assert.Null(GameObject.Find("EditorBG"));
        Host.Wait(1);
        Assert.Equal("main", Fresh.Menu._menuName);
        Assert.Equal(1f, Fresh.Find<Text>("MoneyBG/Money").color.a);
        OpenEditor();
        Assert.Equal(new[] { "Arena", "Docks" }, RowNames);
        Assert.All(Content.Cast<Transform>(), r => Assert.Equal("Level", r.name));
    }

    [Fact]
    public void ChooseSelectsOneRowAndDeleteRemovesTheLevelItsSlotAndItsObjectKeys()
    {
        Fresh.Run();
        OpenEditor();
        // Delete is pressed with no levels yet and must not fail.
        Fresh.Press("EditorBG/DeleteButton");
        foreach (string name in new[] { "A", "B", "C" }) Create(name);
        // Level B gets two crates with all six position and rotation keys, and level A gets one
        // crate key, to show that delete removes only B's keys.
        foreach (string axis in new[] { "PosX", "PosY", "PosZ", "RotX", "RotY", "RotZ" })
            for (int k = 0; k < 2; k++) PlayerPrefs.SetInt("B Crate " + axis + " " + k, 7);
        PlayerPrefs.SetInt("B Crate Count", 2);
        PlayerPrefs.SetInt("A Crate PosX 0", 3);
        PlayerPrefs.SetInt("A Crate Count", 1);
        Assert.Equal(3, PlayerPrefs.GetInt("LevelsCount"));

        // Choosing a row disables its button; choosing another row re-enables the first.
        Row("B").Press();
        Assert.False(Row("B").interactable);
        Row("A").Press();
        Assert.False(Row("A").interactable);
        Assert.True(Row("B").interactable);
        Row("B").Press();
        // Deleting B moves C into slot 1, drops the count to 2 and removes every "B Crate" key
        // while A's keys stay.
        Fresh.Press("EditorBG/DeleteButton");

        Assert.Equal(2, PlayerPrefs.GetInt("LevelsCount"));
        Assert.Equal(("A", "C"), (PlayerPrefs.GetString("LevelName 0"), PlayerPrefs.GetString("LevelName 1")));
        Assert.DoesNotContain(PlayerPrefs.Keys, k => k.StartsWith("B Crate"));
        Assert.Equal(3, PlayerPrefs.GetInt("A Crate PosX 0"));
        Assert.Equal(new[] { "A", "C" }, RowNames);
    }

    [Fact]
    public void PlayHandsTheChosenLevelToTheSandboxThroughCharacterSelection()
    {
        Fresh.Run();
        OpenEditor();
        Create("Arena");
        // Play stores the chosen name in EditorManagerScript._levelName, closes the editor and
        // enters the transition menu. Character selection then starts the Sandbox scene.
        Row("Arena").Press();
        Fresh.Press("EditorBG/PlayButton");
        Assert.Null(GameObject.Find("EditorBG"));
        Assert.Equal("Arena", EditorManagerScript._levelName);
        Assert.Equal("transition", Fresh.Menu._menuName);
        Host.Wait(3.5f);
        Fresh.Click("Start Game Button");
        Host.Wait(3);
        Assert.Equal("Sandbox", SceneManager.GetActiveScene().name);
    }
}
