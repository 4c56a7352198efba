/*
 * Runs a touch-driven level editor and then the match played on the edited level. The scene starts
 * frozen with Time.timeScale at 0. Start rebuilds saved objects from PlayerPrefs and starts
 * MoveCamera, which handles panning and pinch zoom. UI buttons switch between coroutines with
 * StopAllCoroutines: CreateObject and the edit path of WaitForChosenObject hand the picked object
 * to MoveObject, AcceptChanges writes it back through SaveSceneObjectData, and the delete path
 * removes entries through DeleteSceneObjectData. _currentHoldingObject, _isEdited and
 * _previousLocation carry the held object between these calls. PlayLevel sets timeScale to 1 and
 * arranges cameras and controls for one or two players, while GameEnd, ReturnToEditor and
 * ReturnToMenu end the match, count plays toward Unity Ads videos and load a scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.Advertisements;

public class EditorManagerScript : MonoBehaviour
{
    /// <summary>
    /// Start hides the game canvas and PlayLevel swaps it in for the editor canvas.
    /// </summary>
    public GameObject _gameCanvas;
    public GameObject _editorCanvas;
    /// <summary>
    /// Prefabs that can be placed; their names are matched against button names in CreateObject and
    /// are part of every PlayerPrefs key.
    /// </summary>
    public GameObject[] _editorPrefabs;
    public LayerMask _layerMask;
    /// <summary>
    /// Static, so the chosen meshes and materials outlive scene loads; Start copies them onto the
    /// scene's player meshes when either mesh is set.
    /// </summary>
    [HideInInspector] public static Mesh _player1_Mesh = null;
    [HideInInspector] public static Mesh _player2_Mesh = null;
    [HideInInspector] public static Material _player1_Material;
    [HideInInspector] public static Material _player2_Material;
    /// <summary>
    /// Static so it survives the scene reloads done by ReturnToEditor and the end-of-match
    /// coroutine; it makes the ad shown alternate between the plain video and the rewarded one.
    /// </summary>
    [HideInInspector] public static bool _isShowedNormalVideo = false;
    /// <summary>
    /// Prefix of every PlayerPrefs key this editor uses, joined with a space to the prefab name,
    /// e.g. level "Park" and prefab "Tree" give keys "Park Tree Count" and "Park Tree PosX 0".
    /// </summary>
    [HideInInspector] public static string _levelName;
    /// <summary>
    /// Set once the end-of-match coroutine begins; while true, GamePause does nothing beyond its
    /// click sound.
    /// </summary>
    [HideInInspector] public bool _isGameEnd;
    /// <summary>
    /// True when the scene has no "JoystickWalk 2" object; then _joystick2 stays null and every use
    /// of it is behind a check of this flag.
    /// </summary>
    [HideInInspector] public bool _playWithAi;
    private Camera _camera;
    /// <summary>
    /// These buttons are swapped as groups: placing an object shows accept, rotate and cancel,
    /// while the idle editor shows edit, delete and play.
    /// </summary>
    public GameObject _acceptButton, _rotateButton, _editButton, _deleteButton, _backButton, _cancelButton, _playButton;
    public GameObject _EnvironmentButton, _PropsButton, _OtherButton, _backToObjectsButton;
    public GameObject _EnvironmentScrollBar, _PropsScrollBar, _OtherScrollBar;
    /// <summary>
    /// The object being placed or edited, null while nothing is held; WaitForChosenObject keeps
    /// polling for taps as long as it is null.
    /// </summary>
    private Transform _currentHoldingObject;
    /// <summary>
    /// Set through SetOnUI so touches on buttons neither pan the camera nor drag the object; the
    /// coroutines clear it when the first touch ends or is cancelled.
    /// </summary>
    private bool _isOnUI;
    private GameObject _gamePauseBG;
    private GameObject _joystick1, _joystick2;
    private AudioSource _audioSource;
    /// <summary>
    /// Index 0 is played on every button press, index 1 when pausing and index 2 when resuming.
    /// </summary>
    public AudioClip[] _clips;
    [HideInInspector] public bool _isOnePlayer;

    private float _desiredMousePosX;
    private float _desiredMousePosY;
    /// <summary>
    /// Field-of-view change per pixel of change in pinch distance.
    /// </summary>
    private float _perspectiveZoomSpeed = 0.1f;
    /// <summary>
    /// Position of an edited object at the moment it was picked; SaveSceneObjectData matches it
    /// against stored entries to find which one to overwrite.
    /// </summary>
    private Vector3 _previousLocation;

    /// <summary>
    /// True while the held object is an existing one picked for editing and false for a new one; it
    /// decides whether saving overwrites an entry or appends one.
    /// </summary>
    private bool _isEdited;

    private void Start()
    {
        // Scaled time and physics stay frozen during editing; the coroutines still run every frame
        // because yield return null does not depend on timeScale.
        Time.timeScale = 0;
        // Saved objects are placed back before the editor camera starts moving.
        LoadSceneObjectsData();
        QualitySettings.shadowProjection = ShadowProjection.CloseFit;

        if (GameObject.Find("Mesh 1") != null)
        {
            // Either mesh being set is taken as a finished choice, and both players' meshes and
            // materials are then copied over.
            if (_player1_Mesh != null || _player2_Mesh != null)
            {
                GameObject.Find("Mesh 1").GetComponent<SkinnedMeshRenderer>().sharedMesh = _player1_Mesh;
                GameObject.Find("Mesh 1").GetComponent<SkinnedMeshRenderer>().sharedMaterial = _player1_Material;

                GameObject.Find("Mesh 2").GetComponent<SkinnedMeshRenderer>().sharedMesh = _player2_Mesh;
                GameObject.Find("Mesh 2").GetComponent<SkinnedMeshRenderer>().sharedMaterial = _player2_Material;
            }
        }

        _audioSource = GetComponent<AudioSource>();
        _gamePauseBG = GameObject.Find("PauseBG");
        _joystick1 = GameObject.Find("JoystickWalk");
        // A scene without a second joystick is played against AI.
        if (GameObject.Find("JoystickWalk 2") == null)
        {
            _playWithAi = true;
        }
        else
        {
            _joystick2 = GameObject.Find("JoystickWalk 2");
        }
        _gameCanvas.SetActive(false);
        _camera = Camera.main;
        // MoveCamera is the idle editor state; the other modes stop it with StopAllCoroutines and
        // restart it when they finish.
        StartCoroutine(MoveCamera());
    }

    /// <summary>
    /// Rebuilds every saved object: for each prefab it reads the stored Count and instantiates that
    /// many copies at the stored whole-number position and Euler rotation. PlayerPrefs.GetInt
    /// returns 0 for a missing key, so a prefab with no saved entries produces nothing and a
    /// missing coordinate reads as 0.
    /// </summary>
    private void LoadSceneObjectsData()
    {
        for (int i = 0; i < _editorPrefabs.Length; i++)
        {
            for (int j = 0; j < PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " Count"); j++)
            {
                Vector3 positionToSet = new Vector3(PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " PosX " + j.ToString()),
                    PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " PosY " + j.ToString()),
                    PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " PosZ " + j.ToString()));

                Vector3 ratotionToSet = new Vector3(PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " RotX " + j.ToString()),
                    PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " RotY " + j.ToString()),
                    PlayerPrefs.GetInt(_levelName + " " + _editorPrefabs[i].name + " RotZ " + j.ToString()));

                GameObject createdObject = Instantiate(_editorPrefabs[i]);
                // The name is reset to the prefab name, dropping the "(Clone)" suffix Unity adds,
                // because it is part of every key used to save or delete this object later.
                createdObject.name = _editorPrefabs[i].name;

                // Objects whose name starts with "CCar" only have the collider on their
                // "CarChasse" child made solid; all others have every collider on the object and
                // its children made solid.
                if (createdObject.name.Substring(0, 4) == "CCar")
                {
                    createdObject.transform.Find("CarChasse").GetComponent<Collider>().isTrigger = false;
                }
                else
                {
                    for (int k = 0; k < createdObject.GetComponents<Collider>().Length; k++)
                    {
                        createdObject.GetComponents<Collider>()[k].isTrigger = false;
                    }
                    for (int b = 0; b < createdObject.GetComponentsInChildren<Collider>().Length; b++)
                    {
                        createdObject.GetComponentsInChildren<Collider>()[b].isTrigger = false;
                    }
                    // Layer 15 is moved to 9 on the object and its direct children only; deeper
                    // descendants keep their layer.
                    if (createdObject.layer == 15)
                    {
                        createdObject.layer = 9;
                        for (int b = 0; b < createdObject.transform.childCount; b++)
                        {
                            createdObject.transform.GetChild(b).gameObject.layer = 9;
                        }
                    }
                }
                createdObject.transform.position = positionToSet;
                createdObject.transform.eulerAngles = ratotionToSet;
            }
        }
    }

    /// <summary>
    /// Writes the held object's transform to PlayerPrefs. Positions are stored truncated toward
    /// zero with (int), e.g. 3.7 becomes 3 and -2.5 becomes -2, while rotations are rounded, e.g.
    /// 44.6 becomes 45. MoveObject already snaps dragged objects to whole numbers, so for them
    /// truncation loses nothing.
    /// </summary>
    private void SaveSceneObjectData(bool isEdited)
    {
        if (isEdited == true)
        {
            // Edit case: every stored entry whose position equals the truncated _previousLocation
            // is overwritten, so two same-named objects stored at the same whole-number position
            // would both be rewritten.
            for (int i = 0; i < PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count"); i++)
            {
                if ((int)_previousLocation.x == PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " PosX " + i.ToString()) &&
                    (int)_previousLocation.y == PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " PosY " + i.ToString()) &&
                    (int)_previousLocation.z == PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " PosZ " + i.ToString()))
                {
                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosX " + i.ToString(), (int)_currentHoldingObject.position.x);
                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosY " + i.ToString(), (int)_currentHoldingObject.position.y);
                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosZ " + i.ToString(), (int)_currentHoldingObject.position.z);

                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotX " + i.ToString(), Mathf.RoundToInt(_currentHoldingObject.eulerAngles.x));
                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotY " + i.ToString(), Mathf.RoundToInt(_currentHoldingObject.eulerAngles.y));
                    PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotZ " + i.ToString(), Mathf.RoundToInt(_currentHoldingObject.eulerAngles.z));
                }
            }
        }
        else
        {
            // Append case: the new entry goes at index Count and Count is raised afterwards, e.g.
            // Count 2 writes the keys ending in " 2" and then sets Count to 3. Count has to be
            // raised last, since each key above reads it to build its index.
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosX " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count").ToString(), (int)_currentHoldingObject.position.x);
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosY " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count").ToString(), (int)_currentHoldingObject.position.y);
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " PosZ " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count").ToString(), (int)_currentHoldingObject.position.z);

            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotX " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count").ToString(), Mathf.RoundToInt(_currentHoldingObject.eulerAngles.x));
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotY " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count").ToString(), Mathf.RoundToInt(_currentHoldingObject.eulerAngles.y));
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " RotZ " + PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count").ToString(), Mathf.RoundToInt(_currentHoldingObject.eulerAngles.z));
            PlayerPrefs.SetInt(_levelName + " " + _currentHoldingObject.name + " Count", PlayerPrefs.GetInt(_levelName + " " + _currentHoldingObject.name + " Count") + 1);
        }
    }

    /// <summary>
    /// Removes the stored entry whose whole-number position equals the object's truncated position,
    /// then moves each later entry of the same prefab down one index so that entries stay numbered
    /// 0 to Count-1, the range LoadSceneObjectsData reads.
    /// </summary>
    private void DeleteSceneObjectData(Transform currentObject)
    {
        for (int i = 0; i < PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " Count"); i++)
        {
            if ((int)currentObject.position.x == PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosX " + i.ToString()))
            {
                if ((int)currentObject.position.y == PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosY " + i.ToString()))
                {
                    if ((int)currentObject.position.z == PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosZ " + i.ToString()))
                    {
                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " PosX " + i.ToString());
                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " PosY " + i.ToString());
                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " PosZ " + i.ToString());

                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " RotX " + i.ToString());
                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " RotY " + i.ToString());
                        PlayerPrefs.DeleteKey(_levelName + " " + currentObject.name + " RotZ " + i.ToString());

                        // Copying from j+1 to j closes the gap left at index i; e.g. with entries
                        // 0, 1 and 2 and i = 1, entry 2 moves into slot 1.
                        for (int j = i; j < PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " Count"); j++)
                        {
                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " PosX " + j.ToString(), PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosX " + (j + 1).ToString()));
                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " PosY " + j.ToString(), PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosY " + (j + 1).ToString()));
                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " PosZ " + j.ToString(), PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " PosZ " + (j + 1).ToString()));

                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " RotX " + j.ToString(), PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " RotX " + (j + 1).ToString()));
                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " RotY " + j.ToString(), PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " RotY " + (j + 1).ToString()));
                            PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " RotZ " + j.ToString(), PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " RotZ " + (j + 1).ToString()));
                        }
                        // Count drops by one only for an entry that matched, so deleting a prop
                        // that has no stored entry leaves the list as it is.
                        PlayerPrefs.SetInt(_levelName + " " + currentObject.name + " Count", PlayerPrefs.GetInt(_levelName + " " + currentObject.name + " Count") - 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles pause only while the match runs: at timeScale 1 it slides the pause panel in and
    /// hides the joysticks, and at timeScale 0 it slides the panel back to 380 and shows them
    /// again.
    /// </summary>
    public void GamePause()
    {
        _audioSource.PlayOneShot(_clips[0]);
        if (Time.timeScale == 1 && _isGameEnd == false)
        {
            _audioSource.PlayOneShot(_clips[1]);
            // SetUpdate(true) runs the DOTween tween on unscaled time, so it still plays even
            // though timeScale is set to 0 right after.
            _gamePauseBG.GetComponent<RectTransform>().DOAnchorPosY(0, 1f).SetEase(Ease.OutCubic).SetUpdate(true);
            _joystick1.SetActive(false);
            if (!_playWithAi)
            {
                _joystick2.SetActive(false);
            }
            Time.timeScale = 0;
        }
        else if (Time.timeScale == 0 && _isGameEnd == false)
        {
            _audioSource.PlayOneShot(_clips[2]);
            // Resuming uses an unscaled tween too, because timeScale is still 0 when it starts.
            _gamePauseBG.GetComponent<RectTransform>().DOAnchorPosY(380, 0.5f).SetEase(Ease.InCubic).SetUpdate(true);
            _joystick1.SetActive(true);
            if (!_playWithAi)
            {
                _joystick2.SetActive(true);
            }
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Hides the three category buttons and shows the scroll list for the named category; a name
    /// matching no case leaves no list open, with only the back button visible.
    /// </summary>
    public void OpenObjectsScrollBar(string objectsType)
    {
        _audioSource.PlayOneShot(_clips[0]);
        _backToObjectsButton.SetActive(true);
        _EnvironmentButton.SetActive(false);
        _PropsButton.SetActive(false);
        _OtherButton.SetActive(false);

        switch (objectsType)
        {
            case "Environment":
                _EnvironmentScrollBar.SetActive(true);
                break;
            case "Props":
                _PropsScrollBar.SetActive(true);
                break;
            case "Other":
                _OtherScrollBar.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Closes every list whichever one was open and brings the category buttons back.
    /// </summary>
    public void BackToObjectsMenu()
    {
        _audioSource.PlayOneShot(_clips[0]);
        _backToObjectsButton.SetActive(false);
        _EnvironmentScrollBar.SetActive(false);
        _PropsScrollBar.SetActive(false);
        _OtherScrollBar.SetActive(false);
        _EnvironmentButton.SetActive(true);
        _PropsButton.SetActive(true);
        _OtherButton.SetActive(true);
    }

    /// <summary>
    /// Spawns the prefab whose name equals the button's name. If an object is already held, it is
    /// first made solid and saved through SaveSceneObjectData with the current _isEdited, so
    /// choosing a new object commits the previous one. A buttonName that matches no prefab does
    /// nothing beyond the click sound.
    /// </summary>
    public void CreateObject(string buttonName) //Create Object from prefabs
    {
        _audioSource.PlayOneShot(_clips[0]);
        for (int i = 0; i < _editorPrefabs.Length; i++)
        {
            if (buttonName == _editorPrefabs[i].name)
            {
                if (_currentHoldingObject != false) //allow to create only 1 object for one time
                {
                    // The same collider rule as when loading: only the "CarChasse" collider for
                    // "CCar" objects, every collider otherwise.
                    if (_currentHoldingObject.name.Substring(0, 4) == "CCar")
                    {
                        _currentHoldingObject.Find("CarChasse").GetComponent<Collider>().isTrigger = false;
                    }
                    else
                    {
                        for (int k = 0; k < _currentHoldingObject.gameObject.GetComponents<Collider>().Length; k++)
                        {
                            _currentHoldingObject.gameObject.GetComponents<Collider>()[k].isTrigger = false;
                        }
                        for (int b = 0; b < _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>().Length; b++)
                        {
                            _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>()[b].isTrigger = false;
                        }
                    }
                    // Here the layer check runs for "CCar" objects as well.
                    if (_currentHoldingObject.gameObject.layer == 15)
                    {
                        _currentHoldingObject.gameObject.layer = 9;
                        for (int b = 0; b < _currentHoldingObject.childCount; b++)
                        {
                            _currentHoldingObject.GetChild(b).gameObject.layer = 9;
                        }
                    }

                    SaveSceneObjectData(_isEdited);
                }

                _currentHoldingObject = Instantiate(_editorPrefabs[i]).transform; //create prefab

                _currentHoldingObject.name = _editorPrefabs[i].name;

                // The new object starts at ground height 0, 20 units ahead of the camera along z,
                // and stays there until a drag moves it.
                _currentHoldingObject.position = new Vector3(_camera.transform.position.x, 0, _camera.transform.position.z + 20);

                _editButton.SetActive(false);
                _deleteButton.SetActive(false);
                _playButton.SetActive(false);
                _backButton.SetActive(false);

                _acceptButton.SetActive(true);
                _rotateButton.SetActive(true);
                _cancelButton.SetActive(true);

                // The new object is not stored yet; saving it later appends a new entry.
                _isEdited = false;

                // With MoveCamera stopped, the camera cannot pan while an object is being placed;
                // MoveObject runs until the accept button is hidden.
                StopAllCoroutines();
                StartCoroutine(MoveObject());
            }
        }
    }

    /// <summary>
    /// Each press adds 45 degrees about the up axis, so eight presses bring the object back to its
    /// starting heading.
    /// </summary>
    public void RotateObject() //rotate object by 45 degrees
    {
        _audioSource.PlayOneShot(_clips[0]);
        _currentHoldingObject.eulerAngles += Vector3.up * 45.0f;
    }

    /// <summary>
    /// Commits the held object: its colliders become solid again, it is saved as an overwrite or an
    /// append depending on _isEdited, the idle buttons return and MoveCamera restarts. MoveObject
    /// ends by itself on its next frame because the accept button is now inactive.
    /// </summary>
    public void AcceptChanges() //press "check" button
    {
        _audioSource.PlayOneShot(_clips[0]);
        if (_currentHoldingObject.name.Substring(0, 4) == "CCar")
        {
            _currentHoldingObject.Find("CarChasse").GetComponent<Collider>().isTrigger = false;
        }
        else
        {
            for (int k = 0; k < _currentHoldingObject.gameObject.GetComponents<Collider>().Length; k++)
            {
                _currentHoldingObject.gameObject.GetComponents<Collider>()[k].isTrigger = false;
            }
            for (int b = 0; b < _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>().Length; b++)
            {
                _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>()[b].isTrigger = false;
            }
            if (_currentHoldingObject.gameObject.layer == 15)
            {
                _currentHoldingObject.gameObject.layer = 9;
                for (int b = 0; b < _currentHoldingObject.childCount; b++)
                {
                    _currentHoldingObject.GetChild(b).gameObject.layer = 9;
                }
            }
        }

        // Saving has to come after the transform is final and before _isEdited and
        // _currentHoldingObject are reset, since SaveSceneObjectData reads both.
        SaveSceneObjectData(_isEdited);

        _editButton.SetActive(true);
        _deleteButton.SetActive(true);
        _playButton.SetActive(true);

        _acceptButton.SetActive(false);
        _rotateButton.SetActive(false);
        _cancelButton.SetActive(false);

        _isOnUI = false;

        _isEdited = false;

        _currentHoldingObject = null;
        StartCoroutine(MoveCamera());
    }

    /// <summary>
    /// Discards the held object without touching PlayerPrefs, so a newly created object that is
    /// cancelled leaves no stored entry. MoveObject stops by itself once the accept button is
    /// hidden.
    /// </summary>
    public void CancelObject() //press "cross" button
    {
        _audioSource.PlayOneShot(_clips[0]);
        Destroy(_currentHoldingObject.gameObject);

        _editButton.SetActive(true);
        _deleteButton.SetActive(true);
        _playButton.SetActive(true);

        _acceptButton.SetActive(false);
        _rotateButton.SetActive(false);
        _cancelButton.SetActive(false);

        _isOnUI = false;

        _currentHoldingObject = null;
        StartCoroutine(MoveCamera());
    }

    /// <summary>
    /// Shows the chosen player-count button at full alpha and the other at half alpha; PlayLevel
    /// reads the stored choice.
    /// </summary>
    public void PlayerCountChoice(bool isOnePlayer)
    {
        _audioSource.PlayOneShot(_clips[0]);
        _isOnePlayer = isOnePlayer;
        if (_isOnePlayer == true)
        {
            GameObject.Find("1PlayerButton").GetComponent<Image>().color = new Color(1, 1, 1, 1);
            GameObject.Find("1PlayerButton").transform.Find("Pawn").GetComponent<Image>().color = new Color(1, 1, 1, 1);

            GameObject.Find("2PlayerButton").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
            GameObject.Find("2PlayerButton").transform.Find("Pawn1").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
            GameObject.Find("2PlayerButton").transform.Find("Pawn2").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
        }
        else
        {
            GameObject.Find("1PlayerButton").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
            GameObject.Find("1PlayerButton").transform.Find("Pawn").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);

            GameObject.Find("2PlayerButton").GetComponent<Image>().color = new Color(1, 1, 1, 1);
            GameObject.Find("2PlayerButton").transform.Find("Pawn1").GetComponent<Image>().color = new Color(1, 1, 1, 1);
            GameObject.Find("2PlayerButton").transform.Find("Pawn2").GetComponent<Image>().color = new Color(1, 1, 1, 1);
        }
    }

    /// <summary>
    /// Leaves the editor: it stops the camera coroutine, unfreezes time, switches canvases and
    /// replaces the editor camera with the characters' cameras.
    /// </summary>
    public void PlayLevel()
    {
        _audioSource.PlayOneShot(_clips[0]);
        StopAllCoroutines();

        Time.timeScale = 1;
        _editorCanvas.SetActive(false);
        _gameCanvas.SetActive(true);

        _camera.gameObject.SetActive(false);
        // One player: character 1's camera fills the screen with a follow offset of (9, 16, 0) and
        // no Dutch tilt, and character 2's parent object is switched off.
        if (_isOnePlayer == true)
        {
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("Camera").gameObject.SetActive(true);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("Camera").GetComponent<Camera>().rect = new Rect(0, 0, 1, 1);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").gameObject.SetActive(true);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").GetComponent<Cinemachine.CinemachineVirtualCamera>().GetCinemachineComponent<Cinemachine.CinemachineTransposer>().m_FollowOffset = new Vector3(9, 16, 0);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").GetComponent<Cinemachine.CinemachineVirtualCamera>().m_Lens.Dutch = 0;
            GameObject.FindGameObjectWithTag("Character 2").transform.parent.gameObject.SetActive(false);

            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchorMin = new Vector2(1, 0);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchorMax = new Vector2(1, 0);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchoredPosition = new Vector3(-100, 80);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().eulerAngles = Vector3.zero;
            // The anchoring above puts "ActionButton" 100 pixels left of and 80 up from the
            // bottom-right corner; both action buttons then begin the match inactive.
            GameObject.Find("ActionButton").SetActive(false);
            GameObject.Find("ActionButton 2").SetActive(false);

            // An AI scene has no second joystick.
            if (!_playWithAi)
            {
                _joystick2.SetActive(false);
            }
            _joystick1.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
            _joystick1.GetComponent<RectTransform>().anchorMax = new Vector2(0, 0);
            _joystick1.GetComponent<RectTransform>().anchoredPosition = new Vector3(6, 0, 0);
        }
        else
        {
            // Two players: split screen, with character 1 on the left half and character 2 on the
            // right. Character 1's virtual camera uses offset (0, 16, -9) with a 90 degree Dutch
            // roll, and its action button is turned by -90 degrees to match.
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("Camera").gameObject.SetActive(true);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("Camera").GetComponent<Camera>().rect = new Rect(0, 0, 0.5f, 1);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").gameObject.SetActive(true);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").GetComponent<Cinemachine.CinemachineVirtualCamera>().GetCinemachineComponent<Cinemachine.CinemachineTransposer>().m_FollowOffset = new Vector3(0, 16, -9);
            GameObject.FindGameObjectWithTag("Character 1").transform.parent.Find("VirtualCamera").GetComponent<Cinemachine.CinemachineVirtualCamera>().m_Lens.Dutch = 90;
            GameObject.FindGameObjectWithTag("Character 2").transform.parent.Find("Camera").gameObject.SetActive(true);
            GameObject.FindGameObjectWithTag("Character 2").transform.parent.Find("Camera").GetComponent<Camera>().rect = new Rect(0.5f, 0, 0.5f, 1);
            GameObject.FindGameObjectWithTag("Character 2").transform.parent.Find("VirtualCamera").gameObject.SetActive(true);

            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchorMax = new Vector2(0, 0);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().anchoredPosition = new Vector3(100, 80);
            GameObject.Find("ActionButton").GetComponent<RectTransform>().eulerAngles = new Vector3(0, 0, -90);
            GameObject.Find("ActionButton").SetActive(false);
            GameObject.Find("ActionButton 2").SetActive(false);

            if (!_playWithAi)
            {
                _joystick2.SetActive(true);
            }
            // Joystick 1 moves to the top-left corner, 170 pixels down, instead of the bottom-left
            // corner used for one player.
            _joystick1.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
            _joystick1.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
            _joystick1.GetComponent<RectTransform>().anchoredPosition = new Vector3(6, -170, 0);
        }
    }

    /// <summary>
    /// Enters edit mode: the first object tapped is picked up and dragged, as handled in
    /// WaitForChosenObject.
    /// </summary>
    public void EditObjects() //Edit objects on the level
    {
        _audioSource.PlayOneShot(_clips[0]);
        _editButton.SetActive(false);
        _deleteButton.SetActive(false);
        _playButton.SetActive(false);
        _backButton.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(WaitForChosenObject(true));
    }

    /// <summary>
    /// Enters delete mode: each object tapped is removed until the back button is pressed, because
    /// the coroutine keeps running while nothing is held.
    /// </summary>
    public void DeleteObjects() // Delete objects on the level
    {
        _audioSource.PlayOneShot(_clips[0]);
        _editButton.SetActive(false);
        _deleteButton.SetActive(false);
        _playButton.SetActive(false);
        _backButton.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(WaitForChosenObject(false));
    }

    /// <summary>
    /// Leaves edit or delete mode; StopAllCoroutines ends a waiting WaitForChosenObject before
    /// MoveCamera restarts.
    /// </summary>
    public void BackToMainMenu()
    {
        _audioSource.PlayOneShot(_clips[0]);
        _backButton.SetActive(false);
        _editButton.SetActive(true);
        _deleteButton.SetActive(true);
        _playButton.SetActive(true);
        StopAllCoroutines();
        StartCoroutine(MoveCamera());
    }

    /// <summary>
    /// The flag set here is cleared again by the coroutines when the first touch ends.
    /// </summary>
    public void SetOnUI(bool isOnUI)
    {
        _isOnUI = isOnUI;
    }
    /// <summary>
    /// Idle editor loop: a one-finger drag pans the camera over the x-z plane, two fingers pinch to
    /// zoom, and the camera is clamped to the level bounds every frame.
    /// </summary>
    private IEnumerator MoveCamera()
    {
        while (true)
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
                {
                    _isOnUI = false;
                }
            }

            if (!_isOnUI)
            {
                if (Input.touchCount > 0)
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Moved)
                    {
                        // Lerp moves the camera by fixedDeltaTime*2 of the finger's delta; with
                        // fixedDeltaTime 0.02, t is 0.04, so a 50-pixel drag to the right moves
                        // the camera 2 units left. Time.deltaTime would be 0 at the timeScale of 0
                        // used while editing.
                        _camera.transform.position = Vector3.Lerp(_camera.transform.position, _camera.transform.position - new Vector3(Input.GetTouch(0).deltaPosition.x, 0, Input.GetTouch(0).deltaPosition.y), Time.fixedDeltaTime * 2) ;
                    }
                }

                // With two touches the first one also pans above, so a pinch can pan and zoom in
                // the same frame.
                if (Input.touchCount == 2)
                {
                    Touch touchZero = Input.GetTouch(0);
                    Touch touchOne = Input.GetTouch(1);

                    // Find the position in the previous frame of each touch.
                    Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                    Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                    // Find the magnitude of the vector (distance) between the touches in each frame.
                    float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                    float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                    // Find the difference in the distances between each frame.
                    float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

                    // Fingers moving apart make the difference negative and narrow the view: a
                    // distance going from 200 to 250 gives -50, so the field of view drops by 5.
                    _camera.fieldOfView += deltaMagnitudeDiff * _perspectiveZoomSpeed;

                    // Keep the field of view between 15 and 40.
                    _camera.fieldOfView = Mathf.Clamp(_camera.fieldOfView, 15.0f, 40.0f);
                }
            }

            // Clamping runs even while _isOnUI is set, so the camera ends every frame inside the
            // bounds.
            _camera.transform.position = new Vector3(Mathf.Clamp(_camera.transform.position.x, -42f, 18f),
                _camera.transform.position.y,
                Mathf.Clamp(_camera.transform.position.z, -54f, -10f));
            //Camera position borders. max = 18, min = -42 //x
            //Camera position borders. max = -10, min -54 //z

            yield return null;
        }
    }

    /// <summary>
    /// Drags the held object while the accept button is visible: a ray from the first touch hits
    /// geometry in _layerMask, and the object jumps to the hit point rounded to whole units, e.g.
    /// (3.4, 0.2, -7.6) becomes (3, 0, -8).
    /// </summary>
    private IEnumerator MoveObject()
    {
        while (_acceptButton.activeInHierarchy)
        {
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
                {
                    _isOnUI = false;
                }
            }
            if (!_isOnUI)
            {
                if (Input.touchCount > 0)
                {
                    RaycastHit touchHit;
                    Ray touchRay = _camera.ScreenPointToRay(Input.GetTouch(0).position);
                    if (Input.GetTouch(0).phase == TouchPhase.Moved)
                    {
                        // Triggers are ignored, and an edited object's colliders were made
                        // triggers when it was picked, so the ray passes through the object being
                        // dragged instead of hitting it.
                        if (Physics.Raycast(touchRay, out touchHit, 500.0f, _layerMask, QueryTriggerInteraction.Ignore))
                        {
                            _currentHoldingObject.position = new Vector3(Mathf.RoundToInt(touchHit.point.x), Mathf.RoundToInt(touchHit.point.y), Mathf.RoundToInt(touchHit.point.z));
                        }
                    }
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Waits for a tap on a placeable object. In edit mode the loop ends once an object is picked;
    /// in delete mode _currentHoldingObject stays null, so it keeps deleting tapped objects until
    /// BackToMainMenu stops it.
    /// </summary>
    private IEnumerator WaitForChosenObject(bool forEdit) //Object To Delete/Edit Selecting Coroutine
    {
        while (_currentHoldingObject == null)
        {
            if (Input.touchCount > 0)
            {
                Ray ray = _camera.ScreenPointToRay(Input.GetTouch(0).position);
                RaycastHit hit;

                // Only the first frame of a touch selects, so a finger held down cannot pick or
                // delete twice.
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    if (Physics.Raycast(ray, out hit))
                    {
                        // && binds tighter than ||, so the "Ground" name check applies only to
                        // layer 9; layers 8, 10 and 15 are accepted whatever their name.
                        if (hit.collider.gameObject.layer == 10 || hit.collider.gameObject.layer == 15 || hit.collider.gameObject.layer == 8 || hit.collider.gameObject.layer == 9 && hit.collider.gameObject.name != "Ground")
                        {
                            _audioSource.PlayOneShot(_clips[0]);
                            if (forEdit == true) //Edit case
                            {
                                _acceptButton.SetActive(true);
                                _backButton.SetActive(false);

                                // A hit on layer 8 always takes the collider's parent and shows no
                                // rotate button; for other layers a collider with no parent is
                                // used itself.
                                if (hit.collider.gameObject.layer == 8)
                                {
                                    _currentHoldingObject = hit.collider.transform.parent;
                                }
                                else
                                {
                                    if (hit.collider.transform.parent == null)
                                    {
                                        _currentHoldingObject = hit.collider.transform;
                                    }
                                    else
                                    {
                                        _currentHoldingObject = hit.collider.transform.parent;
                                    }
                                    _rotateButton.SetActive(true);
                                }

                                // Colliders become triggers while held so MoveObject's raycast
                                // passes through them; AcceptChanges or CreateObject makes them
                                // solid again.
                                if (_currentHoldingObject.name.Substring(0, 4) == "CCar")
                                {
                                    _currentHoldingObject.Find("CarChasse").GetComponent<Collider>().isTrigger = true;
                                }
                                else
                                {
                                    for (int k = 0; k < _currentHoldingObject.gameObject.GetComponents<Collider>().Length; k++)
                                    {
                                        _currentHoldingObject.gameObject.GetComponents<Collider>()[k].isTrigger = true;
                                    }
                                    for (int b = 0; b < _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>().Length; b++)
                                    {
                                        _currentHoldingObject.gameObject.GetComponentsInChildren<Collider>()[b].isTrigger = true;
                                    }
                                }

                                // The original position is kept so that saving can still find this
                                // object's stored entry after it has moved.
                                _previousLocation = _currentHoldingObject.position;
                                _isEdited = true;
                                StartCoroutine(MoveObject());
                            }
                            else if (hit.collider.gameObject.layer != 8)//Delete case
                            {
                                if (hit.collider.transform.parent == null)
                                {
                                    // The stored entry is removed before Destroy, while the
                                    // object's name and position can still be read.
                                    DeleteSceneObjectData(hit.collider.transform);
                                    Destroy(hit.collider.gameObject);
                                }
                                else
                                {
                                    DeleteSceneObjectData(hit.collider.transform.parent);
                                    Destroy(hit.collider.transform.parent.gameObject);
                                }
                            }
                        }
                    }
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Starts the end-of-match sequence; the coroutine itself reloads the scene.
    /// </summary>
    public void GameEnd()
    {
        StartCoroutine(WaitForEndingSlowMo());
    }

    /// <summary>
    /// Restores the normal time scale and a 0.01 fixed step before loading "Menu", since a pause or
    /// the slow motion may have changed them.
    /// </summary>
    public void ReturnToMenu()
    {
        _audioSource.PlayOneShot(_clips[0]);
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.01f * Time.timeScale;
        SceneManager.LoadScene("Menu");
    }

    /// <summary>
    /// Shows an ad on some returns unless the "noads" pref is set, then reloads this scene, whose
    /// Start freezes time and rebuilds the saved level in edit mode. Trace: the counter rises by
    /// one on each return; at 20 or more with no plain video shown yet, "video" is shown and the
    /// static flag set; at 40 or more with the flag set, "rewardedVideo" is shown and the counter
    /// reset to 0, then raised to 1 below.
    /// </summary>
    public void ReturnToEditor()
    {
        _audioSource.PlayOneShot(_clips[0]);
        if (PlayerPrefs.GetInt("noads") == 0)
        {
            if (PlayerPrefs.GetInt("adsCounter") >= 20 && _isShowedNormalVideo == false)
            {
                // The flag and counter advance even when no ad is ready, so an ad that is not
                // ready is skipped rather than tried again.
                if (Advertisement.IsReady("video"))
                {
                    Advertisement.Show("video");
                }
                _isShowedNormalVideo = true;
            }
            else if (PlayerPrefs.GetInt("adsCounter") >= 40 && _isShowedNormalVideo == true)
            {
                if (Advertisement.IsReady("rewardedVideo"))
                {
                    Advertisement.Show("rewardedVideo");
                }
                PlayerPrefs.SetInt("adsCounter", 0);
                _isShowedNormalVideo = false;
            }
        }
        PlayerPrefs.SetInt("adsCounter", PlayerPrefs.GetInt("adsCounter") + 1);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Plays the end-of-match slow motion, runs the same ad counting as ReturnToEditor and then
    /// reloads the scene.
    /// </summary>
    private IEnumerator WaitForEndingSlowMo()
    {
        // _isGameEnd is set first so that GamePause cannot freeze or unfreeze time during the
        // sequence.
        _isGameEnd = true;
        //Slow Motions
        yield return new WaitForSeconds(0.2f);
        // At timeScale 0.2 the fixed step becomes 0.002, so physics keeps the 100 steps per real
        // second it has at scale 1 with a 0.01 step.
        Time.timeScale = 0.2f;
        Time.fixedDeltaTime = 0.01f * Time.timeScale;
        // Realtime wait, because a scaled one-second wait would last five real seconds at this
        // scale.
        yield return new WaitForSecondsRealtime(1);
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.01f * Time.timeScale;
        // Same ad rule as ReturnToEditor, driven by the same "adsCounter" pref and static flag.
        if (PlayerPrefs.GetInt("noads") == 0)
        {
            if (PlayerPrefs.GetInt("adsCounter") >= 20 && _isShowedNormalVideo == false)
            {
                if (Advertisement.IsReady("video"))
                {
                    Advertisement.Show("video");
                }
                _isShowedNormalVideo = true;
            }
            else if (PlayerPrefs.GetInt("adsCounter") >= 40 && _isShowedNormalVideo == true)
            {
                if (Advertisement.IsReady("rewardedVideo"))
                {
                    Advertisement.Show("rewardedVideo");
                }
                PlayerPrefs.SetInt("adsCounter", 0);
                _isShowedNormalVideo = false;
            }
        }
        // Scaled wait at timeScale 1, so two seconds, before the counter is raised and the scene
        // reloaded.
        yield return new WaitForSeconds(2f);
        PlayerPrefs.SetInt("adsCounter", PlayerPrefs.GetInt("adsCounter") + 1);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
