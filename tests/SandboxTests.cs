/*
 * Builds the Sandbox scene by hand with the Scenes helpers (Obj, Ui, Engine, Fresh, Register),
 * then drives EditorManagerScript, SandboxPlayerControllerScript and SandboxCarControllerScript
 * through xunit facts. Each test calls OpenLevel, which registers a builder for "Sandbox" and runs
 * it with the level name "Arena" and optional PlayerPrefs seeding. The tests then feed touches,
 * joystick axes, keys and frames, and check positions, visibility, time scale and PlayerPrefs
 * keys. Save writes keys in the same "level prefab axis index" pattern that Saved reads back, so a
 * test can seed a level and inspect what the editor wrote.
 */
using System;
using System.Linq;
using Cinemachine;
using CnControls;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Scenes;

/// <summary>The "Sandbox" scene: the level editor (EditorManagerScript), its players and its car, built as the engine would.</summary>
public class SandboxTests
{
    /// <summary>
    /// Static, so the editor, both players and the car share these three clip instances in every
    /// scene any test builds.
    /// </summary>
    static readonly AudioClip[] Clips = { new AudioClip("Click"), new AudioClip("Pause"), new AudioClip("Resume") };
    /// <summary>
    /// A property rather than a field, so each use repeats the Fresh.Find lookup and resolves
    /// against the scene that is open at that moment.
    /// </summary>
    static EditorManagerScript Editor => Fresh.Find<EditorManagerScript>("GameManager");
    static Camera EditorCamera => Fresh.Find<Camera>("EditorCamera");
    /// <summary>
    /// GameObject.Find returns only active objects, so this tells whether an object is active in
    /// the hierarchy. The tests use it to check which buttons, canvases and cameras are shown or
    /// hidden.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;

    /// <summary>
    /// A named UI object carrying Image and Button components, parented to the given canvas.
    /// </summary>
    static GameObject Button(string name, Transform canvas) => Ui(name, canvas, typeof(Image), typeof(Button));

    /// <summary>
    /// Builds one player's hierarchy under "Player N Root". The body is tagged "Character N" and
    /// the ragdoll Hips are tagged "CharacterRagdoll N", so the number travels in the tags.
    /// </summary>
    static void SandboxPlayer(int number, Transform canvas)
    {
        // Roots are spaced 4 units apart on x: player 1 sits at (-6, 0, -20) and player 2 at (-2,
        // 0, -20).
        Transform root = Obj("Player " + number + " Root", null, new Vector3(-10 + 4 * number, 0, -20)).transform;
        GameObject player = Obj("Player", root, root.position, typeof(Rigidbody), typeof(Animator), typeof(AudioSource));
        player.tag = "Character " + number;
        PuppetMaster puppet = Obj("PuppetMaster", root, root.position, typeof(PuppetMaster)).GetComponent<PuppetMaster>();
        // The car tests pass this Hips collider to the car's OnTriggerEnter to put that player
        // beside the car.
        Obj("Hips", puppet.transform, root.position + Vector3.up, typeof(BoxCollider), typeof(Rigidbody)).tag = "CharacterRagdoll " + number;
        Obj("Puppet", Obj("Behaviours", root, root.position).transform, root.position, typeof(BehaviourPuppet));
        // Both cameras start inactive. The play tests read their viewport rect, follow offset and
        // Dutch angle after PlayLevel.
        Obj("Camera", root, root.position + Vector3.up * 16, typeof(Camera)).SetActive(false);
        Obj("VirtualCamera", root, root.position + Vector3.up * 16, typeof(CinemachineVirtualCamera), typeof(CinemachineTransposer)).SetActive(false);
        Transform view = Obj("View", root, root.position).transform;
        // Pitched 90 degrees, so the View looks straight down, and it is handed to the controller
        // as _camera.
        view.eulerAngles = new Vector3(90, 0, 0);
        // Player 1 gets "ActionButton" and player 2 gets "ActionButton 2" on the given canvas. A
        // walk speed of 3 matches the velocity (3, 0, 0) the tests expect at full horizontal
        // input.
        var script = player.AddComponent<SandboxPlayerControllerScript>();
        (script._actionButton, script._camera, script._puppetMaster, script._walkSpeed, script._clips) =
            (Ui(number == 1 ? "ActionButton" : "ActionButton 2", canvas, typeof(Image), typeof(Button)), view, puppet, 3, Clips);
    }

    /// <summary>The editor prefabs: a Crate (layer 10), a Ramp (layer 15, with a child), a Fence (layer 8) and a car, their colliders triggers until placed.</summary>
    static GameObject[] Prefabs()
    {
        // Each simple prefab gets one BoxCollider left as a trigger and is registered through
        // Engine.MakePrefab. The trigger flag is what the tests watch flip to solid once an object
        // is placed.
        GameObject Prefab(string name, int layer)
        {
            GameObject go = Obj(name, null, default, typeof(BoxCollider));
            go.layer = layer;
            go.GetComponent<Collider>().isTrigger = true;
            Engine.MakePrefab(go);
            return go;
        }
        // The Ramp's Slope child is also on layer 15 and a trigger. A loaded ramp is then expected
        // to have both root and child moved to layer 9 and made solid.
        GameObject ramp = Prefab("Ramp", 15);
        Obj("Slope", ramp.transform, new Vector3(0, 0, 1), typeof(BoxCollider)).layer = 15;
        ramp.transform.GetChild(0).GetComponent<Collider>().isTrigger = true;
        // The Fence root has no collider of its own; only its Post child has one, on layer 8 and
        // not a trigger.
        GameObject fence = Obj("Fence", null, default);
        Obj("Post", fence.transform, default, typeof(BoxCollider)).layer = 8;
        Engine.MakePrefab(fence);
        // The car sits on layer 10 like the crate. After loading, its root collider is expected to
        // stay a trigger while CarChasse becomes solid.
        GameObject car = Prefab("CCar Red", 10);
        car.AddComponent<Rigidbody>();
        car.AddComponent<AudioSource>();
        (car.AddComponent<WheelDrive>().maxAngle, car.GetComponent<WheelDrive>().brakeTorque) = (30, 3000);
        // These effects are found by name under the car; a collision is expected to start
        // SparkleFX.
        foreach (string fx in new[] { "SparkleFX", "FX_Smoke", "ExplosionFX" }) Obj(fx, car.transform, default, typeof(ParticleSystem));
        GameObject chasse = Obj("CarChasse", car.transform, default, typeof(MeshRenderer), typeof(BoxCollider));
        chasse.GetComponent<Collider>().isTrigger = true;
        chasse.GetComponent<MeshRenderer>().sharedMaterial = new Material("Car");
        car.AddComponent<SandboxCarControllerScript>()._clips = Clips;
        // The order Crate, Ramp, Fence, car becomes _editorPrefabs, while CreateObject selects a
        // prefab by name.
        return new[] { Prefab("Crate", 10), ramp, fence, car };
    }

    /// <summary>The scene; an AI scene has no second joystick.</summary>
    static void SandboxScene(bool withAi)
    {
        var editor = Obj("GameManager", null, default, typeof(AudioSource)).AddComponent<EditorManagerScript>();
        GameObject camera = Obj("EditorCamera", null, new Vector3(0, 30, -40), typeof(Camera));
        (camera.tag, camera.transform.eulerAngles) = ("MainCamera", new Vector3(60, 0, 0));
        // Ground is 200 by 1 by 200 with its top at y = 0. It sits on layer 9, the only layer in
        // _layerMask, so drags and taps are resolved against this plane.
        Obj("Ground", null, new Vector3(0, -0.5f, 0), typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(200, 1, 200);
        GameObject.Find("Ground").layer = 9;
        // An empty GameCamera that the two-player test expects to be gone after the car's Death.
        Obj("GameCamera");
        Obj("Mesh 1", null, default, typeof(SkinnedMeshRenderer));
        Obj("Mesh 2", null, default, typeof(SkinnedMeshRenderer));

        Transform game = Ui("GameCanvas", null).transform;
        // PauseBG starts at y = 380. The pause test expects it at y = 0 once more than a second
        // has passed.
        Ui("PauseBG", game).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 380);
        Ui("JoystickWalk", game);
        if (!withAi) Ui("JoystickWalk 2", game);
        Transform edit = Ui("EditorCanvas", null).transform;
        // 1PlayerButton holds Pawn, while 2PlayerButton holds Pawn1 and Pawn2. PlayerCountChoice
        // is checked by reading these images' alpha: 0.5 for dimmed and 1 for full.
        Ui("Pawn", Button("1PlayerButton", edit).transform, typeof(Image));
        Ui("Pawn1", Button("2PlayerButton", edit).transform, typeof(Image));
        Ui("Pawn2", GameObject.Find("2PlayerButton").transform, typeof(Image));
        SandboxPlayer(1, game);
        SandboxPlayer(2, game);

        editor._gameCanvas = game.gameObject;
        editor._editorCanvas = edit.gameObject;
        editor._editorPrefabs = Prefabs();
        // 1 << 9 = 512, which selects only the Ground layer.
        editor._layerMask = 1 << 9;
        editor._clips = Clips;
        (editor._acceptButton, editor._rotateButton, editor._cancelButton) = (Button("Accept", edit), Button("Rotate", edit), Button("Cancel", edit));
        (editor._editButton, editor._deleteButton, editor._playButton, editor._backButton) = (Button("Edit", edit), Button("Delete", edit), Button("Play", edit), Button("Back", edit));
        // Accept, Rotate, Cancel and Back start hidden, while Edit, Delete and Play stay shown
        // until an object is being placed.
        foreach (GameObject b in new[] { editor._acceptButton, editor._rotateButton, editor._cancelButton, editor._backButton }) b.SetActive(false);
    }

    /// <summary>Saves objects of one prefab in a level as the editor does: Count and each entry's position and rotation.</summary>
    static void Save(string level, string prefab, params (Vector3 position, Vector3 rotation)[] entries)
    {
        PlayerPrefs.SetInt(level + " " + prefab + " Count", entries.Length);
        for (int i = 0; i < entries.Length; i++)
            foreach (var (axis, value) in new[] { ("PosX", entries[i].position.x), ("PosY", entries[i].position.y), ("PosZ", entries[i].position.z), ("RotX", entries[i].rotation.x), ("RotY", entries[i].rotation.y), ("RotZ", entries[i].rotation.z) })
                PlayerPrefs.SetInt(level + " " + prefab + " " + axis + " " + i, (int)value);
    }

    /// <summary>
    /// Reads only positions and always for the level "Arena". A missing key reads as 0 through
    /// GetInt's default.
    /// </summary>
    static Vector3 Saved(string prefab, int i) => new Vector3(PlayerPrefs.GetInt("Arena " + prefab + " PosX " + i), PlayerPrefs.GetInt("Arena " + prefab + " PosY " + i), PlayerPrefs.GetInt("Arena " + prefab + " PosZ " + i));

    /// <summary>
    /// Registers a builder that captures withAi, then runs "Sandbox". The callback sets the static
    /// EditorManagerScript._levelName to "Arena" and then calls save, which may be null.
    /// </summary>
    static void OpenLevel(Action save = null, bool withAi = false)
    {
        Register("Sandbox", () => SandboxScene(withAi));
        Fresh.Run("Sandbox", false, () => { EditorManagerScript._levelName = "Arena"; save?.Invoke(); });
    }

    /// <summary>
    /// Projects a world point through EditorCamera, so the touch lands over that point on the
    /// ground.
    /// </summary>
    static Touch At(Vector3 world, TouchPhase phase) => new Touch { position = EditorCamera.WorldToScreenPoint(world), phase = phase };

    /// <summary>
    /// One frame with the touch held, then one frame with no touches, so the editor sees a press
    /// followed by its release.
    /// </summary>
    static void Tap(Vector3 world, TouchPhase phase)
    {
        Input.SetTouches(At(world, phase));
        Engine.Frame(Host.FrameSeconds);
        Input.SetTouches();
        Engine.Frame(Host.FrameSeconds);
    }

    /// <summary>
    /// Matches names exactly; the tests expect placed copies to carry the prefab's name, such as
    /// "Crate".
    /// </summary>
    static GameObject[] Placed(string name) => Engine.Objects.Where(g => g.name == name).ToArray();

    /// <summary>One frame of a two-finger gesture: the second finger moves away (or, negative, toward) the still first; the camera's field of view after it.</summary>
    static float Pinch(float spread)
    {
        // The first finger stays at (300, 360), while the second, 400 pixels to its right, moves
        // by spread on x. Touches are cleared afterward, but no further frame is run.
        Input.SetTouches(new Touch { phase = TouchPhase.Stationary, position = new Vector2(300, 360) }, new Touch { phase = TouchPhase.Moved, position = new Vector2(700, 360), deltaPosition = new Vector2(spread, 0) });
        Engine.Frame(Host.FrameSeconds);
        Input.SetTouches();
        return EditorCamera.fieldOfView;
    }

    [Fact]
    public void OpeningASavedLevelPlacesItsObjectsFreezesTimeAndTheCameraPansAndZoomsWithinBounds()
    {
        OpenLevel(() =>
        {
            Save("Arena", "Crate", (new Vector3(2, 0, 5), new Vector3(0, 45, 0)), (new Vector3(-3, 1, 7), Vector3.zero));
            Save("Arena", "Ramp", (new Vector3(4, 0, 4), new Vector3(0, 90, 0)));
            Save("Arena", "CCar Red", (new Vector3(0, 0, -5), Vector3.zero));
        });
        // The editor is expected to freeze time, with the game canvas hidden.
        Assert.Equal(0, Time.timeScale);
        Assert.False(Shown("GameCanvas"));
        GameObject[] boxes = Placed("Crate");
        // Crates are expected at their saved positions, in saved order.
        Assert.Equal(new[] { new Vector3(2, 0, 5), new Vector3(-3, 1, 7) }, boxes.Select(b => b.transform.position));
        Assert.Equal(new Vector3(0, 45, 0), boxes[0].transform.eulerAngles);
        Assert.All(boxes, b => Assert.False(b.GetComponent<Collider>().isTrigger));
        GameObject ramp = Placed("Ramp").Single();
        // Both the ramp and its Slope child move from layer 15 to 9, and the child collider
        // becomes solid.
        Assert.Equal((9, 9, false), (ramp.layer, ramp.transform.GetChild(0).gameObject.layer, ramp.transform.GetChild(0).GetComponent<Collider>().isTrigger));
        GameObject car = Placed("CCar Red").Single();
        Assert.Equal((false, true), (car.transform.Find("CarChasse").GetComponent<Collider>().isTrigger, car.GetComponent<Collider>().isTrigger));

        Transform camera = EditorCamera.transform;
        // A one-finger drag with a delta of (10, 5) is expected to move the camera by (-0.4, 0,
        // -0.2). That is opposite to the finger at 0.04 units per pixel, with height unchanged.
        Input.SetTouches(new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(10, 5) });
        Engine.Frame(Host.FrameSeconds);
        Input.SetTouches();
        Assert.Equal(new Vector3(-0.4f, 30, -40.2f), camera.position);
        // From the scene's starting field of view, pinches of 100, 200 and 100 give 40, 20 and 15,
        // and a spread of -300 gives 40. The checks keep the value between 15 and 40.
        Assert.Equal(40f, Pinch(100), 3);
        Assert.Equal(20f, Pinch(200), 3);
        Assert.Equal(15f, Pinch(100), 3);
        Assert.Equal(40f, Pinch(-300), 3);
        // Out-of-range positions are pulled back within one frame. (100, 30, 0) becomes (18, 30,
        // -10) and (-100, 30, -100) becomes (-42, 30, -54), so x stays in -42..18 and z in
        // -54..-10.
        camera.position = new Vector3(100, 30, 0);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(new Vector3(18, 30, -10), camera.position);
        camera.position = new Vector3(-100, 30, -100);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(new Vector3(-42, 30, -54), camera.position);
    }

    [Fact]
    public void CreateDragRotateAndAcceptSavesTheObjectAndCancelSavesNothing()
    {
        OpenLevel();
        Editor.CreateObject("Crate");
        GameObject box = Placed("Crate").Single();
        // A new object appears at (0, 0, -20), and only the placement buttons are shown.
        Assert.Equal(new Vector3(0, 0, -20), box.transform.position);
        Assert.True(Shown("Accept") && Shown("Rotate") && Shown("Cancel"));
        Assert.False(Shown("Edit") || Shown("Delete") || Shown("Play"));

        // Dragging snaps to whole units by rounding. (3.4, -12.4) gives (3, -12), and (5.2, -13.8)
        // gives (5, -14); truncation would have given -13 for z.
        Input.SetTouches(At(new Vector3(3.4f, 0, -12.4f), TouchPhase.Moved));
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(new Vector3(3, 0, -12), box.transform.position);
        Input.SetTouches(At(new Vector3(5.2f, 0, -13.8f), TouchPhase.Moved));
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(new Vector3(5, 0, -14), box.transform.position);
        Input.SetTouches();
        // One rotate step is expected to add 45 degrees about y.
        Editor.RotateObject();
        Assert.Equal(45, box.transform.eulerAngles.y, 3);
        Editor.AcceptChanges();
        // Accepting writes the count, the position and RotY 45, makes the collider solid and swaps
        // back to Edit, Delete and Play.
        Assert.Equal((1, new Vector3(5, 0, -14), 45), (PlayerPrefs.GetInt("Arena Crate Count"), Saved("Crate", 0), PlayerPrefs.GetInt("Arena Crate RotY 0")));
        Assert.False(box.GetComponent<Collider>().isTrigger);
        Assert.True(Shown("Edit") && Shown("Delete") && Shown("Play"));
        Assert.False(Shown("Accept"));

        Editor.CreateObject("Crate");
        Editor.CreateObject("Ramp");
        // Creating a Ramp while the second crate is pending saves that crate as entry 1 at (0, 0,
        // -20), so the count becomes 2.
        Assert.Equal((2, new Vector3(0, 0, -20)), (PlayerPrefs.GetInt("Arena Crate Count"), Saved("Crate", 1)));
        // Cancel removes the pending Ramp after a frame and leaves no Ramp count saved.
        Editor.CancelObject();
        Engine.Frame(Host.FrameSeconds);
        Assert.Empty(Placed("Ramp"));
        Assert.Equal(0, PlayerPrefs.GetInt("Arena Ramp Count"));
    }

    [Fact]
    public void EditMovesAPlacedObjectsSavedEntryAndDeleteRemovesIt()
    {
        OpenLevel(() =>
        {
            Save("Arena", "Crate", (new Vector3(2, 0, -15), Vector3.zero), (new Vector3(-6, 0, -18), Vector3.zero), (new Vector3(8, 0, -25), Vector3.zero));
            Save("Arena", "Fence", (new Vector3(-2, 0, -22), Vector3.zero));
        });
        Editor.EditObjects();
        // A tap on empty ground at (0, 0, -30) selects nothing.
        Tap(new Vector3(0, 0, -30), TouchPhase.Began);
        Assert.False(Shown("Accept"));
        Tap(new Vector3(2, 0, -15), TouchPhase.Began);
        Assert.True(Shown("Accept"));
        GameObject box = Placed("Crate").First(b => b.transform.position == new Vector3(2, 0, -15));
        // A selected object turns back into a trigger while it is being edited.
        Assert.True(box.GetComponent<Collider>().isTrigger);
        Input.SetTouches(At(new Vector3(4, 0, -12), TouchPhase.Moved));
        Engine.Frame(Host.FrameSeconds);
        Input.SetTouches();
        Editor.AcceptChanges();
        // The edit rewrites entry 0 in place, and the count stays 3.
        Assert.Equal((3, new Vector3(4, 0, -12)), (PlayerPrefs.GetInt("Arena Crate Count"), Saved("Crate", 0)));

        Editor.DeleteObjects();
        Tap(new Vector3(-6, 0, -18), TouchPhase.Began);
        Engine.Frame(Host.FrameSeconds);
        // Deleting the crate at (-6, 0, -18) closes the gap in the saved list. Entry 0 stays (4,
        // 0, -12), entry 1 becomes the former entry 2 at (8, 0, -25), and the count drops to 2.
        Assert.Equal(2, Placed("Crate").Length);
        Assert.Equal((2, new Vector3(4, 0, -12), new Vector3(8, 0, -25)), (PlayerPrefs.GetInt("Arena Crate Count"), Saved("Crate", 0), Saved("Crate", 1)));
        // A crate created by the test has no saved entry. Tapping it drops the object count from 3
        // to 2, while the saved count stays 2.
        Obj("Crate", null, new Vector3(-8, 0, -12), typeof(BoxCollider)).layer = 10;
        Tap(new Vector3(-8, 0, -12), TouchPhase.Began);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal((2, 2), (Placed("Crate").Length, PlayerPrefs.GetInt("Arena Crate Count")));
        // A tap on the Fence at this point leaves both the Fence and its saved entry in place.
        Tap(new Vector3(-2, 0, -22), TouchPhase.Began);
        Assert.Single(Placed("Fence"));
        Assert.Equal(1, PlayerPrefs.GetInt("Arena Fence Count"));

        Editor.BackToMainMenu();
        Editor.EditObjects();
        // After going back and editing again, the selected Fence shows Accept but not Rotate.
        Tap(new Vector3(-2, 0, -22), TouchPhase.Began);
        Assert.True(Shown("Accept"));
        Assert.False(Shown("Rotate"));
    }

    [Fact]
    public void PlayLevelSetsUpOneOrTwoPlayersAndPauseEndAndLeaveWork()
    {
        OpenLevel();
        // false selects two players and true selects one. The chosen button's images go to alpha 1
        // and the other button's to 0.5.
        Editor.PlayerCountChoice(false);
        Assert.Equal((0.5f, 1f), (Fresh.Find<Image>("1PlayerButton").color.a, Fresh.Find<Image>("2PlayerButton/Pawn2").color.a));
        Editor.PlayerCountChoice(true);
        Assert.Equal((1f, 0.5f), (Fresh.Find<Image>("1PlayerButton/Pawn").color.a, Fresh.Find<Image>("2PlayerButton").color.a));
        Editor.PlayLevel();
        Assert.Equal(1, Time.timeScale);
        Assert.Equal((false, true, false), (Shown("EditorCanvas"), Shown("GameCanvas"), Shown("EditorCamera")));
        // With one player, the player camera fills the whole screen, the follow offset is (9, 16,
        // 0) and the Dutch angle is 0.
        Assert.Equal(new Rect(0, 0, 1, 1).ToString(), Fresh.Find<Camera>("Player 1 Root/Camera").rect.ToString());
        var virtualCamera = Fresh.Find<CinemachineVirtualCamera>("Player 1 Root/VirtualCamera");
        Assert.Equal((new Vector3(9, 16, 0), 0f), (virtualCamera.GetComponent<CinemachineTransposer>().m_FollowOffset, virtualCamera.m_Lens.Dutch));
        // In a one-player game, player 2 and the second joystick stay hidden. The action button
        // stays hidden until the player is beside a car.
        Assert.False(Shown("Player 2 Root") || Shown("JoystickWalk 2") || Shown("ActionButton"));

        Editor.GamePause();
        Assert.Equal(0, Time.timeScale);
        Host.Wait(1.1f);
        // After more than a second of pause, PauseBG has slid to y = 0 and the joystick is hidden.
        Assert.Equal(0, Fresh.Find<RectTransform>("PauseBG").anchoredPosition.y);
        Assert.False(Shown("JoystickWalk"));
        Editor.GamePause();
        Assert.Equal(1, Time.timeScale);

        // With adsCounter at 20, the end sequence is expected to run as follows. Pause does not
        // stop time, time is 0.2 at 0.25 s and 1 again a second later, and a "video" ad is shown.
        // Finally the counter becomes 21, time freezes and the editor camera returns.
        PlayerPrefs.SetInt("adsCounter", 20);
        Editor.GameEnd();
        Editor.GamePause();
        Assert.Equal(1, Time.timeScale);
        Host.Wait(0.25f);
        Assert.Equal(0.2f, Time.timeScale);
        Host.Wait(1);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(new[] { "video" }, Advertisement.Shown);
        Host.Wait(2.1f);
        Assert.Equal(21, PlayerPrefs.GetInt("adsCounter"));
        Assert.Equal(0, Time.timeScale);
        Assert.True(Shown("EditorCamera"));

        Editor.PlayerCountChoice(false);
        Editor.PlayLevel();
        // Two players split the screen into left and right halves, and player 1's Dutch angle is
        // 90.
        Assert.Equal(new Rect(0, 0, 0.5f, 1).ToString(), Fresh.Find<Camera>("Player 1 Root/Camera").rect.ToString());
        Assert.Equal(new Rect(0.5f, 0, 0.5f, 1).ToString(), Fresh.Find<Camera>("Player 2 Root/Camera").rect.ToString());
        Assert.Equal(90f, Fresh.Find<CinemachineVirtualCamera>("Player 1 Root/VirtualCamera").m_Lens.Dutch);
        Assert.True(Shown("JoystickWalk 2"));

        // With adsCounter at 45, returning to the editor shows "rewardedVideo" and resets the
        // counter to 1, while the active scene stays Sandbox.
        PlayerPrefs.SetInt("adsCounter", 45);
        Editor.ReturnToEditor();
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(new[] { "video", "rewardedVideo" }, Advertisement.Shown);
        Assert.Equal(1, PlayerPrefs.GetInt("adsCounter"));
        Assert.Equal("Sandbox", SceneManager.GetActiveScene().name);
        Engine.Frame(Host.FrameSeconds);
        Editor.ReturnToMenu();
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(("Menu", 1f), (SceneManager.GetActiveScene().name, Time.timeScale));

        // An AI scene has no second joystick, whichever player count is chosen.
        OpenLevel(withAi: true);
        Editor.PlayLevel();
        // In an AI scene, with no player-count choice made, the joystick sits at (6, -170). After
        // choosing one player it sits at (6, 0).
        Assert.Equal((true, new Vector2(6, -170)), (Shown("GameCanvas"), Fresh.Find<RectTransform>("JoystickWalk").anchoredPosition));
        OpenLevel(withAi: true);
        Editor.PlayerCountChoice(true);
        Editor.PlayLevel();
        Assert.Equal(new Vector2(6, 0), Fresh.Find<RectTransform>("JoystickWalk").anchoredPosition);
    }

    [Fact]
    public void ThePlayerWalksPausesDiesOnceAndDrivesTheCarItStandsBy()
    {
        OpenLevel(() => Save("Arena", "CCar Red", (new Vector3(0, 0, -15), Vector3.zero)));
        Editor.PlayerCountChoice(true);
        Editor.PlayLevel();
        GameObject player = GameObject.Find("Player 1 Root/Player");
        // Holding Horizontal at 1 for 0.3 s gives a velocity of 3 × 1 on x. The player turns
        // toward +x, with yaw expected between 60 and 90.5 degrees.
        CnInputManager.SetAxis("Horizontal", 1);
        Host.Wait(0.3f);
        Assert.Equal(new Vector3(3, 0, 0), player.GetComponent<Rigidbody>().velocity);
        Assert.True(player.transform.eulerAngles.y > 60 && player.transform.eulerAngles.y <= 90.5f, "turns to the move");
        CnInputManager.SetAxis("Horizontal", 0);

        // Escape pauses the game, and GamePause then resumes it.
        Input.PressKey(KeyCode.Escape);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(0, Time.timeScale);
        Editor.GamePause();

        GameObject car = Placed("CCar Red").Single();
        // Entering the car's trigger shows the action button. DoAction hides the player and its
        // PuppetMaster, and the virtual camera follows the car at (0, 10, -10).
        car.SendMessage("OnTriggerEnter", Fresh.Find<Collider>("Player 1 Root/PuppetMaster/Hips"));
        Assert.True(Shown("ActionButton"));
        var script = player.GetComponent<SandboxPlayerControllerScript>();
        script.DoAction();
        Assert.False(player.activeSelf || Shown("Player 1 Root/PuppetMaster"));
        var virtualCamera = Fresh.Find<CinemachineVirtualCamera>("Player 1 Root/VirtualCamera");
        Assert.Equal((car.transform, new Vector3(0, 10, -10)), (virtualCamera.m_Follow, virtualCamera.GetComponent<CinemachineTransposer>().m_FollowOffset));

        WheelDrive drive = car.GetComponent<WheelDrive>();
        CnInputManager.SetAxis("Horizontal", 0.5f);
        CnInputManager.SetAxis("Vertical", 1);
        Engine.Frame(Host.FrameSeconds);
        // For one player, Vertical 1 gives torque 1, and Horizontal 0.5 gives angle 0.5 × maxAngle
        // 30 = 15. Releasing input restores handBrake 3000.
        Assert.Equal((1f, 15f, 0f), (drive.torque, drive.angle, drive.handBrake));
        CnInputManager.Reset();
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal((0f, 0f, 3000f), (drive.torque, drive.angle, drive.handBrake));
        Obj("Rock", null, default, typeof(BoxCollider));
        // A collision with a contact point at (1, 1, 1) starts SparkleFX.
        car.SendMessage("OnCollisionEnter", new Collision(Fresh.Find<Collider>("Rock"), new ContactPoint { point = Vector3.one }));
        Assert.True(Fresh.Find<ParticleSystem>("CCar Red/SparkleFX").isPlaying);

        CnInputManager.SetAxis("Vertical", 1);
        Engine.Frame(Host.FrameSeconds);
        // Leaving places the player 2 units to the car's local left, via TransformVector, so the
        // car's rotation is respected. The camera goes back to following the player at (0, 16,
        // -9).
        script.DoAction();
        Assert.True(player.activeSelf);
        Assert.Equal(car.transform.position + car.transform.TransformVector(Vector3.left * 2), player.transform.position);
        Assert.Equal((player.transform, new Vector3(0, 16, -9)), (virtualCamera.m_Follow, virtualCamera.GetComponent<CinemachineTransposer>().m_FollowOffset));
        CnInputManager.Reset();
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal((0f, 0f, 3000f), (drive.torque, drive.angle, drive.handBrake));

        Obj("Water", null, default, typeof(BoxCollider)).tag = "DeathTrigger";
        // A DeathTrigger ends the game, kills the puppet and fires "dead" once. A second hit adds
        // no further animator trigger.
        player.SendMessage("OnTriggerEnter", Fresh.Find<Collider>("Water"));
        Assert.True(Editor._isGameEnd);
        Assert.Equal(PuppetMaster.State.Dead, Fresh.Find<PuppetMaster>("Player 1 Root/PuppetMaster").state);
        Assert.Equal(new[] { "dead" }, player.GetComponent<Animator>().Triggers);
        player.SendMessage("OnTriggerEnter", Fresh.Find<Collider>("Water"));
        Assert.Single(player.GetComponent<Animator>().Triggers);
    }

    [Fact]
    public void TwoPlayersWalkAndSteerTheCarWithTheirOwnTurnedSticksAndItsDeathEndsTheGameOnce()
    {
        OpenLevel(() => Save("Arena", "CCar Red", (new Vector3(0, 0, -15), Vector3.zero)));
        Editor.PlayerCountChoice(false);
        Editor.PlayLevel();
        GameObject car = Placed("CCar Red").Single();
        WheelDrive drive = car.GetComponent<WheelDrive>();
        var player2 = Fresh.Find<SandboxPlayerControllerScript>("Player 2 Root/Player");
        // Horizontal_2 moves only player 2, while player 1 stays at zero velocity.
        CnInputManager.SetAxis("Horizontal_2", 1);
        Host.Wait(0.1f);
        Assert.Equal((Vector3.zero, new Vector3(3, 0, 0)), (Fresh.Find<Rigidbody>("Player 1 Root/Player").velocity, player2.GetComponent<Rigidbody>().velocity));
        car.SendMessage("OnTriggerEnter", Fresh.Find<Collider>("Player 2 Root/PuppetMaster/Hips"));
        player2.DoAction();
        CnInputManager.SetAxis("Horizontal_2", 0.5f);
        CnInputManager.SetAxis("Vertical_2", 1);
        Engine.Frame(Host.FrameSeconds);
        // Player 2's stick is turned. Horizontal 0.5 gives torque -0.5, and Vertical 1 gives angle
        // 30, the full maxAngle.
        Assert.Equal((-0.5f, 30f), (drive.torque, drive.angle));

        player2.DoAction();
        car.SendMessage("OnTriggerEnter", Fresh.Find<Collider>("Player 1 Root/PuppetMaster/Hips"));
        Fresh.Find<SandboxPlayerControllerScript>("Player 1 Root/Player").DoAction();
        CnInputManager.SetAxis("Horizontal", 0.5f);
        CnInputManager.SetAxis("Vertical", 1);
        Engine.Frame(Host.FrameSeconds);
        // Player 1's stick is turned the other way. Horizontal 0.5 gives torque 0.5, and Vertical
        // 1 gives angle -30.
        Assert.Equal((0.5f, -30f), (drive.torque, drive.angle));

        // The car's Death ends the game and removes GameCamera. The repeated Death is expected not
        // to end it again, and adsCounter ends at 1.
        car.SendMessage("Death");
        Assert.True(Editor._isGameEnd);
        Assert.Null(GameObject.Find("GameCamera"));
        car.SendMessage("Death");
        Host.Wait(3.5f);
        Assert.Equal(1, PlayerPrefs.GetInt("adsCounter"));
    }
}
