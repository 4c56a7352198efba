using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level scenes' shared part as the engine would load it: GameManager with its clips and the UI it
/// looks up (scores, pause and game-over panels, pause button, joysticks, tutorial, the two meshes).
/// </summary>
public static class Scenes
{
    public static readonly AudioClip[] GameClips = { new AudioClip("Game Over"), new AudioClip("Panel"), new AudioClip("Game Music"), new AudioClip("Click"), new AudioClip("Resume") };

    /// <summary>Registers a builder for the scene name, loaded as the game loads it.</summary>
    public static void Register(string scene, Action build) => Host.Builders[scene] = build;

    public static GameObject Obj(string name, Transform parent = null, Vector3 position = default, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.position = position;
        if (parent != null) go.transform.SetParent(parent, true);
        return go;
    }

    public static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        var types = new Type[components.Length + 1];
        types[0] = typeof(RectTransform);
        components.CopyTo(types, 1);
        var go = new GameObject(name, types);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>GameManager and the level UI; two players have a second joystick.</summary>
    public static GameManager Level(bool twoPlayers)
    {
        var gm = Obj("GameManager", null, default, typeof(AudioSource)).AddComponent<GameManager>();
        gm._clips = GameClips;
        Transform canvas = Obj("Canvas").transform;
        Transform score = Ui("ScoreBG", canvas).transform;
        Ui("Player 1 Text", score, typeof(Text));
        Ui("Player 2 Text", score, typeof(Text));
        Transform over = Ui("GameOverBG", canvas).transform;
        Ui("WinnerText", Ui("WinnerBG", over).transform, typeof(Text));
        Ui("ScoreText", Ui("KillCountBG", over).transform, typeof(Text));
        Ui("MoneyText", Ui("DollarBG", over).transform, typeof(Text));
        Ui("PauseBG", canvas).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 380);
        Ui("PauseButton", canvas, typeof(Button));
        Ui("JoystickWalk", canvas);
        if (twoPlayers) Ui("JoystickWalk 2", canvas);
        Transform tutorial = Ui("TutorialSprite", canvas).transform;
        Transform slides = Ui("TutorialSlides", tutorial).transform;
        for (int i = 1; i <= 3; i++) Ui("Slide " + i, slides);
        Ui("TapToPlayText", tutorial, typeof(Text));
        Ui("PageNumText", canvas, typeof(Text));
        Obj("Mesh 1", null, default, typeof(SkinnedMeshRenderer));
        Obj("Mesh 2", null, default, typeof(SkinnedMeshRenderer));
        return gm;
    }
}
