/*
 * Exercises the online room list and online character selection through the menu scene's
 * MenuNetworkManager, with no real network. Room rows are made from its _room prefab and wired to
 * ChooseRoom as the list would wire them. Panels such as WaitBG and LeaveBG are switched on by
 * hand before their buttons are pressed. Every test reaches the room list through the Online
 * button, which puts the menu in "play" with game mode "Net".
 */
using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// MenuNetworkManager sits on the same "Menu" object as MenuManager.
    /// </summary>
    static MenuNetworkManager Network => Fresh.Find<MenuNetworkManager>("Menu");
    static Transform Content => GameObject.Find("RoomsBG/Scroll View/Viewport/Content").transform;
    static Button PlayButton => Fresh.Find<Button>("RoomsBG/PlayButton");

    /// <summary>A row of the room list, as the list shows a room: the `_room` prefab, tapped to choose it.</summary>
    static Button AddRoom(string name, int bet)
    {
        // ChooseRoom receives the tapped button itself; the choose test then reads each row's
        // interactable state, and the bet text decides whether Play turns on.
        GameObject row = Object.Instantiate(Network._room, Content);
        row.name = "Room";
        row.transform.Find("RoomName").GetComponent<Text>().text = name;
        row.transform.Find("DollarImage/BetCount").GetComponent<Text>().text = bet.ToString();
        Button button = row.GetComponent<Button>();
        button.onClick.AddListener(() => Network.ChooseRoom(button));
        return button;
    }

    static void GoOnline()
    {
        Fresh.Press("OnlineButton");
        Assert.Equal("play", Fresh.Menu._menuName);
        Assert.Equal("Net", Fresh.Menu._gameMode);
        Assert.NotNull(GameObject.Find("RoomsBG"));
    }

    [Fact]
    public void RefreshClearsTheRoomRowsExceptRightAfterLeavingAndBackReturnsTheCamera()
    {
        Fresh.Run();
        GoOnline();
        AddRoom("One", 10);
        AddRoom("Two", 10);
        // A row named "Header" survives Refresh while the "Room" rows are cleared. Refresh also
        // turns Play off and plays "Click".
        Object.Instantiate(Network._room, Content).name = "Header";
        PlayButton.interactable = true;
        Fresh.Press("RoomsBG/RefreshButton");
        Assert.Equal("Click", Fresh.Find<AudioSource>("Menu").OneShots.Last().name);
        Assert.False(PlayButton.interactable);
        Assert.Equal(new[] { "Header" }, Content.Cast<Transform>().Select(t => t.name));

        AddRoom("Three", 10);
        // Right after LeaveRoom, the first Refresh keeps the rows (Header and Three remain); the
        // next Refresh clears again.
        Network.LeaveRoom();
        Fresh.Press("RoomsBG/RefreshButton");
        Assert.Equal(2, Content.childCount);
        Fresh.Press("RoomsBG/RefreshButton");
        Assert.Equal(1, Content.childCount);

        // The camera is moved off its menu values so Back can be seen restoring them. The far clip
        // is still 200 right after the press; 0.6 s later the camera is at (2,11,-5) with a far
        // clip of 20.
        Fresh.Find<CinemachineVirtualCamera>("MenuCamera").m_Lens.FarClipPlane = 200;
        GameObject.Find("MenuCamera").transform.position = new Vector3(5, 1.15f, -5);
        Fresh.Press("RoomsBG/BackButton");
        Assert.Null(GameObject.Find("RoomsBG"));
        Assert.Equal(200f, Fresh.Find<CinemachineVirtualCamera>("MenuCamera").m_Lens.FarClipPlane);
        Host.Wait(0.6f);
        Assert.Equal(new Vector3(2, 11, -5), GameObject.Find("MenuCamera").transform.position);
        Assert.Equal(20f, Fresh.Find<CinemachineVirtualCamera>("MenuCamera").m_Lens.FarClipPlane);
    }

    [Fact]
    public void ChooseARoomEnablesPlayOnlyForABetTheCoinsCoverAndATypedBetIsCappedAtTheCoins()
    {
        Fresh.Run();
        GoOnline();
        Button cheap = AddRoom("Cheap", 30);
        Button dear = AddRoom("Dear", 80);
        // Choosing a room disables its row and enables Play only if the coins cover the bet: 30
        // passes, while 80 fails and turns Play off again.
        cheap.Press();
        Assert.False(cheap.interactable);
        Assert.True(PlayButton.interactable);
        dear.Press();
        Assert.True(cheap.interactable);
        Assert.False(dear.interactable);
        Assert.False(PlayButton.interactable);

        const string Bet = "RoomsBG/CreateRoomBG/BetField";
        // Typed bets above the coins are capped: 30 stays as typed and 80 becomes 50.
        Host.Type(Bet, "30");
        Assert.Equal("30", Fresh.Find<InputField>(Bet).text);
        Host.Type(Bet, "80");
        Assert.Equal("50", Fresh.Find<InputField>(Bet).text);
        Text placeholder = Fresh.Find<Text>("RoomsBG/CreateRoomBG/BetField/Placeholder");
        Network.EnablePlaceHolder(placeholder);
        Assert.True(placeholder.enabled);
    }

    [Fact]
    public void WaitingReadyMarksAndLeavingRunTheOnlineCharacterSelection()
    {
        Fresh.Run();
        GoOnline();
        // Cancel on WaitBG and OK on LeaveBG each hide their own panel.
        Network._waitBG.SetActive(true);
        Fresh.Press("WaitBG/CancelButton");
        Assert.Null(GameObject.Find("WaitBG"));
        Network._leaveBG.SetActive(true);
        Fresh.Press("LeaveBG/OkButton");
        Assert.Null(GameObject.Find("LeaveBG"));

        Network._waitBG.SetActive(true);
        // Start hides WaitBG and the room list. About 1.1 s later the Portal plays and the money
        // text is faded out. By 3.4 s character 1 stands at y 0, character 2 shows not ready, and
        // the PlayCar FSM has received "RIDE TO CHARACTERS".
        Fresh.Press("WaitBG/StartButton");
        Assert.Null(GameObject.Find("WaitBG"));
        Assert.Null(GameObject.Find("RoomsBG"));
        Host.Wait(1.1f);
        Assert.Equal(1, Fresh.Find<ParticleSystem>("Portal").PlayCount);
        Assert.Equal(0f, Fresh.Find<Text>("MoneyBG/Money").color.a);
        Host.Wait(2.3f);
        Assert.Equal(0f, GameObject.Find("Character 1").transform.position.y, 3);
        Assert.Equal(1f, Fresh.Find<SpriteRenderer>("Character 2/NotReadyButton").color.a, 3);
        Assert.Equal(1f, Fresh.Find<TextMeshPro>("Menu Button Character Selection").color.a, 3);
        Assert.Contains("RIDE TO CHARACTERS", Fresh.Find<PlayMakerFSM>("PlayCar").SentEvents);
        Assert.Equal("characterSelection", Fresh.Menu._menuName);

        // Ready 1 marks only character 1 as ready; character 2's not-ready sign stays.
        Fresh.Press("LobbyButtons/Ready 1");
        Assert.Equal(Color.white, Fresh.Find<SpriteRenderer>("Character 1/ReadyButton").color);
        Assert.Equal(0f, Fresh.Find<SpriteRenderer>("Character 1/NotReadyButton").color.a);
        Assert.Equal(1f, Fresh.Find<SpriteRenderer>("Character 2/NotReadyButton").color.a, 3);

        // Leave opens LeaveBG, and 3.5 s later the menu is back to main with character 1 lowered
        // to y -2.
        Fresh.Press("LobbyButtons/Leave");
        Assert.NotNull(GameObject.Find("LeaveBG"));
        Host.Wait(3.5f);
        Assert.Equal("main", Fresh.Menu._menuName);
        Assert.Equal(-2f, GameObject.Find("Character 1").transform.position.y, 3);
    }

    [Fact]
    public void OnlineStartGameLoadsTheNetLevel()
    {
        Fresh.Run();
        GoOnline();
        Fresh.Press("RoomsBG/BackButton");
        // Going back from the room list and stepping right selects Sword Mode; starting the game
        // from there loads its "_Net" scene.
        Fresh.Click("PlayMode Right");
        Assert.Equal("Sword Mode", Fresh.Find<TextMeshPro>("PlayModeName Text").text);
        Fresh.Click("PlayMode Sprite");
        Host.Wait(3.5f);
        Fresh.Click("Start Game Button");
        Host.Wait(3);
        Assert.Equal("Sword Mode_Net", SceneManager.GetActiveScene().name);
    }
}
