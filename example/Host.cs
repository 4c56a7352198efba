using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part for the game: builds a scene's objects when it loads (a builder per scene
/// name) and turns a player's taps into input for the next frame.
/// </summary>
public static class Host
{
    public const float FrameSeconds = 1f / 30f;

    /// <summary>Scene builders by scene name; "Menu" is the game's first scene.</summary>
    public static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action> { { "Menu", MenuScene.Build } };

    static bool _subscribed;

    /// <summary>Loads a scene as the engine does at start, and runs its first frame.</summary>
    public static void Start(string sceneName)
    {
        if (!_subscribed) { SceneManager.sceneLoaded += (scene, mode) => Build(scene.name); _subscribed = true; }
        SceneManager.LoadScene(sceneName);
        Engine.Frame(FrameSeconds);
        Engine.Frame(FrameSeconds);
    }

    static void Build(string sceneName)
    {
        if (Builders.TryGetValue(sceneName, out Action build)) build();
        else Debug.Log("Scene \"" + sceneName + "\" has no builder here: it loads empty.");
    }

    /// <summary>Runs frames at 30 a second for that long.</summary>
    public static void Wait(float seconds) => Engine.Run(seconds, FrameSeconds);

    /// <summary>A mouse click on the active object of that name, through the main camera; false when nothing of that name is in view.</summary>
    public static bool Click(string name)
    {
        GameObject target = GameObject.Find(name);
        Collider collider = target != null ? target.GetComponent<Collider>() : null;
        Camera camera = Camera.main;
        if (collider == null || camera == null) return false;
        Vector3 point = camera.WorldToScreenPoint(collider.bounds.center);
        if (point.z <= 0 || point.x < 0 || point.y < 0 || point.x > Camera.ScreenWidth || point.y > Camera.ScreenHeight) return false;
        Input.Click(point);
        Engine.Frame(FrameSeconds);
        return true;
    }

    /// <summary>A tap on the UI Button at that path.</summary>
    public static bool Press(string path)
    {
        Button button = GameObject.Find(path)?.GetComponent<Button>();
        if (button == null) return false;
        button.Press();
        Engine.Frame(FrameSeconds);
        return true;
    }

    /// <summary>Text typed into the InputField at that path; the field's onEndEdit follows, as when typing ends.</summary>
    public static bool Type(string path, string text)
    {
        InputField field = GameObject.Find(path)?.GetComponent<InputField>();
        if (field == null) return false;
        field.text = text;
        field.onEndEdit.Invoke(text);
        Engine.Frame(FrameSeconds);
        return true;
    }
}
