/*
 * Drives the lobby and character-selection menus on top of NetworkLobbyManager. The room list
 * panel is cleared on refresh, and the player picks a room; Play is enabled only when that room's
 * bet fits the money saved in PlayerPrefs. Coroutines then tween the camera and characters into
 * character selection and finally load the game scene. The static _leaveLobby flag links these
 * steps: LeaveRoom, LeaveCharacterSelection and WaitForGameStartNetwork set it, and the next
 * OnJoinedLobby call clears it and returns without clearing rooms. Most handlers use the
 * MenuManager fetched in Start, so Start must run before any UI callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using TMPro;


using UnityEngine.Analytics;
using System.Collections.Generic;

public class MenuNetworkManager : NetworkLobbyManager {
    public GameObject _room;
    public GameObject _waitBG;
    public GameObject _roomsBG;
    public GameObject _leaveBG;
    /// <summary>
    /// Being static, this flag is shared by every instance and is not reset by scene loads; it
    /// stays set until one OnJoinedLobby call consumes it.
    /// </summary>
    private static bool _leaveLobby = false;

    public Text _roomName;
    public Text _roomRounds;
    public Text _roomBet;

    private MenuManager _menuManager;
    private string _lobbyRoomName;
    /// <summary>
    /// Remembers the last chosen room button so it can be made clickable again when another room is
    /// picked, keeping only one button disabled at a time.
    /// </summary>
    private Button _currentBtn = null;


    void Start() {
        // Supplies the menu audio clips, camera transform, character transforms and text fields
        // used by the handlers below.
        _menuManager = GetComponent<MenuManager>();
    }


    /// <summary>
    /// LOBBY
    /// </summary>
    public void ConnectToServer() {
        _roomsBG.SetActive(true);
    }


    public void RefreshRooms() {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);
        // Refreshing reuses OnJoinedLobby, so a pending _leaveLobby flag swallows one refresh.
        OnJoinedLobby();
    }


    public virtual void OnJoinedLobby() {


        if (_leaveLobby) {
            _leaveLobby = false;
            return;
        }


        // Play stays disabled until ChooseRoom selects a room the player can afford.
        _roomsBG.transform.Find("PlayButton").GetComponent<Button>().interactable = false;

        if (GameObject.Find("RoomsBG/Scroll View/Viewport/Content").transform.childCount > 0) {
            // childCount is re-read each pass, but Destroy only takes effect at the end of the
            // frame, so children keep their indices during the loop; only children named "Room"
            // are removed.
            for (int i = 0; i < GameObject.Find("RoomsBG/Scroll View/Viewport/Content").transform.childCount; i++) {
                if (GameObject.Find("RoomsBG/Scroll View/Viewport/Content").transform.GetChild(i).name == "Room") {
                    Destroy(GameObject.Find("RoomsBG/Scroll View/Viewport/Content").transform.GetChild(i).gameObject);
                }
            }
        }
    }


    public void ChooseRoom(Button btn) {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);


        if (_currentBtn != null) {
            _currentBtn.interactable = true;
        }

        btn.interactable = false;
        // The chosen room is identified by the text of its RoomName label.
        _lobbyRoomName = btn.transform.Find("RoomName").GetComponent<Text>().text;
        _currentBtn = btn;


        // The bet label must parse as an integer, or int.Parse throws. With a bet of 50 and 40
        // money, Play is disabled; with 50 money it is enabled, because the check uses <=.
        if (int.Parse(btn.transform.Find("DollarImage/BetCount").GetComponent<Text>().text) <= PlayerPrefs.GetInt("money")) {
            _roomsBG.transform.Find("PlayButton").GetComponent<Button>().interactable = true;
        } else {
            _roomsBG.transform.Find("PlayButton").GetComponent<Button>().interactable = false;
        }
    }


    public void JoinRoom() {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);
    }


    public virtual void OnJoinedRoom() {
    }


    public void EnablePlaceHolder(Text text) {
        // 170/255 is about 0.67, a mid grey at full opacity.
        text.color = new Color(170 / 255f, 170 / 255f, 170 / 255f, 1);
        text.enabled = true;
    }
    public void CheckCash(InputField cashText) {
        // Text that does not parse is left alone. With 500 typed and 300 money, the bet field
        // under _roomBet's parent is set to "300".
        if (int.TryParse(cashText.text, out int bet) && bet > PlayerPrefs.GetInt("money")) {
            _roomBet.transform.parent.GetComponent<InputField>().text = PlayerPrefs.GetInt("money").ToString();
        }
    }




    /// <summary>
    /// LOBBY MENUS
    /// </summary>
    public void DisableRoomsBG() {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);


        _roomsBG.SetActive(false);
        // Both tweens last 0.5 s, and ChangeFarPlane runs only after the move completes.
        _menuManager._cameraTransform.DOMove(new Vector3(2, 11, -5), 0.5f).SetEase(Ease.InOutCubic).OnComplete(_menuManager.ChangeFarPlane);
        _menuManager._cameraTransform.DORotate(new Vector3(80f, -90f, 0), 0.5f).SetEase(Ease.InOutCubic);
    }


    public void DisableLeaveBG() {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);
        _leaveBG.SetActive(false);
    }


    public void CancelWaiting() {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[1]);
        _waitBG.SetActive(false);
    }


    public void LeaveRoom() {
        _leaveLobby = true;
    }


    public void CheckPlayers() {
    }



    /// <summary>
    /// CHARACTER SELECTION
    /// </summary>
    public void DisableWaitBG() {
        _waitBG.SetActive(false);
        _roomsBG.SetActive(false);

        // The wait and room panels are hidden before the character intro starts.
        StartCoroutine(ShowCharacterForSelectionNetwork());
    }
    public void LeaveCharacterSelection() {
        // Setting the flag first makes the next lobby callback return early instead of clearing
        // the room list.
        _leaveLobby = true;


        _leaveBG.SetActive(true);



        StartCoroutine(_menuManager.HideCharacterForSelection());
    }
    public void SetReadyAndCheck(int playerID) {
        GetComponent<AudioSource>().PlayOneShot(_menuManager._menuClips[2]);

        if (playerID == 1) {
            transform.Find("Character 1/ReadyButton").GetComponent<SpriteRenderer>().color = Color.white;
            // An alpha of 0 hides the not-ready sprite, and the ready sprite is shown in its
            // place.
            transform.Find("Character 1/NotReadyButton").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);
        } else {
            transform.Find("Character 2/ReadyButton").GetComponent<SpriteRenderer>().color = Color.white;
            transform.Find("Character 2/NotReadyButton").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);
        }
    }





    public IEnumerator ShowCharacterForSelectionNetwork() {
        _menuManager._moneyText.GetComponent<Text>().DOFade(0, 0.5f);
        _menuManager._moneyText.transform.parent.GetComponent<Image>().DOFade(0, 0.5f);
        _menuManager._moneyText.transform.parent.transform.Find("DollarSymbol").GetComponent<Image>().DOFade(0, 0.5f);
        // The money display fades over 0.5 s, then after 1 s the portal plays and both characters
        // rise over 2 s, while their not-ready buttons and the menu label fade in after a 2 s
        // delay.
        yield return new WaitForSeconds(1f);
        transform.Find("Portal").GetComponent<ParticleSystem>().Play();
        transform.Find("Portal").GetComponent<AudioSource>().Play();
        _menuManager._character_1.DOMoveY(0, 2f).SetEase(Ease.InOutCubic);
        _menuManager._character_2.DOMoveY(0, 2f).SetEase(Ease.InOutCubic);
        transform.Find("Character 1/NotReadyButton").GetComponent<SpriteRenderer>().DOFade(1, 0.3f).SetDelay(2f);
        transform.Find("Character 2/NotReadyButton").GetComponent<SpriteRenderer>().DOFade(1, 0.3f).SetDelay(2f);
        transform.Find("Menu Button Character Selection").GetComponent<TextMeshPro>().DOFade(1, 0.3f).SetDelay(2f);
        yield return new WaitForSeconds(1f);
        transform.Find("PlayCar").GetComponent<PlayMakerFSM>().SendEvent("RIDE TO CHARACTERS");
        yield return new WaitForSeconds(1f);
        transform.Find("PlayCar").GetComponent<AudioSource>().Play();
        // Marks the menu as being in character selection once the car sound starts, about 3 s
        // after the coroutine began.
        _menuManager._menuName = "characterSelection";
    }


    public IEnumerator WaitForGameStartNetwork() {
        if (GameObject.Find("AdsBanner") != null) {
            GameObject.Find("AdsBanner").SetActive(false);
        }


        _menuManager._cameraTransform.DOMove(new Vector3(3f, 1.5f, -8), 2f).SetEase(Ease.InOutCubic);
        yield return new WaitForSeconds(1f);
        transform.Find("Character 1/Character Selection Right").gameObject.SetActive(false);
        transform.Find("Character 1/Character Selection Left").gameObject.SetActive(false);
        transform.Find("Character 1/CharacterType Text").gameObject.SetActive(false);
        transform.Find("Character 2/Character Selection Right").gameObject.SetActive(false);
        transform.Find("Character 2/Character Selection Left").gameObject.SetActive(false);
        transform.Find("Character 2/CharacterType Text").gameObject.SetActive(false);
        transform.Find("PlayCar").GetComponent<PlayMakerFSM>().SendEvent("OPEN DOOR");
        yield return new WaitForSeconds(1.5f);



        // The analytics event is sent just before the scene changes.
        Analytics.CustomEvent("Game Start", new Dictionary<string, object>
        {
            { "Chosen level", _menuManager._playModeName.text },
            { "PvP or PvE", _menuManager._gameMode },
            { "Rounds", _menuManager._roundCountText.text },
            { "Quality Level", QualitySettings.GetQualityLevel().ToString() }
        });


        // Set so that a later OnJoinedLobby skips clearing rooms once.
        _leaveLobby = true;
        // The scene name joins the level and mode with an underscore, so level "Desert" and mode
        // "PvP" load "Desert_PvP".
        SceneManager.LoadScene(_menuManager._playModeName.text + "_" + _menuManager._gameMode);
    }
}
