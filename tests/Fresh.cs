using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CnControls;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A new run of the game, as a new process would start it: the engine, the recorded services and the
/// scripts' static fields as at start, and its own PlayerPrefs file (or the last run's, to continue).
/// </summary>
public static class Fresh
{
    static Dictionary<FieldInfo, object> _statics;

    public static void Run(string scene = "Menu", bool keepPlayerPrefs = false, Action setup = null)
    {
        Engine.Reset();
        Debug.Lines.Clear();
        Analytics.Events.Clear();
        Advertisement.Shown.Clear();
        CnInputManager.Reset();
        RestoreStatics();
        // Setting the path reads the file anew, as a new process would; the same path continues the last run.
        PlayerPrefs.FilePath = keepPlayerPrefs ? PlayerPrefs.FilePath : Path.Combine(Path.GetTempPath(), "ragdoll-tests", Guid.NewGuid() + ".json");
        UnityEngine.Random.InitState(7);
        setup?.Invoke();
        Host.Start(scene);
    }

    static void RestoreStatics()
    {
        IEnumerable<FieldInfo> fields = typeof(MenuManager).Assembly.GetTypes()
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly);
        if (_statics == null)
        {
            foreach (Type t in typeof(MenuManager).Assembly.GetTypes()) RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            _statics = fields.ToDictionary(f => f, f => f.GetValue(null));
        }
        foreach (var pair in _statics) pair.Key.SetValue(null, pair.Value);
    }

    /// <summary>A level scene, loaded first, after the menu's tutorial was seen (time runs).</summary>
    public static void Level(string scene, Action build, Action setup = null)
    {
        Scenes.Register(scene, build);
        Run(scene, false, () => { GameManager._isFirstTime = false; setup?.Invoke(); });
    }

    public static T Find<T>(string path) => GameObject.Find(path).GetComponent<T>();
    public static MenuManager Menu => Find<MenuManager>("Menu");

    /// <summary>Loads a scene by name as the game does, and runs its first frames.</summary>
    public static void Load(string scene) => Host.Start(scene);

    public static void Click(string name) => Xunit.Assert.True(Host.Click(name), name + " is not in view");
    public static void Press(string path) => Xunit.Assert.True(Host.Press(path), path + " is no button");
}
