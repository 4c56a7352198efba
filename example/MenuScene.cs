/*
 * Builds the "Menu" scene's objects each time Build runs, reusing the static clips, sprites,
 * meshes and materials that are created once for every load. Build first fills MenuManager's
 * fields, then lays out the world-space buttons and the character corner, the canvas, the shop,
 * editor and lobby panels, and the purchaser, wiring each button's listeners to the managers'
 * methods. World objects go through Node, which keeps the world position given. UI objects go
 * through Ui, which keeps local values under the parent. Templates go through Prefab and get no
 * parent.
 */
using System;
using CompleteProject;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "Menu" scene as the engine would load it: the objects, names and components that MenuManager,
/// ShopManager, MenuEditorManager, MenuNetworkManager and PurchaseManager look up, with their
/// inspector values. Art is blank placeholders. The 3D menu lies flat on the ground under the overhead
/// menu camera; the character-selection corner stands at x -9, where the camera turns to it.
/// </summary>
public static class MenuScene
{
    /// <summary>
    /// Seven modes, in the same order as the seven per-mode item lists that BuildShop fills; the
    /// shop's mode label starts on entry 0.
    /// </summary>
    public static readonly string[] LevelNames = { "Tornado Mode", "Sword Mode", "Snowballs Mode", "CarWars Mode", "Trap Mode", "Teleport Mode", "Football Mode" };
    /// <summary>
    /// Both online modes are also in LevelNames, but they get their own sprite objects below.
    /// </summary>
    public static readonly string[] OnlineLevelNames = { "Tornado Mode", "Sword Mode" };
    public static readonly string[] CharacterTypeNames = { "Citizens", "Vikings", "Western" };
    public static readonly string[] EditorPrefabNames = { "Crate", "Ramp", "Fence", "CCar Red" };

    // Assets are loaded once and are the same objects in every load of the scene.
    static readonly AudioClip[] MenuClips = { new AudioClip("Menu Music"), new AudioClip("Click"), new AudioClip("Ready") };
    /// <summary>
    /// The "Click" clip here is a separate AudioClip object from the "Click" in MenuClips.
    /// </summary>
    static readonly AudioClip[] ShopClips = { new AudioClip("Error"), new AudioClip("Purchase"), new AudioClip("Click") };
    /// <summary>
    /// ConvertAll keeps the index order, so LevelSprites[i] belongs to LevelNames[i].
    /// </summary>
    static readonly Sprite[] LevelSprites = Array.ConvertAll(LevelNames, n => new Sprite(n));
    static readonly Sprite[] OnlineLevelSprites = Array.ConvertAll(OnlineLevelNames, n => new Sprite(n));
    /// <summary>
    /// The counts give "Citizen 1".."Citizen 3", "Viking 1".."Viking 3" and "Western 1", "Western
    /// 2".
    /// </summary>
    public static readonly Mesh[] CitizenMeshes = Meshes("Citizen", 3), VikingMeshes = Meshes("Viking", 3), WesternMeshes = Meshes("Western", 2);
    /// <summary>
    /// There is one material per character type, index-aligned with CharacterTypeNames. Character 1
    /// takes [0] (Citizens) and Character 2 takes [1] (Vikings).
    /// </summary>
    public static readonly Material[] CharacterMaterials = Array.ConvertAll(CharacterTypeNames, n => new Material(n));

    /// <summary>
    /// Creates fresh objects on each call. The manager fields must be set before the character
    /// corner is built, because Character reads _citizensMesh[0], _vikingsMesh[0] and
    /// _characterMaterials.
    /// </summary>
    public static void Build()
    {
        // The MainCamera tag lets Camera.main find this camera, and Host.Click returns false
        // without it. The camera sits 11 up, pitched 80 degrees down, over the flat buttons.
        var camera = new GameObject("MenuCamera", typeof(Camera), typeof(CinemachineVirtualCamera)) { tag = "MainCamera" };
        camera.transform.position = new Vector3(2, 11, -5);
        camera.transform.eulerAngles = new Vector3(80, -90, 0);

        // PrintState looks this object up by the name "Menu" to read _menuName, so the name must
        // stay.
        var menu = new GameObject("Menu", typeof(AudioSource));
        var manager = menu.AddComponent<MenuManager>();
        var editor = menu.AddComponent<MenuEditorManager>();
        var network = menu.AddComponent<MenuNetworkManager>();
        Transform m = menu.transform;

        // The starting state shown as "state: main".
        manager._menuName = "main";
        manager._menuClips = MenuClips;
        manager._playModeNames = LevelNames;
        manager._playModeSprites = LevelSprites;
        manager._playModeOnlineNames = OnlineLevelNames;
        manager._playModeOnlineSprites = OnlineLevelSprites;
        manager._characterTypeNames = CharacterTypeNames;
        manager._citizensMesh = CitizenMeshes;
        manager._vikingsMesh = VikingMeshes;
        manager._westernMesh = WesternMeshes;
        manager._characterMaterials = CharacterMaterials;

        // The main, players-count, options and play screens: flat buttons at z -5 when shown, parked
        // at z 1.5 (or 3.5) when not.
        Text3D("Play Button", m, new Vector3(-3, 0, -5), true);
        // Every clickable Text3D gets the same 1 x 0.1 x 3 box, which Host.Click aims at through
        // its centre.
        Text3D("Options Button", m, new Vector3(-1, 0, -5), true);
        Text3D("Shop Button", m, new Vector3(1, 0, -5), true);
        // These three start parked at z 1.5, away from the shown row at z -5.
        Text3D("PvP Button", m, new Vector3(-3, 0, 1.5f), true);
        Text3D("PvE Button", m, new Vector3(-1, 0, 1.5f), true);
        Text3D("Editor Button", m, new Vector3(1, 0, 1.5f), true);
        Text3D("Menu Button", m, new Vector3(3, 0, -5), true);

        // The children keep world positions, so the arrows sit 3 either side of the text in z (0.5
        // and 6.5 around 3.5).
        Transform graphics = Text3D("GraphicsText", m, new Vector3(-3, 0, 3.5f), false);
        Text3D("GraphicsLevel", graphics, new Vector3(-3, 0, 4.5f), false);
        Flat("Graphics Left", graphics, new Vector3(-3, 0, 0.5f));
        Flat("Graphics Right", graphics, new Vector3(-3, 0, 6.5f));
        Transform sound = Text3D("SoundText", m, new Vector3(-1, 0, 3.5f), false);
        Text3D("SoundOnOff", sound, new Vector3(-1, 0, 4.5f), false);
        Flat("Sound Left", sound, new Vector3(-1, 0, 0.5f));
        Flat("Sound Right", sound, new Vector3(-1, 0, 6.5f));

        // Same spot as GraphicsText. Neither is clickable, only their arrow sprites are.
        Transform playMode = Text3D("PlayModeName Text", m, new Vector3(-3, 0, 3.5f), false);
        Flat("PlayMode Left", playMode, new Vector3(-3, 0, 0.5f));
        Flat("PlayMode Right", playMode, new Vector3(-3, 0, 6.5f));
        // The level picture stands a little above the main buttons it is shown over.
        Flat("PlayMode Sprite", m, new Vector3(-1, 0.1f, 3.5f)).localScale = new Vector3(1, 1, 2);

        // The character-selection corner, seen from (5, 1.15, -5) looking along -x.
        Character("Character 1", m, new Vector3(-9, -2, -7), manager._citizensMesh[0], manager._characterMaterials[0]);
        // The two characters stand 4 apart in z (z -7 and -3) around the corner's centre line z
        // -5, both at x -9 and y -2.
        Character("Character 2", m, new Vector3(-9, -2, -3), manager._vikingsMesh[0], manager._characterMaterials[1]);
        // The selector text sits 0.3 above its count, and both are centred on z -5.
        Transform rounds = Text3D("RoundSelector", m, new Vector3(-9, 0.4f, -5), false);
        // The round count starts at "3".
        Text3D("RoundCount", rounds, new Vector3(-9, 0.1f, -5), false).GetComponent<TextMeshPro>().text = "3";
        // The arrows stand 0.7 either side of the selector in z.
        Upright("Round Left", rounds, new Vector3(-9, 0.4f, -5.7f));
        Upright("Round Right", rounds, new Vector3(-9, 0.4f, -4.3f));
        Text3D("Menu Button Character Selection", m, new Vector3(-9, 3.5f, -10), true);
        // The Start Game Button is a grandchild of PlayCar, under the van node.
        Transform car = Node("PlayCar", m, new Vector3(-9, 0, 1), typeof(PlayMakerFSM), typeof(AudioSource));
        Upright("Start Game Button", Node("SM_Veh_Car_Van_01", car, new Vector3(-9, 0, 1)), new Vector3(-9, 1.2f, 1));
        // The portal shares its x and z with the round selector.
        Node("Portal", m, new Vector3(-9, 0, -5), typeof(ParticleSystem), typeof(AudioSource));

        // The canvas: money, ad banner, shop, editor and lobby panels.
        Transform canvas = Node("Canvas", null, Vector3.zero);
        // Program's PrintState finds the money text by the path "MoneyBG/Money", so both names
        // matter.
        Transform money = Ui("MoneyBG", canvas, typeof(Image));
        Ui("Money", money, typeof(Text));
        Ui("DollarSymbol", money, typeof(Image));
        Ui("AdsBanner", canvas, typeof(Image));

        // Each of the three builders hangs its panels under the same canvas.
        BuildShop(m, canvas);
        BuildEditor(editor, manager, canvas);
        BuildLobby(network, manager, canvas);

        // A root object of its own, outside "Menu". Only the RemoveAdsButton reaches it.
        var purchaser = new GameObject("Purchaser");
        var purchase = purchaser.AddComponent<PurchaseManager>();
        Button(canvas, "RemoveAdsButton", purchase.BuyNonConsumable);
    }

    /// <summary>
    /// Places the ShopManager far from the menu at (-33, 0, -30). For each mode it sets four
    /// parallel arrays: items, names, descriptions and prices. Index i across them is one item.
    /// </summary>
    static void BuildShop(Transform menu, Transform canvas)
    {
        var shopObject = Node("Shop", menu, new Vector3(-33, 0, -30), typeof(AudioSource));
        var shop = shopObject.gameObject.AddComponent<ShopManager>();
        shop._clips = ShopClips;
        // Each item is created under Shop at the shop's position and deactivated, and the array
        // keeps the order of the names.
        GameObject[] Items(params string[] names) => Array.ConvertAll(names, n => { var item = Node(n, shopObject, new Vector3(-33, 0, -30)).gameObject; item.SetActive(false); return item; });
        shop._tornadoModeItems = Items("Drunk Viking Tornado");
        shop._tornadoModeItemsName = new[] { "Drunk Viking" };
        shop._tornadoModeItemsDescription = new[] { "Two drunk vikings wander the arena." };
        shop._tornadoModeItemsPrice = new[] { 100 };
        // Three sword items; for example, index 2 is "Saw Sword", named "Saw", priced 60.
        shop._swordModeItems = Items("Axe Sword", "Spade Sword", "Saw Sword");
        shop._swordModeItemsName = new[] { "Axe", "Spade", "Saw" };
        shop._swordModeItemsDescription = new[] { "An axe instead of a sword.", "A spade instead of a sword.", "A saw instead of a sword." };
        shop._swordModeItemsPrice = new[] { 30, 40, 60 };
        shop._snowballsModeItems = Items("Prickly Snowball Snowballs");
        shop._snowballsModeItemsName = new[] { "Prickly Snowball" };
        shop._snowballsModeItemsDescription = new[] { "Snowballs that stick." };
        shop._snowballsModeItemsPrice = new[] { 80 };
        shop._carWarsModeItems = Items("Police Car CarWars");
        shop._carWarsModeItemsName = new[] { "Police Car" };
        shop._carWarsModeItemsDescription = new[] { "Police cars join the fight." };
        shop._carWarsModeItemsPrice = new[] { 120 };
        shop._trapModeItems = Items("Club Trap");
        shop._trapModeItemsName = new[] { "Club" };
        shop._trapModeItemsDescription = new[] { "A club bonus on the platforms." };
        shop._trapModeItemsPrice = new[] { 70 };
        shop._teleportModeItems = Items("Side Kick Teleport");
        shop._teleportModeItemName = new[] { "Side Kick" };
        shop._teleportModeItemsDescription = new[] { "Punch instead of a straight kick." };
        shop._teleportModeItemsPrice = new[] { 50 };
        shop._footballModeItems = Items("Shadow Flux Football");
        shop._footballModeItemName = new[] { "Shadow Flux" };
        shop._footballModeItemsDescription = new[] { "A smoking ball and teleporting players." };
        shop._footballModeItemsPrice = new[] { 90 };

        Transform bg = Ui("ShopBG", canvas);
        Transform mode = Ui("ModeBG", bg);
        // Matches the first list the shop holds, the Tornado mode items.
        Ui("ModeName", mode, typeof(Text)).GetComponent<Text>().text = LevelNames[0];
        Ui("Price", Ui("ItemZone", mode), typeof(Text));
        // The left selector passes 0 and the right passes 1; the item selectors below do the same.
        Button(mode, "ModeLeft", () => shop.OnModeSelectorPressed(0));
        Button(mode, "ModeRight", () => shop.OnModeSelectorPressed(1));
        Transform item = Ui("ItemBG", bg);
        Transform itemName = Ui("ItemName", item, typeof(Text));
        Transform description = Ui("Description", Ui("DescriptBG", itemName), typeof(Text));
        // Button returns the button's transform, so its label Text becomes a child of BuyButton.
        Ui("Text", Button(description, "BuyButton", shop.BuyPressed), typeof(Text));
        Button(item, "ItemLeft", () => shop.OnItemSelectorPressed(0));
        Button(item, "ItemRight", () => shop.OnItemSelectorPressed(1));
        Button(bg, "BackButton", shop.BackToMenu);
    }

    /// <summary>
    /// Builds the hidden EditorBG panel, then hands the editor that panel, a level-row template and
    /// one template per editor prefab name.
    /// </summary>
    static void BuildEditor(MenuEditorManager editor, MenuManager manager, Transform canvas)
    {
        Transform bg = Ui("EditorBG", canvas);
        Transform field = Ui("InputField", Ui("LevelNameImage", Ui("CreateLevelBG", bg)), typeof(InputField));
        // With the placeholder disabled, only typed text shows in the field.
        Ui("Placeholder", field, typeof(Text)).GetComponent<Text>().enabled = false;
        Ui("Content", Ui("Viewport", Ui("Scroll View", bg)));
        // Transform.Find looks at direct children by name, so it finds the CreateLevelBG made
        // under bg above.
        Button(bg.Find("CreateLevelBG"), "CreateButton", editor.CreateLevel);
        Button(bg, "PlayButton", editor.PlayLevel);
        Button(bg, "DeleteButton", editor.DeleteLevel);
        // The listeners run in the order added: CloseEditorMenu first, then ToMainMenu.
        Button(bg, "CloseButton", editor.CloseEditorMenu).GetComponent<Button>().onClick.AddListener(manager.ToMainMenu);
        // Hidden only after its children exist. GameObject.Find skips inactive objects, so its
        // buttons cannot be pressed by path until the panel is shown.
        bg.gameObject.SetActive(false);

        editor._editorBG = bg.gameObject;
        // The row template holds LevelName and LevelDate texts for each saved level.
        Transform row = Prefab("Level", typeof(Button), typeof(Image));
        Ui("LevelName", row, typeof(Text));
        Ui("LevelDate", row, typeof(Text));
        editor._level = row.gameObject;
        // One template per EditorPrefabNames entry, in the same order.
        editor._editorPrefabs = Array.ConvertAll(EditorPrefabNames, n => Prefab(n).gameObject);
    }

    static void BuildLobby(MenuNetworkManager network, MenuManager manager, Transform canvas)
    {
        Transform online = Ui("OnlineButton", canvas, typeof(Button), typeof(Image));
        // The Online button first switches the menu with "Net", then calls ConnectToServer.
        online.GetComponent<Button>().onClick.AddListener(() => manager.ToPlayMenu("Net"));
        online.GetComponent<Button>().onClick.AddListener(network.ConnectToServer);

        Transform rooms = Ui("RoomsBG", canvas);
        Ui("Content", Ui("Viewport", Ui("Scroll View", rooms)));
        Button(rooms, "PlayButton", network.JoinRoom);
        Button(rooms, "RefreshButton", network.RefreshRooms);
        Button(rooms, "BackButton", network.DisableRoomsBG);
        Transform create = Ui("CreateRoomBG", rooms);
        // The network manager keeps the fields' Text children, not the InputFields.
        network._roomName = Ui("Text", Ui("RoomNameField", create, typeof(InputField)), typeof(Text)).GetComponent<Text>();
        network._roomRounds = Ui("Text", Ui("RoundsField", create, typeof(InputField)), typeof(Text)).GetComponent<Text>();
        Transform bet = Ui("BetField", create, typeof(InputField));
        // The lambda ignores the typed string and passes the field itself. Host.Type sets the text
        // and then invokes onEndEdit, so typing into BetField reaches CheckCash.
        bet.GetComponent<InputField>().onEndEdit.AddListener(_ => network.CheckCash(bet.GetComponent<InputField>()));
        network._roomBet = Ui("Text", bet, typeof(Text)).GetComponent<Text>();
        Ui("Placeholder", bet, typeof(Text)).GetComponent<Text>().enabled = false;
        // Hidden after building, like the editor panel; the manager gets the object to show it
        // later.
        rooms.gameObject.SetActive(false);
        network._roomsBG = rooms.gameObject;

        Transform wait = Ui("WaitBG", canvas);
        Button(wait, "CancelButton", network.CancelWaiting);
        Button(wait, "StartButton", network.DisableWaitBG);
        wait.gameObject.SetActive(false);
        network._waitBG = wait.gameObject;

        Transform leave = Ui("LeaveBG", canvas);
        Button(leave, "OkButton", network.DisableLeaveBG);
        leave.gameObject.SetActive(false);
        network._leaveBG = leave.gameObject;

        Transform lobby = Ui("LobbyButtons", canvas);
        // Each ready button passes its player number, 1 or 2.
        Button(lobby, "Ready 1", () => network.SetReadyAndCheck(1));
        Button(lobby, "Ready 2", () => network.SetReadyAndCheck(2));
        Button(lobby, "Leave", network.LeaveCharacterSelection);

        Transform room = Prefab("Room", typeof(Button), typeof(Image));
        Ui("RoomName", room, typeof(Text));
        // A new room row shows a bet of "0".
        Ui("BetCount", Ui("DollarImage", room, typeof(Image)), typeof(Text)).GetComponent<Text>().text = "0";
        network._room = room.gameObject;
    }

    /// <summary>
    /// Numbers from 1; for example, Meshes("Western", 2) gives "Western 1" and "Western 2".
    /// </summary>
    static Mesh[] Meshes(string type, int count)
    {
        var meshes = new Mesh[count];
        for (int i = 0; i < count; i++) meshes[i] = new Mesh(type + " " + (i + 1));
        return meshes;
    }

    /// <summary>
    /// Lays out everything relative to position. For Character 1 at (-9, -2, -7): the selection
    /// arrows are at (-9, -1, -8.2) and (-9, -1, -5.8), the type text is at y 0.3, the mesh at y
    /// -1, and both ready sprites at y 1.
    /// </summary>
    static void Character(string name, Transform menu, Vector3 position, Mesh mesh, Material material)
    {
        Transform c = Node(name, menu, position);
        Upright("Character Selection Left", c, position + new Vector3(0, 1, -1.2f));
        Upright("Character Selection Right", c, position + new Vector3(0, 1, 1.2f));
        Transform type = Text3D("CharacterType Text", c, position + new Vector3(0, 2.3f, 0), false);
        Upright("Character Type Left", type, position + new Vector3(0, 2.3f, -1.2f));
        Upright("Character Type Right", type, position + new Vector3(0, 2.3f, 1.2f));
        var skin = Node("Mesh", c, position + Vector3.up).gameObject.AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = mesh;
        skin.sharedMaterial = material;
        // Alpha 0 makes both ready sprites invisible at first.
        Node("NotReadyButton", c, position + new Vector3(0, 3, 0), typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
        Node("ReadyButton", c, position + new Vector3(0, 3, 0), typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
    }

    /// <summary>An object at a world position under its parent.</summary>
    static Transform Node(string name, Transform parent, Vector3 position, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.position = position;
        // worldPositionStays true keeps the position just set, so every position passed to Node
        // and its wrappers is a world position. A null parent leaves a root object.
        if (parent != null) go.transform.SetParent(parent, true);
        return go.transform;
    }

    /// <summary>A 3D text; a clickable one lies flat with a collider.</summary>
    static Transform Text3D(string name, Transform parent, Vector3 position, bool clickable)
    {
        Transform t = Node(name, parent, position, typeof(TextMeshPro));
        // The box is thin in y, so it lies flat for the overhead camera.
        if (clickable) t.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 0.1f, 3);
        return t;
    }

    /// <summary>A clickable sprite lying flat, seen from the overhead camera.</summary>
    static Transform Flat(string name, Transform parent, Vector3 position)
    {
        Transform t = Node(name, parent, position, typeof(SpriteRenderer));
        // A flat 0.8 square, 0.1 thick in y.
        t.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.1f, 0.8f);
        return t;
    }

    /// <summary>A clickable sprite standing up, seen from the character-selection camera.</summary>
    static Transform Upright(string name, Transform parent, Vector3 position)
    {
        Transform t = Node(name, parent, position, typeof(SpriteRenderer));
        // Thin in x, facing a camera that looks along -x.
        t.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.6f, 0.6f);
        return t;
    }

    static Transform Ui(string name, Transform parent, params Type[] components)
    {
        // RectTransform goes first, then the caller's components; for example, Ui("Money", money,
        // typeof(Text)) gives RectTransform and Text.
        var types = new Type[components.Length + 1];
        types[0] = typeof(RectTransform);
        components.CopyTo(types, 1);
        var go = new GameObject(name, types);
        // false keeps the new object's local values rather than its world position, as UI
        // parenting needs.
        go.transform.SetParent(parent, false);
        return go.transform;
    }

    /// <summary>
    /// Returns the transform so that callers can add children or more listeners.
    /// </summary>
    static Transform Button(Transform parent, string name, UnityEngine.Events.UnityAction onClick)
    {
        Transform t = Ui(name, parent, typeof(Button), typeof(Image));
        t.GetComponent<Button>().onClick.AddListener(onClick);
        return t;
    }

    /// <summary>A prefab: an asset outside the scene, only cloned.</summary>
    static Transform Prefab(string name, params Type[] components)
    {
        // The same component list as Ui, but the object gets no parent.
        var types = new Type[components.Length + 1];
        types[0] = typeof(RectTransform);
        components.CopyTo(types, 1);
        var go = new GameObject(name, types);
        Engine.MakePrefab(go);
        return go.transform;
    }
}
