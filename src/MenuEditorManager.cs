/*
 * Keeps a list of user-made levels in PlayerPrefs and shows each level as a button in a scroll
 * view. Each level is stored under the indexed keys "LevelName i" and "LevelDate i", and
 * "LevelsCount" holds how many there are. Each level's placed-object keys are prefixed by the
 * level name. OpenEditorMenu rebuilds the buttons from these keys and CreateLevel appends a level
 * at index LevelsCount. ChooseRoom records the selected button and its name, which PlayLevel and
 * DeleteLevel then act on.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using DG.Tweening;
using TMPro;

public class MenuEditorManager : MonoBehaviour
{
    /// <summary>
    /// _editorBG is the root of the editor panel that every Find path starts from, and _level is
    /// the prefab created once per list entry.
    /// </summary>
    public GameObject _editorBG, _level;
    /// <summary>
    /// Only the names of these prefabs are used, as the middle part of each level's object keys.
    /// </summary>
    public GameObject [] _editorPrefabs;

    int _currentLevelMode;
    string _lobbyRoomName;
    /// <summary>
    /// The selected entry, which is kept non-interactable to mark the selection; it is null until a
    /// level is chosen.
    /// </summary>
    Button _currentBtn;

    public void OpenEditorMenu()
    {
        _editorBG.SetActive(true);

        EnablePlaceHolder(_editorBG.transform.Find("CreateLevelBG/LevelNameImage/InputField/Placeholder").GetComponent<Text>());

        // Clears the entries named "Level" from an earlier opening so that reopening the menu does
        // not duplicate them; Destroy is deferred to the end of the frame, so childCount stays
        // fixed during this loop.
        if (GameObject.Find("EditorBG/Scroll View/Viewport/Content").transform.childCount > 0)
        {
            for (int i = 0; i < GameObject.Find("EditorBG/Scroll View/Viewport/Content").transform.childCount; i++)
            {
                if (GameObject.Find("EditorBG/Scroll View/Viewport/Content").transform.GetChild(i).name == "Level")
                {
                    Destroy(GameObject.Find("EditorBG/Scroll View/Viewport/Content").transform.GetChild(i).gameObject);
                }
            }
        }

        // A missing "LevelsCount" reads as 0, which creates no entries.
        for (int i = 0; i < PlayerPrefs.GetInt("LevelsCount"); i++)
        {

            if (PlayerPrefs.GetString("LevelName " + i.ToString()) == null)
            {
                return;
            }
            GameObject level = Instantiate(_level, _editorBG.transform.Find("Scroll View/Viewport/Content"));
            level.name = "Level";
            // The lambda captures this iteration's level, so each button passes itself to
            // ChooseRoom.
            level.GetComponent<Button>().onClick.AddListener(() => ChooseRoom(level.GetComponent<Button>()));
            level.transform.Find("LevelName").GetComponent<Text>().text = PlayerPrefs.GetString("LevelName " + i.ToString());
            level.transform.Find("LevelDate").GetComponent<Text>().text = PlayerPrefs.GetString("LevelDate " + i.ToString());
        }
    }

    public void CreateLevel()
    {
        GetComponent<AudioSource>().PlayOneShot(GetComponent<MenuManager>()._menuClips[1]);

        // An empty name is rejected, and so is an existing name in the loop below, because the
        // name is also the prefix of the level's object keys.
        if(_editorBG.transform.Find("CreateLevelBG/LevelNameImage/InputField").GetComponent<InputField>().text == string.Empty)
        {
            return;
        }

        for (int i = 0; i < PlayerPrefs.GetInt("LevelsCount"); i++)
        {
            if (_editorBG.transform.Find("CreateLevelBG/LevelNameImage/InputField").GetComponent<InputField>().text == PlayerPrefs.GetString("LevelName " + i.ToString()))
            {
                return;
            }
        }

        // The new level goes at index LevelsCount; with 3 levels it is written as "LevelName 3".
        PlayerPrefs.SetString("LevelName " + PlayerPrefs.GetInt("LevelsCount"), _editorBG.transform.Find("CreateLevelBG/LevelNameImage/InputField").GetComponent<InputField>().text);
        PlayerPrefs.SetString("LevelDate " + PlayerPrefs.GetInt("LevelsCount"), DateTime.Now.ToString("yyyy-MM-dd"));

        GameObject level = Instantiate(_level, _editorBG.transform.Find("Scroll View/Viewport/Content"));
        level.name = "Level";
        level.GetComponent<Button>().onClick.AddListener(() => ChooseRoom(level.GetComponent<Button>()));

        level.transform.Find("LevelName").GetComponent<Text>().text = PlayerPrefs.GetString("LevelName " + PlayerPrefs.GetInt("LevelsCount"));
        level.transform.Find("LevelDate").GetComponent<Text>().text = PlayerPrefs.GetString("LevelDate " + PlayerPrefs.GetInt("LevelsCount"));

        // This increment must come after the reads above, which still need the old count; in the
        // example the count becomes 4.
        PlayerPrefs.SetInt("LevelsCount", PlayerPrefs.GetInt("LevelsCount") + 1);
    }

    /// <summary>
    /// Re-enables the previously selected button before disabling the new one, so only one entry
    /// looks selected.
    /// </summary>
    public void ChooseRoom(Button btn)
    {
        GetComponent<AudioSource>().PlayOneShot(GetComponent<MenuManager>()._menuClips[1]);
        if(_currentBtn != null)
        {
            _currentBtn.interactable = true;
        }
        btn.interactable = false;
        _lobbyRoomName = btn.transform.Find("LevelName").GetComponent<Text>().text;
        _currentBtn = btn;
    }

    public void PlayLevel()
    {
        _editorBG.SetActive(false);
        // Hands the chosen name to the scene that follows through a static field.
        EditorManagerScript._levelName = _lobbyRoomName;

        GetComponent<MenuManager>().ToCharacterSelectionMenu();
    }

    public void DeleteLevel()
    {
        if (_currentBtn == null)
        {
            return;
        }

        for (int i = 0; i < PlayerPrefs.GetInt("LevelsCount"); i++)
        {
            if (_currentBtn.transform.Find("LevelName").GetComponent<Text>().text == PlayerPrefs.GetString("LevelName " + i.ToString()))
            {
                DeleteAllRelativeKeys(i);
                // Moves each later name and date down one index so the indexed keys stay in
                // sequence after the removal.
                for(int j = i; j < PlayerPrefs.GetInt("LevelsCount"); j++)
                {
                    PlayerPrefs.SetString("LevelName " + j.ToString(), PlayerPrefs.GetString("LevelName " + (j + 1).ToString()));
                    PlayerPrefs.SetString("LevelDate " + j.ToString(), PlayerPrefs.GetString("LevelDate " + (j + 1).ToString()));
                }
            }
        }

        Destroy(_currentBtn.gameObject);
        PlayerPrefs.SetInt("LevelsCount", PlayerPrefs.GetInt("LevelsCount") - 1);
    }

    public void CloseEditorMenu()
    {
        _editorBG.SetActive(false);
    }

    public void EnablePlaceHolder(Text text)
    {
        // A gray of 170/255, about 0.67 per channel.
        text.color = new Color(170 / 255f, 170 / 255f, 170 / 255f, 1);
        text.enabled = true;
    }

    /// <summary>
    /// For level name "A" and a prefab "Tree" with "A Tree Count" equal to 2, this deletes "A Tree
    /// PosX 0" through "A Tree RotZ 1" and then "A Tree Count". It reads the name from "LevelName
    /// i", so it has to run before that key is deleted at the end.
    /// </summary>
    void DeleteAllRelativeKeys(int i)
    {
        for (int j = 0; j < _editorPrefabs.Length; j++)
        {
            for (int k = 0; k < PlayerPrefs.GetInt(PlayerPrefs.GetString("LevelName " + i.ToString()) + " " + _editorPrefabs[j].name + " Count"); k++)
            {
                PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i.ToString()) + " " + _editorPrefabs[j].name + " PosX " + k.ToString());
                PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i.ToString()) + " " + _editorPrefabs[j].name + " PosY " + k.ToString());
                PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i.ToString()) + " " + _editorPrefabs[j].name + " PosZ " + k.ToString());
                PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i.ToString()) + " " + _editorPrefabs[j].name + " RotX " + k.ToString());
                PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i.ToString()) + " " + _editorPrefabs[j].name + " RotY " + k.ToString());
                PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i.ToString()) + " " + _editorPrefabs[j].name + " RotZ " + k.ToString());
            }

            PlayerPrefs.DeleteKey(PlayerPrefs.GetString("LevelName " + i.ToString()) + " " + _editorPrefabs[j].name + " Count");
        }

        PlayerPrefs.DeleteKey("LevelName " + i.ToString());
        PlayerPrefs.DeleteKey("LevelDate " + i.ToString());

    }

}
