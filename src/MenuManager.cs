/*
 * Runs a 3D main menu: each mouse click, or a touch turned into one, is raycast, and the
 * collider's name is handled according to the state string _menuName. Each To...Menu method tweens
 * a screen's objects into view and sets _menuName. Each click handler tweens the current objects
 * away and calls the next method, so the state string decides which collider names get answered.
 * The flow goes main, then player count, then play-mode picker, then character selection. From
 * there a coroutine writes the chosen meshes, materials and round count into static fields of
 * GameManager or EditorManagerScript and loads a scene. Start sets up saved money, first-run
 * defaults and a background music object that outlives scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using HutongGames.PlayMaker;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Every lookup goes through fixed Transform.Find paths and collider names such as "Character
/// 1/CharacterType Text". Renaming any of these objects makes Find return null, which throws on the
/// following GetComponent. It can also leave a click silently unanswered in Update.
/// </summary>
public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Found in Start under "MoneyBG/Money". Its parent's Image and the parent's "DollarSymbol"
    /// child are always faded together with it to show or hide the money display.
    /// </summary>
    [HideInInspector] public Text _moneyText;
    [HideInInspector] public TextMeshPro _playModeName;
    SpriteRenderer _playModeSpriteRenderer;

    AudioSource _audioSource;
    [HideInInspector] public Transform _cameraTransform;
    [HideInInspector] public Transform _character_1;
    [HideInInspector] public Transform _character_2;
    /// <summary>
    /// Index 0 is the looping menu track and index 1 is the click sound used by every button, so
    /// the array needs at least two entries.
    /// </summary>
    public AudioClip[] _menuClips;

    /// <summary>
    /// Indexes either _playModeNames/_playModeSprites or, when _gameMode is "Net", the online pair.
    /// Each name array and its sprite array must have the same length. ToPlayMenu resets this to 0.
    /// </summary>
    int _currentPlayMode = 0;
    /// <summary>
    /// Index into the mesh array of the player's current type. It is reset to 0 whenever that
    /// player's type changes, so it never points past a shorter array.
    /// </summary>
    int _currentCharacterPlayer1 = 0;
    int _currentCharacterPlayer2 = 0;

    /// <summary>
    /// Type index: the switches in Update map 0 to citizens, 1 to vikings and 2 to western meshes.
    /// The same value indexes _characterTypeNames and _characterMaterials. Player 2 starts at 1,
    /// but its mesh and label stay as placed in the scene until its first type click.
    /// </summary>
    int _currentTypePlayer1 = 0;
    int _currentTypePlayer2 = 1;

    public string[] _playModeNames;
    public string[] _playModeOnlineNames;
    /// <summary>
    /// The length of this array sets the wrap point for type cycling. _characterMaterials is
    /// indexed by the same type value, so it needs at least as many entries.
    /// </summary>
    public string[] _characterTypeNames;

    public Sprite[] _playModeSprites;
    public Sprite[] _playModeOnlineSprites;

    public Mesh[] _vikingsMesh;
    public Mesh[] _citizensMesh;
    public Mesh[] _westernMesh;

    public Material[] _characterMaterials;

    /// <summary>
    /// Holds "main", "options", "playersCount", "play", "characterSelection", "shop", "sandbox" or
    /// "transition". Update reacts to the first five. Clicks made in any other state are ignored by
    /// this class.
    /// </summary>
    [HideInInspector] public string _menuName;
    /// <summary>
    /// Set to "PvP", "PvE", "Sbx" or "Net". "Net" switches to the online arrays and leaves the room
    /// when going back. "Sbx" hides the round selector and loads the Sandbox scene. Any other value
    /// becomes the suffix of the loaded scene's name.
    /// </summary>
    [HideInInspector] public string _gameMode;

    /// <summary>
    /// Static, so the toggle survives reloads of this scene while the app runs. It is not written
    /// to PlayerPrefs, so sound comes back on after a restart.
    /// </summary>
    static bool _isSoundOff = false;
    GameObject _shop;

    [HideInInspector] public SpriteRenderer _characterSelectionRight_1;
    [HideInInspector] public SpriteRenderer _characterSelectionLeft_1;

    [HideInInspector] public SpriteRenderer _characterSelectionRight_2;
    [HideInInspector] public SpriteRenderer _characterSelectionLeft_2;

    [HideInInspector] public SpriteRenderer _roundSelectionRight;
    [HideInInspector] public SpriteRenderer _roundSelectionLeft;

    [HideInInspector] public SpriteRenderer _characterTypeRight_1;
    [HideInInspector] public SpriteRenderer _characterTypeLeft_1;

    [HideInInspector] public SpriteRenderer _characterTypeRight_2;
    [HideInInspector] public SpriteRenderer _characterTypeLeft_2;

    [HideInInspector] public TextMeshPro _characterTypeText_1;
    [HideInInspector] public TextMeshPro _characterTypeText_2;

    [HideInInspector] public TextMeshPro _roundText;
    [HideInInspector] public TextMeshPro _roundCountText;

    void Start()
    {
        // Turns taps into mouse events, so the GetMouseButtonDown check in Update also serves
        // touch screens.
        Input.simulateMouseWithTouches = true;
        Application.targetFrameRate = 30;

        // PlayerPrefs.GetInt returns 0 for a missing key. On the first launch this grants 50 money
        // and sets the flag so the grant never repeats.
        if (PlayerPrefs.GetInt("isFirstTime") == 0)
        {
            PlayerPrefs.SetInt("money", 50);
            PlayerPrefs.SetInt("isFirstTime", 1);
        }

        _moneyText = GameObject.Find("MoneyBG/Money").GetComponent<Text>();
        _moneyText.text = PlayerPrefs.GetInt("money").ToString();

        // The play-mode label's first two children are the left and right arrow sprites.
        // ToPlayMenu and the back handlers fade them through GetChild(0) and GetChild(1).
        _playModeName = transform.Find("PlayModeName Text").GetComponent<TextMeshPro>();
        _playModeSpriteRenderer = transform.Find("PlayMode Sprite").GetComponent<SpriteRenderer>();

        _cameraTransform = GameObject.Find("MenuCamera").transform;
        _audioSource = GetComponent<AudioSource>();

        _character_1 = transform.Find("Character 1");
        _character_2 = transform.Find("Character 2");

        // The selection arrows are direct children of "Character N", while the type arrows sit one
        // level deeper under "CharacterType Text". Update relies on this depth to tell the two
        // players apart.
        _characterSelectionLeft_1 = transform.Find("Character 1/Character Selection Left").GetComponent<SpriteRenderer>();
        _characterSelectionLeft_2 = transform.Find("Character 2/Character Selection Left").GetComponent<SpriteRenderer>();

        _characterSelectionRight_1 = transform.Find("Character 1/Character Selection Right").GetComponent<SpriteRenderer>();
        _characterSelectionRight_2 = transform.Find("Character 2/Character Selection Right").GetComponent<SpriteRenderer>();

        _characterTypeLeft_1 = transform.Find("Character 1/CharacterType Text/Character Type Left").GetComponent<SpriteRenderer>();
        _characterTypeLeft_2 = transform.Find("Character 2/CharacterType Text/Character Type Left").GetComponent<SpriteRenderer>();

        _characterTypeRight_1 = transform.Find("Character 1/CharacterType Text/Character Type Right").GetComponent<SpriteRenderer>();
        _characterTypeRight_2 = transform.Find("Character 2/CharacterType Text/Character Type Right").GetComponent<SpriteRenderer>();

        _characterTypeText_1 = transform.Find("Character 1/CharacterType Text").GetComponent<TextMeshPro>();
        _characterTypeText_2 = transform.Find("Character 2/CharacterType Text").GetComponent<TextMeshPro>();

        _roundSelectionLeft = transform.Find("RoundSelector/Round Left").GetComponent<SpriteRenderer>();
        _roundSelectionRight = transform.Find("RoundSelector/Round Right").GetComponent<SpriteRenderer>();

        // The round label is the RoundSelector object itself. The number shown in RoundCount is
        // the only place the round count is stored.
        _roundText = transform.Find("RoundSelector").GetComponent<TextMeshPro>();
        _roundCountText = transform.Find("RoundSelector/RoundCount").GetComponent<TextMeshPro>();

        // Pulses the start button between its own color and a translucent grey forever: a loop
        // count of -1 with Yoyo tweens there and back every second.
        transform.Find("PlayCar/SM_Veh_Car_Van_01/Start Game Button").GetComponent<SpriteRenderer>().DOColor(new Color(0.4f, 0.4f, 0.4f, 0.7f), 1f)
            .SetLoops(-1, LoopType.Yoyo);

        // GameObject.Find only returns active objects, so ShopBG must be active when the scene
        // starts. ToShopMenu later calls SetActive(true) on this reference.
        _shop = GameObject.Find("ShopBG");

        // The music object is carried across scene loads by DontDestroyOnLoad, so it already
        // exists when the menu is re-entered. If it already plays the menu clip, the early return
        // keeps the track from restarting. No code follows this block, so nothing else is skipped.
        if (GameObject.Find("MusicBG") != null)
        {
            if (GameObject.Find("MusicBG").GetComponent<AudioSource>().clip == _menuClips[0]) { return; }

            GameObject.Find("MusicBG").GetComponent<AudioSource>().clip = _menuClips[0];
            GameObject.Find("MusicBG").GetComponent<AudioSource>().Play();
        }
        else if (GameObject.Find("MusicBG") == null)
        {
            // Created only when no MusicBG exists, so one copy of the music runs no matter how
            // often the menu loads.
            GameObject _musicAudioSource = new GameObject("MusicBG", typeof(AudioSource));
            _musicAudioSource.GetComponent<AudioSource>().clip = _menuClips[0];
            _musicAudioSource.GetComponent<AudioSource>().volume = 0.2f;
            _musicAudioSource.GetComponent<AudioSource>().loop = true;
            _musicAudioSource.GetComponent<AudioSource>().Play();

            DontDestroyOnLoad(_musicAudioSource);
        }
    }


    void Update()
    {
        // A single 100-unit raycast from Camera.main per press. Only objects with colliders can be
        // clicked, and each handled name must be unique within its state.
        if (Input.GetMouseButtonDown(0) && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100f))
        {
            if (_menuName == "main")
            {
                // The clicked button slides back to z 1.5 and fades at once, while the other two
                // follow after 0.3 s. ToCountPlayersMenu then brings its buttons in with its own
                // 0.3 s delay, so the screens overlap briefly.
                if (hit.collider.name == "Play Button")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);
                    hit.collider.transform.DOMoveZ(1.5f, 0.5f);
                    hit.collider.GetComponent<TextMeshPro>().DOFade(0f, 0.2f);

                    transform.Find("Options Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("Options Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    transform.Find("Shop Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("Shop Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    ToCountPlayersMenu();
                }
                else if (hit.collider.name == "Options Button")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);
                    hit.collider.transform.DOMoveZ(1.5f, 0.5f);
                    hit.collider.GetComponent<TextMeshPro>().DOFade(0f, 0.2f);

                    transform.Find("Play Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("Play Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    transform.Find("Shop Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("Shop Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    ToOptionsMenu();
                }
                else if (hit.collider.name == "Shop Button")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);
                    hit.collider.transform.DOMoveZ(1.5f, 0.5f);
                    hit.collider.GetComponent<TextMeshPro>().DOFade(0f, 0.2f);

                    transform.Find("Options Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("Options Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    transform.Find("Play Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("Play Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f).OnComplete(ToShopMenu);
                }
            }
            else if (_menuName == "options")
            {
                if (hit.collider.name == "Graphics Right" || hit.collider.name == "Graphics Left")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);
                    bool isRight = hit.collider.name == "Graphics Right";

                    // Cycles quality levels 0 to 5 with wrap-around. Pressing left at 0 gives 5
                    // and pressing right at 5 gives 0; otherwise the level moves by one, so 2 and
                    // right gives 3. The label then reads QualitySettings.names at the new level.
                    if (QualitySettings.GetQualityLevel() == 0 && !isRight) { QualitySettings.SetQualityLevel(5); }
                    else if (QualitySettings.GetQualityLevel() == 5 && isRight) { QualitySettings.SetQualityLevel(0); }
                    else { QualitySettings.SetQualityLevel(QualitySettings.GetQualityLevel() + (isRight ? 1 : -1)); }

                    transform.Find("GraphicsText/GraphicsLevel").GetComponent<TextMeshPro>().text = QualitySettings.names[QualitySettings.GetQualityLevel()];
                }
                else if (hit.collider.name == "Sound Right" || hit.collider.name == "Sound Left")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);
                    // Both arrows do the same thing and flip the flag. AudioListener.volume mutes
                    // or restores all audio, this menu's music and clicks included.
                    _isSoundOff = !_isSoundOff;

                    AudioListener.volume = _isSoundOff ? 0 : 1;
                    transform.Find("SoundText/SoundOnOff").GetComponent<TextMeshPro>().text = _isSoundOff ? "OFF" : "ON";
                }
                else if (hit.collider.name == "Menu Button")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);

                    // Slides the graphics and sound rows to z 3.5 and fades their labels and
                    // arrows. The back button itself only fades, without moving, before the main
                    // buttons return.
                    transform.Find("GraphicsText").DOMoveZ(3.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("GraphicsText").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);
                    transform.Find("GraphicsText/GraphicsLevel").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    transform.Find("GraphicsText/Graphics Right").GetComponent<SpriteRenderer>().DOFade(0f, 0.2f).SetDelay(0.3f);
                    transform.Find("GraphicsText/Graphics Left").GetComponent<SpriteRenderer>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    transform.Find("SoundText").DOMoveZ(3.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("SoundText").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);
                    transform.Find("SoundText/SoundOnOff").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    transform.Find("SoundText/Sound Right").GetComponent<SpriteRenderer>().DOFade(0f, 0.2f).SetDelay(0.3f);
                    transform.Find("SoundText/Sound Left").GetComponent<SpriteRenderer>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    transform.Find("Menu Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f);

                    ToMainMenu();
                }
            }
            else if (_menuName == "playersCount")
            {
                // PvP and PvE differ only in which button moves first and in the mode string
                // passed to ToPlayMenu.
                if (hit.collider.name == "PvP Button")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);
                    hit.collider.transform.DOMoveZ(1.5f, 0.5f);
                    hit.collider.GetComponent<TextMeshPro>().DOFade(0f, 0.2f);

                    transform.Find("PvE Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("PvE Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    transform.Find("Editor Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("Editor Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    ToPlayMenu("PvP");
                }
                else if (hit.collider.name == "PvE Button")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);
                    hit.collider.transform.DOMoveZ(1.5f, 0.5f);
                    hit.collider.GetComponent<TextMeshPro>().DOFade(0f, 0.2f);

                    transform.Find("PvP Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("PvP Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    transform.Find("Editor Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("Editor Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    ToPlayMenu("PvE");
                }
                else if (hit.collider.name == "Editor Button")
                {
                    // Hands control to MenuEditorManager.OpenEditorMenu and hides the money
                    // display. Update answers no clicks in the "sandbox" state set below.
                    _audioSource.PlayOneShot(_menuClips[1]);

                    hit.collider.transform.DOMoveZ(1.5f, 0.5f);
                    hit.collider.GetComponent<TextMeshPro>().DOFade(0f, 0.2f);

                    transform.Find("PvP Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("PvP Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    transform.Find("PvE Button").DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    transform.Find("PvE Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f).SetDelay(0.3f);

                    GetComponent<MenuEditorManager>().OpenEditorMenu();

                    _moneyText.GetComponent<Text>().DOFade(0f, 0.5f);
                    _moneyText.transform.parent.GetComponent<Image>().DOFade(0f, 0.5f);
                    _moneyText.transform.parent.transform.Find("DollarSymbol").GetComponent<Image>().DOFade(0f, 0.5f);

                    _menuName = "sandbox";
                    _gameMode = "Sbx";
                }
            }
            else if (_menuName == "play")
            {
                if (hit.collider == null) { return; }

                // The index moves by one and then wraps against the array for the active mode.
                // With three offline modes, index 2 and right gives 3, which becomes 0; index 0
                // and left gives -1, which becomes 2.
                if (hit.collider.name == "PlayMode Right" || hit.collider.name == "PlayMode Left")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);
                    bool isRight = hit.collider.name == "PlayMode Right";
                    _currentPlayMode += isRight ? 1 : -1;

                    if (isRight) { if (_currentPlayMode >= (_gameMode == "Net" ? _playModeOnlineNames.Length : _playModeNames.Length)) { _currentPlayMode = 0; } }
                    else if (!isRight && _currentPlayMode < 0) { _currentPlayMode = (_gameMode == "Net" ? _playModeOnlineNames.Length : _playModeNames.Length) - 1; }

                    // Label and sprite come from parallel arrays with the same index, so both
                    // arrays for a mode must have matching lengths.
                    _playModeName.text = _gameMode == "Net" ? _playModeOnlineNames[_currentPlayMode] : _playModeNames[_currentPlayMode];
                    _playModeSpriteRenderer.sprite = _gameMode == "Net" ? _playModeOnlineSprites[_currentPlayMode] : _playModeSprites[_currentPlayMode];
                }

                else if (hit.collider.name == "Menu Button")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);
                    hit.collider.GetComponent<TextMeshPro>().DOFade(0f, 0.2f);

                    // Sends the label to z 1.5 and the sprite to z 4.5 while fading them and the
                    // two arrow children, then returns to the main screen.
                    _playModeName.transform.DOMoveZ(1.5f, 0.5f).SetDelay(0.3f);
                    _playModeName.DOFade(0f, 0.2f).SetDelay(0.3f);

                    for (int i = 0; i < 2; i++) { _playModeName.transform.GetChild(i).GetComponent<SpriteRenderer>().DOFade(0f, 0.2f).SetDelay(0.3f); }

                    _playModeSpriteRenderer.transform.DOMoveZ(4.5f, 0.5f).SetDelay(0.3f);
                    _playModeSpriteRenderer.DOFade(0f, 0.2f).SetDelay(0.3f);

                    ToMainMenu();
                }
                else if (hit.collider.name == "PlayMode Sprite") { ToCharacterSelectionMenu(); }
            }
            else if (_menuName == "characterSelection")
            {
                if (hit.collider == null) { return; }

                if (hit.collider.name == "Character Type Right" || hit.collider.name == "Character Type Left")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);

                    bool isRight = hit.collider.name == "Character Type Right";
                    // Type arrows are grandchildren of "Character 1" or "Character 2", so the
                    // grandparent's name identifies the player. Changing type also resets that
                    // player's character index to 0.
                    bool isPlayer1 = hit.collider.transform.parent.transform.parent.name == "Character 1";

                    if (isPlayer1) { _currentCharacterPlayer1 = 0; _currentTypePlayer1 += isRight ? 1 : -1; }
                    else { _currentCharacterPlayer2 = 0; _currentTypePlayer2 += isRight ? 1 : -1; }

                    // Wraps the type index: with three types, 2 and right gives 3, which becomes
                    // 0, and 0 and left gives -1, which becomes 2.
                    if (isRight)
                    {
                        if ((isPlayer1 ? _currentTypePlayer1 : _currentTypePlayer2) == _characterTypeNames.Length)
                        {
                            if (isPlayer1) { _currentTypePlayer1 = 0; }
                            else { _currentTypePlayer2 = 0; }
                        }
                    }
                    else if (!isRight)
                    {
                        if ((isPlayer1 ? _currentTypePlayer1 : _currentTypePlayer2) < 0)
                        {
                            if (isPlayer1) { _currentTypePlayer1 = _characterTypeNames.Length - 1; }
                            else { _currentTypePlayer2 = _characterTypeNames.Length - 1; }
                        }
                    }

                    transform.Find((isPlayer1 ? "Character 1" : "Character 2") + "/CharacterType Text").GetComponent<TextMeshPro>().text = _characterTypeNames[isPlayer1 ? _currentTypePlayer1 : _currentTypePlayer2];

                    // Shows the first mesh of the new type. A type index above 2 matches no case
                    // and leaves the mesh unchanged, though the label and material still update.
                    switch (isPlayer1 ? _currentTypePlayer1 : _currentTypePlayer2)
                    {
                        case 0:
                            transform.Find((isPlayer1 ? "Character 1" : "Character 2") + "/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh = _citizensMesh[0];
                            break;
                        case 1:
                            transform.Find((isPlayer1 ? "Character 1" : "Character 2") + "/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh = _vikingsMesh[0];
                            break;
                        case 2:
                            transform.Find((isPlayer1 ? "Character 1" : "Character 2") + "/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh = _westernMesh[0];
                            break;
                    }

                    // The material follows the type, not the character, so all characters of one
                    // type share the same material entry.
                    transform.Find((isPlayer1 ? "Character 1" : "Character 2") + "/Mesh").GetComponent<SkinnedMeshRenderer>().material = _characterMaterials[isPlayer1 ? _currentTypePlayer1 : _currentTypePlayer2];
                }
                else if (hit.collider.name == "Character Selection Right" || hit.collider.name == "Character Selection Left")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);

                    bool isRight = hit.collider.name == "Character Selection Right";
                    // Selection arrows are direct children of "Character N", so the parent's name
                    // identifies the player here.
                    bool isPlayer1 = hit.collider.transform.parent.name == "Character 1";

                    if (isPlayer1) { _currentCharacterPlayer1 += isRight ? 1 : -1; }
                    else { _currentCharacterPlayer2 += isRight ? 1 : -1; }

                    // Steps through the mesh array of the player's current type and wraps. With
                    // four viking meshes, 3 and right gives 4, which becomes 0, and 0 and left
                    // gives 3. The material is not touched, so it stays as the type chose it.
                    switch (isPlayer1 ? _currentTypePlayer1 : _currentTypePlayer2)
                    {
                        case 0:
                            if ((isPlayer1 ? _currentCharacterPlayer1 : _currentCharacterPlayer2) == _citizensMesh.Length)
                            {
                                if (isPlayer1) { _currentCharacterPlayer1 = 0; }
                                else { _currentCharacterPlayer2 = 0; }
                            }
                            else if ((isPlayer1 ? _currentCharacterPlayer1 : _currentCharacterPlayer2) < 0)
                            {
                                if (isPlayer1) { _currentCharacterPlayer1 = _citizensMesh.Length - 1; }
                                else { _currentCharacterPlayer2 = _citizensMesh.Length - 1; }
                            }

                            transform.Find((isPlayer1 ? "Character 1" : "Character 2") + "/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh = _citizensMesh[isPlayer1 ? _currentCharacterPlayer1 : _currentCharacterPlayer2];
                            break;
                        case 1:
                            if ((isPlayer1 ? _currentCharacterPlayer1 : _currentCharacterPlayer2) == _vikingsMesh.Length)
                            {
                                if (isPlayer1) { _currentCharacterPlayer1 = 0; }
                                else { _currentCharacterPlayer2 = 0; }
                            }
                            else if ((isPlayer1 ? _currentCharacterPlayer1 : _currentCharacterPlayer2) < 0)
                            {
                                if (isPlayer1) { _currentCharacterPlayer1 = _vikingsMesh.Length - 1; }
                                else { _currentCharacterPlayer2 = _vikingsMesh.Length - 1; }
                            }

                            transform.Find((isPlayer1 ? "Character 1" : "Character 2") + "/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh = _vikingsMesh[isPlayer1 ? _currentCharacterPlayer1 : _currentCharacterPlayer2];
                            break;
                        case 2:
                            if ((isPlayer1 ? _currentCharacterPlayer1 : _currentCharacterPlayer2) == _westernMesh.Length)
                            {
                                if (isPlayer1) { _currentCharacterPlayer1 = 0; }
                                else { _currentCharacterPlayer2 = 0; }
                            }
                            else if ((isPlayer1 ? _currentCharacterPlayer1 : _currentCharacterPlayer2) < 0)
                            {
                                if (isPlayer1) { _currentCharacterPlayer1 = _westernMesh.Length - 1; }
                                else { _currentCharacterPlayer2 = _westernMesh.Length - 1; }
                            }

                            transform.Find((isPlayer1 ? "Character 1" : "Character 2") + "/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh = _westernMesh[isPlayer1 ? _currentCharacterPlayer1 : _currentCharacterPlayer2];
                            break;
                    }
                }
                else if (hit.collider.name == "Round Right" || hit.collider.name == "Round Left")
                {
                    _audioSource.PlayOneShot(_menuClips[1]);

                    bool isRight = hit.collider.name == "Round Right";
                    // The count is read back from the displayed text, so that text must stay a
                    // valid integer or int.Parse throws. It cycles from 1 to 9: 9 and right gives
                    // 1, and 1 and left gives 9.
                    int _roundsCount = int.Parse(_roundCountText.text);
                    _roundsCount += isRight ? 1 : -1;

                    if (_roundsCount > 9) { _roundsCount = 1; }
                    else if (_roundsCount < 1) { _roundsCount = 9; }

                    _roundCountText.text = _roundsCount.ToString();
                }
                else if (hit.collider.name == "Menu Button Character Selection")
                {
                    // In online mode the room is left before the selection screen is torn down.
                    if (_gameMode == "Net") { GetComponent<MenuNetworkManager>().LeaveRoom(); }
                    StartCoroutine(HideCharacterForSelection());
                }
                else if (hit.collider.name == "Start Game Button")
                {
                    // No click is answered once the start sequence runs.
                    _menuName = "transition";
                    StartCoroutine(WaitForGameStart());
                }
            }
        }
    }

    /// <summary>
    /// Called on completion of the camera's return flight in HideCharacterForSelection. It restores
    /// the short far plane after ToCharacterSelectionMenu raised it to 200.
    /// </summary>
    public void ChangeFarPlane() { _cameraTransform.GetComponent<CinemachineVirtualCamera>().m_Lens.FarClipPlane = 20; }

    /// <summary>
    /// Each button is first snapped to z -11 and then tweened to z -5 after 0.3 s, fading to 0.7
    /// alpha. This gives the same entry motion however far the exit tween moved it. The state
    /// changes at once, so clicks are answered before the tweens finish.
    /// </summary>
    public void ToMainMenu()
    {
        transform.Find("Play Button").position = new Vector3(transform.Find("Play Button").position.x, transform.Find("Play Button").position.y, -11f);
        transform.Find("Play Button").DOMoveZ(-5f, 0.5f).SetDelay(0.3f);
        transform.Find("Play Button").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        transform.Find("Options Button").position = new Vector3(transform.Find("Options Button").position.x, transform.Find("Options Button").position.y, -11f);
        transform.Find("Options Button").DOMoveZ(-5f, 0.5f).SetDelay(0.3f);
        transform.Find("Options Button").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        transform.Find("Shop Button").position = new Vector3(transform.Find("Shop Button").position.x, transform.Find("Shop Button").position.y, -11f);
        transform.Find("Shop Button").DOMoveZ(-5f, 0.5f).SetDelay(0.3f);
        transform.Find("Shop Button").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        _moneyText.GetComponent<Text>().DOFade(1f, 0.5f);
        _moneyText.transform.parent.GetComponent<Image>().DOFade(1f, 0.5f);
        _moneyText.transform.parent.transform.Find("DollarSymbol").GetComponent<Image>().DOFade(1f, 0.5f);

        _menuName = "main";
    }

    /// <summary>
    /// Same snap-then-slide entry as ToMainMenu for the three player-count buttons.
    /// </summary>
    public void ToCountPlayersMenu()
    {
        transform.Find("PvP Button").position = new Vector3(transform.Find("PvP Button").position.x, transform.Find("PvP Button").position.y, -11f);
        transform.Find("PvP Button").DOMoveZ(-5f, 0.5f).SetDelay(0.3f);
        transform.Find("PvP Button").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        transform.Find("PvE Button").position = new Vector3(transform.Find("PvE Button").position.x, transform.Find("PvE Button").position.y, -11f);
        transform.Find("PvE Button").DOMoveZ(-5f, 0.5f).SetDelay(0.3f);
        transform.Find("PvE Button").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        transform.Find("Editor Button").position = new Vector3(transform.Find("Editor Button").position.x, transform.Find("Editor Button").position.y, -11f);
        transform.Find("Editor Button").DOMoveZ(-5f, 0.5f).SetDelay(0.3f);
        transform.Find("Editor Button").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        _menuName = "playersCount";
    }

    /// <summary>
    /// The quality and sound labels are refreshed from global state before they fade in, so they
    /// match any change made since the screen was last shown.
    /// </summary>
    public void ToOptionsMenu()
    {
        transform.Find("GraphicsText").position = new Vector3(transform.Find("GraphicsText").position.x, transform.Find("GraphicsText").position.y, -11f);
        transform.Find("GraphicsText").DOMoveZ(-5f, 0.5f).SetDelay(0.3f);
        transform.Find("GraphicsText").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        transform.Find("GraphicsText/GraphicsLevel").GetComponent<TextMeshPro>().text = QualitySettings.names[QualitySettings.GetQualityLevel()];
        transform.Find("GraphicsText/GraphicsLevel").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        transform.Find("GraphicsText/Graphics Right").GetComponent<SpriteRenderer>().DOFade(0.7f, 0.2f).SetDelay(0.3f);
        transform.Find("GraphicsText/Graphics Left").GetComponent<SpriteRenderer>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        transform.Find("SoundText").position = new Vector3(transform.Find("SoundText").position.x, transform.Find("SoundText").position.y, -11f);
        transform.Find("SoundText").DOMoveZ(-5f, 0.5f).SetDelay(0.3f);
        transform.Find("SoundText").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        transform.Find("SoundText/SoundOnOff").GetComponent<TextMeshPro>().text = _isSoundOff ? "OFF" : "ON";
        transform.Find("SoundText/SoundOnOff").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        transform.Find("SoundText/Sound Right").GetComponent<SpriteRenderer>().DOFade(0.7f, 0.2f).SetDelay(0.3f);
        transform.Find("SoundText/Sound Left").GetComponent<SpriteRenderer>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        transform.Find("Menu Button").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        _menuName = "options";
    }

    /// <summary>
    /// Moves the camera straight to a fixed pose with no tween. Update answers no clicks in the
    /// "shop" state, so returning is left to the shop object.
    /// </summary>
    public void ToShopMenu()
    {
        _cameraTransform.position = new Vector3(-33f, 1f, -34f);
        _cameraTransform.eulerAngles = new Vector3(1f, 19f, 0f);

        _shop.SetActive(true);

        _menuName = "shop";
    }

    /// <summary>
    /// Resets the mode index and shows entry 0 of the array for the chosen mode. Only "Net" brings
    /// the money display back at this point.
    /// </summary>
    public void ToPlayMenu(string gameMode)
    {
        _gameMode = gameMode;

        _currentPlayMode = 0;

        if (_gameMode == "Net")
        {
            _moneyText.GetComponent<Text>().DOFade(1f, 0.5f);
            _moneyText.transform.parent.GetComponent<Image>().DOFade(1f, 0.5f);
            _moneyText.transform.parent.transform.Find("DollarSymbol").GetComponent<Image>().DOFade(1f, 0.5f);

            _playModeName.text = _playModeOnlineNames[0];
            _playModeSpriteRenderer.sprite = _playModeOnlineSprites[0];
        }
        else
        {
            _playModeName.text = _playModeNames[0];
            _playModeSpriteRenderer.sprite = _playModeSprites[0];
        }

        _playModeName.transform.position = new Vector3(_playModeName.transform.position.x, _playModeName.transform.position.y, -11f);
        _playModeName.transform.DOMoveZ(-5f, 0.5f).SetDelay(0.3f);
        _playModeName.DOFade(0.7f, 0.2f).SetDelay(0.3f);

        for (int i = 0; i < 2; i++) { _playModeName.transform.GetChild(i).GetComponent<SpriteRenderer>().DOFade(0.7f, 0.2f).SetDelay(0.3f); }

        _playModeSpriteRenderer.transform.position = new Vector3(_playModeSpriteRenderer.transform.position.x, _playModeSpriteRenderer.transform.position.y, -11f);
        _playModeSpriteRenderer.transform.DOMoveZ(-5f, 0.5f).SetDelay(0.3f);
        _playModeSpriteRenderer.DOFade(0.7f, 0.2f).SetDelay(0.3f);

        transform.Find("Menu Button").GetComponent<TextMeshPro>().DOFade(0.7f, 0.2f).SetDelay(0.3f);

        _menuName = "play";
    }

    /// <summary>
    /// The "transition" state ignores clicks while the camera flies down for 0.5 s. The far plane
    /// goes to 200 so the distant scene is drawn. ShowCharacterForSelection sets the next state
    /// when its sequence ends.
    /// </summary>
    public void ToCharacterSelectionMenu()
    {
        _audioSource.PlayOneShot(_menuClips[1]);

        transform.Find("Menu Button").GetComponent<TextMeshPro>().DOFade(0f, 0.2f);

        _playModeName.transform.DOMoveZ(3.5f, 0.5f).SetDelay(0.3f);
        _playModeName.DOFade(0f, 0.2f).SetDelay(0.3f);

        for (int i = 0; i < 2; i++) { _playModeName.transform.GetChild(i).GetComponent<SpriteRenderer>().DOFade(0f, 0.2f).SetDelay(0.3f); }

        _playModeSpriteRenderer.transform.DOMoveZ(3.5f, 0.5f).SetDelay(0.3f);
        _playModeSpriteRenderer.DOFade(0f, 0.2f).SetDelay(0.3f);

        _menuName = "transition";
        _cameraTransform.GetComponent<CinemachineVirtualCamera>().m_Lens.FarClipPlane = 200;
        _cameraTransform.DOMove(new Vector3(5f, 1.15f, -5f), 0.5f).SetEase(Ease.OutBack);
        _cameraTransform.DORotate(Vector3.up * -90f, 0.5f).SetEase(Ease.OutBack);

        if (_gameMode == "Net" || _gameMode == "Sbx")
        {
            _moneyText.GetComponent<Text>().DOFade(0f, 0.5f);
            _moneyText.transform.parent.GetComponent<Image>().DOFade(0f, 0.5f);
            _moneyText.transform.parent.transform.Find("DollarSymbol").GetComponent<Image>().DOFade(0f, 0.5f);
        }

        StartCoroutine(ShowCharacterForSelection());
    }

    /// <summary>
    /// Timeline from its start: after 1 s the portal plays and both characters rise to y 0 over 2
    /// s. The selectors fade in from 3 s to 3.3 s. At 2 s the car gets the "RIDE TO CHARACTERS"
    /// event, and at 3 s the car sound starts and clicks are answered again.
    /// </summary>
    public IEnumerator ShowCharacterForSelection()
    {
        _moneyText.GetComponent<Text>().DOFade(0f, 0.5f);
        _moneyText.transform.parent.GetComponent<Image>().DOFade(0f, 0.5f);
        _moneyText.transform.parent.transform.Find("DollarSymbol").GetComponent<Image>().DOFade(0f, 0.5f);

        yield return new WaitForSeconds(1f);

        transform.Find("Portal").GetComponent<ParticleSystem>().Play(true);
        transform.Find("Portal").GetComponent<AudioSource>().Play();

        _character_1.DOMoveY(0, 2).SetEase(Ease.OutBack);
        _character_2.DOMoveY(0, 2).SetEase(Ease.OutBack);

        _characterSelectionRight_1.DOFade(1f, 0.3f).SetDelay(2f);
        _characterSelectionLeft_1.DOFade(1f, 0.3f).SetDelay(2f);

        _characterTypeText_1.DOFade(1f, 0.3f).SetDelay(2f);
        _characterTypeRight_1.DOFade(1f, 0.3f).SetDelay(2f);
        _characterTypeLeft_1.DOFade(1f, 0.3f).SetDelay(2f);

        _characterSelectionRight_2.DOFade(1f, 0.3f).SetDelay(2f);
        _characterSelectionLeft_2.DOFade(1f, 0.3f).SetDelay(2f);

        _characterTypeText_2.DOFade(1f, 0.3f).SetDelay(2f);
        _characterTypeRight_2.DOFade(1f, 0.3f).SetDelay(2f);
        _characterTypeLeft_2.DOFade(1f, 0.3f).SetDelay(2f);

        // Sandbox has no rounds, so the round selector stays invisible in that mode.
        if (_gameMode != "Sbx")
        {
            _roundText.DOFade(1f, 0.3f).SetDelay(2f);
            _roundSelectionLeft.DOFade(1f, 0.3f).SetDelay(2f);
            _roundSelectionRight.DOFade(1f, 0.3f).SetDelay(2f);
            _roundCountText.DOFade(1f, 0.3f).SetDelay(2f);
        }

        transform.Find("Menu Button Character Selection").GetComponent<TextMeshPro>().DOFade(1f, 0.3f).SetDelay(2f);

        yield return new WaitForSeconds(1);
        transform.Find("PlayCar").GetComponent<PlayMakerFSM>().SendEvent("RIDE TO CHARACTERS");

        yield return new WaitForSeconds(1);
        transform.Find("PlayCar").GetComponent<AudioSource>().Play();

        _menuName = "characterSelection";
    }

    public IEnumerator HideCharacterForSelection()
    {
        // The state is set first so that no more character-selection clicks are handled while the
        // teardown runs.
        _menuName = "main";

        transform.Find("PlayCar").GetComponent<PlayMakerFSM>().SendEvent("RIDE FROM CHARACTERS");

        _characterSelectionRight_1.DOFade(0f, 0.3f);
        _characterSelectionLeft_1.DOFade(0f, 0.3f);

        _characterTypeText_1.DOFade(0f, 0.3f);
        _characterTypeRight_1.DOFade(0f, 0.3f);
        _characterTypeLeft_1.DOFade(0f, 0.3f);

        _characterSelectionRight_2.DOFade(0f, 0.3f);
        _characterSelectionLeft_2.DOFade(0f, 0.3f);

        _characterTypeText_2.DOFade(0f, 0.3f);
        _characterTypeRight_2.DOFade(0f, 0.3f);
        _characterTypeLeft_2.DOFade(0f, 0.3f);

        _roundText.DOFade(0f, 0.3f);
        _roundSelectionLeft.DOFade(0f, 0.3f);
        _roundSelectionRight.DOFade(0f, 0.3f);
        _roundCountText.DOFade(0f, 0.3f);

        transform.Find("Menu Button Character Selection").GetComponent<TextMeshPro>().DOFade(0f, 0.3f);

        // The ready markers are hidden along with everything else even though this class never
        // shows them.
        transform.Find("Character 1/NotReadyButton").GetComponent<SpriteRenderer>().DOFade(0f, 0.3f);
        transform.Find("Character 2/NotReadyButton").GetComponent<SpriteRenderer>().DOFade(0f, 0.3f);

        transform.Find("Character 1/ReadyButton").GetComponent<SpriteRenderer>().DOFade(0f, 0.3f);
        transform.Find("Character 2/ReadyButton").GetComponent<SpriteRenderer>().DOFade(0f, 0.3f);

        // After the 0.3 s fades plus margin, the characters sink to y -2 over 2 s. Then the camera
        // returns overhead in 0.5 s, with ChangeFarPlane on completion, and the main buttons come
        // back.
        yield return new WaitForSeconds(0.5f);

        transform.Find("Portal").GetComponent<ParticleSystem>().Play(true);
        transform.Find("Portal").GetComponent<AudioSource>().Play();

        _character_1.DOMoveY(-2, 2).SetEase(Ease.OutBack);
        _character_2.DOMoveY(-2, 2).SetEase(Ease.OutBack);

        yield return new WaitForSeconds(2);

        _cameraTransform.DOMove(new Vector3(2, 11, -5), 0.5f).SetEase(Ease.OutBack).OnComplete(ChangeFarPlane);
        _cameraTransform.DORotate(new Vector3(80, -90, 0), 0.5f).SetEase(Ease.OutBack);

        _moneyText.GetComponent<Text>().DOFade(1, 0.5f);
        _moneyText.transform.parent.GetComponent<Image>().DOFade(1, 0.5f);
        _moneyText.transform.parent.transform.Find("DollarSymbol").GetComponent<Image>().DOFade(1, 0.5f);

        ToMainMenu();
    }

    /// <summary>
    /// Total run time is 2.5 s: selectors fade and the camera dollies in, after 1 s the selectors
    /// are switched off and the car door opens, and 1.5 s later the event is logged and the scene
    /// loads.
    /// </summary>
    IEnumerator WaitForGameStart()
    {
        if (GameObject.Find("AdsBanner") != null) { GameObject.Find("AdsBanner").SetActive(false); }

        _characterSelectionRight_1.DOFade(0f, 0.3f);
        _characterSelectionLeft_1.DOFade(0f, 0.3f);

        _characterTypeText_1.DOFade(0f, 0.3f);
        _characterTypeRight_1.DOFade(0f, 0.3f);
        _characterTypeLeft_1.DOFade(0f, 0.3f);

        _characterSelectionRight_2.DOFade(0f, 0.3f);
        _characterSelectionLeft_2.DOFade(0f, 0.3f);

        _characterTypeText_2.DOFade(0f, 0.3f);
        _characterTypeRight_2.DOFade(0f, 0.3f);
        _characterTypeLeft_2.DOFade(0f, 0.3f);

        _roundText.DOFade(0f, 0.3f);
        _roundSelectionLeft.DOFade(0f, 0.3f);
        _roundSelectionRight.DOFade(0f, 0.3f);
        _roundCountText.DOFade(0f, 0.3f);

        transform.Find("Menu Button Character Selection").GetComponent<TextMeshPro>().DOFade(0f, 0.3f);

        _cameraTransform.DOMove(new Vector3(3, 1.5f, -8), 2).SetEase(Ease.OutBack);

        yield return new WaitForSeconds(1);
        // By now the 0.3 s fades are finished. Deactivating the objects also removes their
        // colliders from raycasts.
        transform.Find("Character 1/Character Selection Right").gameObject.SetActive(false);
        transform.Find("Character 1/Character Selection Left").gameObject.SetActive(false);
        transform.Find("Character 1/CharacterType Text").gameObject.SetActive(false);

        transform.Find("Character 2/Character Selection Right").gameObject.SetActive(false);
        transform.Find("Character 2/Character Selection Left").gameObject.SetActive(false);
        transform.Find("Character 2/CharacterType Text").gameObject.SetActive(false);

        transform.Find("PlayCar").GetComponent<PlayMakerFSM>().SendEvent("OPEN DOOR");

        yield return new WaitForSeconds(1.5f);

        // Logs a Unity Analytics custom event with the displayed level name, the mode, the round
        // text and the quality level.
        Analytics.CustomEvent("Game Start", new Dictionary<string, object>
        {
            {"Chosen level", _playModeName.text },
            {"Game mode", _gameMode },
            {"Rounds", _roundCountText.text },
            {"Quality Level", QualitySettings.GetQualityLevel().ToString() },
        });

        if (_gameMode == "Sbx")
        {
            // The chosen meshes and materials are read from the preview characters and handed over
            // through static fields, which survive the scene load.
            EditorManagerScript._player1_Mesh = GameObject.Find("Character 1/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh;
            EditorManagerScript._player1_Material = GameObject.Find("Character 1/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMaterial;

            EditorManagerScript._player2_Mesh = GameObject.Find("Character 2/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh;
            EditorManagerScript._player2_Material = GameObject.Find("Character 2/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMaterial;

            SceneManager.LoadScene("Sandbox");
        }
        else
        {
            // The round count is parsed from the displayed text, which the round handlers keep
            // between 1 and 9.
            GameManager._roundsToWin = int.Parse(_roundCountText.text);

            GameManager._player1_Mesh = GameObject.Find("Character 1/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh;
            GameManager._player1_Material = GameObject.Find("Character 1/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMaterial;

            GameManager._player2_Mesh = GameObject.Find("Character 2/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMesh;
            GameManager._player2_Material = GameObject.Find("Character 2/Mesh").GetComponent<SkinnedMeshRenderer>().sharedMaterial;

            GameManager._isFirstTime = true;
            // The scene name is the displayed mode name plus "_" plus the mode string, so a mode
            // named "Farm" in "PvE" loads "Farm_PvE". Such a scene must be in the build.
            SceneManager.LoadScene(_playModeName.text + "_" + _gameMode);
        }
    }
}
