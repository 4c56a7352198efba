/*
 * Tests the fighter and AI controllers of four modes in scenes built by hand. Each fighter is a
 * root holding the tagged body, a PuppetMaster with a Hips, Spine_01, Spine_02 chain, a
 * BehaviourPuppet, and the mode's controller with its speeds and the shared clips set after
 * AddComponent. Fresh.Level loads a scene from a builder, with an optional second step that stores
 * a shop item in PlayerPrefs. Input reaches the controllers through CnInputManager axes;
 * collisions, triggers and animation events are fired by SendMessage. The ScoreBG texts show which
 * death gave whom the round.
 */
using System;
using System.Linq;
using CnControls;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;
using static Scenes;

/// <summary>Snowballs, Trap, Teleport and Football modes: their fighters and AI, in scenes built as the engine would.</summary>
public class ModesTests
{
    /// <summary>
    /// Shared by every controller and snowball; the teleport AI test expects Clips[0] as the
    /// one-shot played when its kick starts.
    /// </summary>
    static readonly AudioClip[] Clips = { new AudioClip("Step"), new AudioClip("Gather"), new AudioClip("Fall"), new AudioClip("Teleport") };
    static string Score(int player) => Fresh.Find<Text>("ScoreBG/Player " + player + " Text").text;
    /// <summary>
    /// SendMessage calls the named method on every script of the object. Tests use it to fire
    /// OnCollisionEnter, OnTriggerEnter and animation events such as DoKick and Death without real
    /// physics or animation.
    /// </summary>
    static void Send(string target, string message, object value = null) => GameObject.Find(target).SendMessage(message, value);
    /// <summary>
    /// Without a postfix the axes are player 1's; the "_2" postfix moves player 2.
    /// </summary>
    static void Axes(float h, float v, string postfix = "") { CnInputManager.SetAxis("Horizontal" + postfix, h); CnInputManager.SetAxis("Vertical" + postfix, v); }

    static Collider Tagged(string name, Transform parent, Vector3 position, string tag)
    {
        // The tags set here (Ground, MovingPlatform, DeathTrigger, EnvironmentRagdoll,
        // CharacterRagdoll N) decide how the scripts under test react to each collider.
        GameObject go = Obj(name, parent, position, typeof(BoxCollider), typeof(Rigidbody));
        go.tag = tag;
        return go.GetComponent<Collider>();
    }

    /// <summary>A fighter's root with its body (tagged "Character N"), PuppetMaster (Hips, Spine_01, Spine_02) and Behaviours/Puppet.</summary>
    static GameObject Fighter(string name, int number, Vector3 position, params Type[] components)
    {
        // The AI's root is named "Player 2 Root", so paths such as "Player 2 Root/PuppetMaster"
        // work the same in PvE and PvP scenes.
        Transform root = Obj((name == "AI" ? "Player 2" : name) + " Root", null, position).transform;
        GameObject body = Obj(name, root, position, components);
        body.tag = "Character " + number;
        Transform hips = Tagged("Hips", Obj("PuppetMaster", root, position, typeof(PuppetMaster)).transform, position + Vector3.up, "CharacterRagdoll " + number).transform;
        Obj("Spine_02", Obj("Spine_01", hips, position + Vector3.up * 1.2f, typeof(Rigidbody)).transform, position + Vector3.up * 1.4f, typeof(Rigidbody));
        Obj("Puppet", Obj("Behaviours", root, position).transform, position, typeof(BehaviourPuppet));
        return body;
    }

    /// <summary>
    /// The PuppetMaster is a sibling of the body under their shared root.
    /// </summary>
    static PuppetMaster PuppetOf(GameObject body) => body.transform.parent.Find("PuppetMaster").GetComponent<PuppetMaster>();

    static void Common(bool twoPlayers)
    {
        // The Main Camera is tagged MainCamera so Camera.main finds it. A snowball kill removes
        // GameCamera, as the first snowball test checks.
        Level(twoPlayers);
        Obj("GameCamera");
        Obj("Main Camera", null, new Vector3(0, 10, -10), typeof(Camera)).tag = "MainCamera";
    }

    // ---- Snowballs

    /// <summary>The snowballs of the scene last built: the fighters put them aside, inactive, until thrown.</summary>
    static readonly System.Collections.Generic.Dictionary<string, GameObject> Balls = new System.Collections.Generic.Dictionary<string, GameObject>();

    static GameObject SnowballFighter(string name, int number, Vector3 position, bool ai)
    {
        // A 1 × 2 × 1 box centred 1 up spans the body from the feet to height 2.
        GameObject body = Fighter(name, number, position, typeof(Rigidbody), typeof(Animator), typeof(AudioSource), typeof(BoxCollider));
        body.GetComponent<BoxCollider>().center = Vector3.up;
        body.GetComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        // The ball is a child of the body and is also kept in Balls, since GameObject.Find cannot
        // reach it once inactive. SnowballScript takes FX objects found by name, so SnowballsScene
        // creates those before any fighter.
        GameObject ball = Balls["Snowball " + number] = Obj("Snowball " + number, body.transform, position, typeof(Rigidbody), typeof(AudioSource));
        Obj("Collider", ball.transform, position, typeof(SphereCollider));
        Obj("Normal Snowball", ball.transform, position);
        Obj("Prickly Snowball", ball.transform, position);
        var script = ball.AddComponent<SnowballScript>();
        (script._snowballFX, script._bloodFX, script._audioSource, script._clips) = (Fresh.Find<ParticleSystem>("SnowballFX"), Fresh.Find<ParticleSystem>("BloodFX"), ball.GetComponent<AudioSource>(), Clips);
        // Snowball Decorate is the mesh the tests expect enabled once a ball is gathered.
        Obj("Snowball Decorate", body.transform, position, typeof(MeshRenderer));
        // A second Root/Hips/Spine_01/Spine_02 chain inside the body, at heights 1, 1.2 and 1.4 as
        // in the PuppetMaster.
        Transform bone = Obj("Root", body.transform, position).transform;
        foreach (var (b, y) in new[] { ("Hips", 1f), ("Spine_01", 1.2f), ("Spine_02", 1.4f) }) bone = Obj(b, bone, position + Vector3.up * y).transform;
        // The collect bar is UI under the level's Canvas, found later as "Player N CollectBar".
        Obj("Text", Ui("Player " + number + " CollectBar", GameObject.Find("Canvas").transform, typeof(Image)).transform, position, typeof(Text));
        if (ai)
        {
            // The AI wanders within x -5..5 and z 5..10 and walks at 2, while the player walks at
            // 3. Both gather at 2 and throw at 10, the speed AssertThrown multiplies by.
            body.AddComponent<NavMeshAgent>().stoppingDistance = 0.5f;
            var controller = body.AddComponent<SnowballsModeAIControllerScript>();
            (controller._puppetMaster, controller._walkSpeed, controller._clips, controller._snowballCollectSpeed, controller._snowballThrowSpeed) = (PuppetOf(body), 2, Clips, 2, 10);
            (controller._minPosX, controller._maxPosX, controller._minPosZ, controller._maxPosZ) = (-5, 5, 5, 10);
        }
        else
        {
            var controller = body.AddComponent<SnowballsModePlayerControllerScript>();
            (controller._puppetMaster, controller._walkSpeed, controller._clips, controller._snowballCollectSpeed, controller._snowballThrowSpeed) = (PuppetOf(body), 3, Clips, 2, 10);
        }
        return body;
    }

    static void SnowballsScene(bool withAi)
    {
        // Two players when there is no AI. The FX objects come before the fighters because
        // SnowballFighter looks them up.
        Common(!withAi);
        Obj("SnowballFX", null, default, typeof(ParticleSystem));
        Obj("BloodFX", null, default, typeof(ParticleSystem));
        // A default unit box centred at y -0.5, so the ground's top face is at y 0.
        Tagged("Ground", null, new Vector3(0, -0.5f, 0), "Ground");
        SnowballFighter("Player 1", 1, Vector3.zero, false);
        SnowballFighter(withAi ? "AI" : "Player 2", 2, new Vector3(0, 0, 10), withAi);
        // A bystander 20 to the right, with a PuppetMaster ragdoll tagged EnvironmentRagdoll: a
        // target that is neither player.
        Transform bystander = Obj("Bystander", null, new Vector3(20, 0, 0)).transform;
        Tagged("Ragdoll", Obj("PuppetMaster", bystander, new Vector3(20, 0, 0), typeof(PuppetMaster)).transform, new Vector3(20, 1, 0), "EnvironmentRagdoll");
        Obj("Hips", Obj("Root", Obj("Character", bystander, new Vector3(20, 0, 0)).transform, new Vector3(20, 0, 0)).transform, new Vector3(20, 1, 0));
    }

    /// <summary>The ball flies from 0.7 ahead and 1.5 up at the throw speed, along the forward plus up or down toward the rival.</summary>
    static void AssertThrown(string fighter, string ball, string rivalHips)
    {
        // Worked example: a thrower at the origin facing +z, with the rival's hips at (0, 1, 10).
        // The ball starts at (0, 1.5, 0.7), and flat forward is (0, 0, 1). The direction to the
        // hips, (0, -0.5, 9.3) normalized, has y ≈ -0.054, so the expected velocity is about (0,
        // -0.54, 10). Only the vertical part of the aim comes from the rival.
        Rigidbody rb = GameObject.Find(ball).GetComponent<Rigidbody>();
        Transform body = GameObject.Find(fighter).transform;
        Assert.False(rb.isKinematic);
        Vector3 start = body.position + body.TransformDirection(Vector3.forward * 0.7f + Vector3.up * 1.5f);
        Vector3 flat = new Vector3(body.forward.x, 0, body.forward.z).normalized;
        Vector3 upOrDown = Vector3.Scale((GameObject.Find(rivalHips).transform.position - start).normalized, Vector3.up);
        Assert.Equal((flat + upOrDown) * 10, rb.velocity);
        // 0.7 is how far the ball travels in 0.07 s at speed 10, the slack allowed since release.
        Assert.True(Vector3.Distance(start, rb.position) <= 10 * 0.07f, "the ball starts 0.7 ahead and 1.5 up");
    }

    [Fact]
    public void SnowballsPlayersGatherThrowAndTheHitWinsTheRound()
    {
        // After 0.1 s of forward input and 0.4 s idle the bar is partly full. One frame of input
        // empties it, and 0.85 s idle then gathers a ball, shown by Snowball Decorate.
        Fresh.Level("Snowballs Mode_PvP", () => SnowballsScene(false));
        Image bar = Fresh.Find<Image>("Player 1 CollectBar");
        Axes(0, 1);
        Host.Wait(0.1f);
        Axes(0, 0);
        Host.Wait(0.4f);
        Assert.True(bar.fillAmount > 0 && bar.fillAmount < 1);
        Axes(0, 1);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(0, bar.fillAmount);
        Axes(0, 0);
        Host.Wait(0.85f);
        Assert.True(Fresh.Find<MeshRenderer>("Player 1/Snowball Decorate").enabled);

        // With a ball gathered, a one-frame push then release throws it. The ball is still absent
        // 0.4 s later and in flight by 0.55 s, with the bar back at 0.
        Axes(0, 1);
        Engine.Frame(Host.FrameSeconds);
        Axes(0, 0);
        Host.Wait(0.4f);
        Assert.Null(GameObject.Find("Snowball 1"));
        Host.Wait(0.15f);
        AssertThrown("Player 1", "Snowball 1", "Player 2 Root/PuppetMaster/Hips");
        Assert.Equal(0, bar.fillAmount);

        // A hit on the rival's hips kills its puppet, removes GameCamera and scores for the
        // thrower at once; the ball is gone 0.25 s later.
        Send("Snowball 1", "OnCollisionEnter", new Collision(Fresh.Find<Collider>("Player 2 Root/PuppetMaster/Hips")));
        Assert.Equal(PuppetMaster.State.Dead, Fresh.Find<PuppetMaster>("Player 2 Root/PuppetMaster").state);
        Assert.Null(GameObject.Find("GameCamera"));
        Assert.Equal(("1", "0"), (Score(1), Score(2)));
        Host.Wait(0.25f);
        Assert.Null(GameObject.Find("Snowball 1"));
    }

    [Fact]
    public void SnowballsBurstOnTheGroundStickWhenPricklyAndKillBystanders()
    {
        // Balls holds the ball inactive, so the helper activates it and runs one frame before any
        // collision is sent.
        GameObject Ball(string name)
        {
            GameObject ball = Balls[name];
            ball.SetActive(true);
            Engine.Frame(Host.FrameSeconds);
            return ball;
        }

        Fresh.Level("Snowballs Mode_PvP", () => SnowballsScene(false));
        GameObject normal = Ball("Snowball 1");
        // A normal ball that hits the ground deactivates itself; one that hits the bystander's
        // ragdoll kills that puppet.
        Send("Snowball 1", "OnCollisionEnter", new Collision(Fresh.Find<Collider>("Ground")));
        Assert.False(normal.activeSelf);
        normal.SetActive(true);
        Send("Snowball 1", "OnCollisionEnter", new Collision(Fresh.Find<Collider>("Bystander/PuppetMaster/Ragdoll")));
        Assert.Equal(PuppetMaster.State.Dead, Fresh.Find<PuppetMaster>("Bystander/PuppetMaster").state);

        // With the prickly item, a ball hitting the ground turns kinematic and stays put; it is
        // still active at 1.9 s and gone by 2.1 s.
        Fresh.Level("Snowballs Mode_PvP", () => SnowballsScene(false), () => PlayerPrefs.SetInt("Prickly Snowball Snowballs", 1));
        GameObject prickly = Ball("Snowball 2");
        Send("Snowball 2", "OnCollisionEnter", new Collision(Fresh.Find<Collider>("Ground")));
        Assert.True(prickly.GetComponent<Rigidbody>().isKinematic);
        Host.Wait(1.9f);
        Assert.True(prickly.activeSelf);
        Host.Wait(0.2f);
        Assert.False(prickly.activeSelf);

        prickly.SetActive(true);
        // Placed at height 1.25 beside player 1's spine, the prickly ball that hits player 1's
        // hips ends up under a Spine_01 with its collider child disabled. The round goes to player
        // 2, the owner of Snowball 2.
        prickly.transform.position = new Vector3(0, 1.25f, 0.3f);
        Send("Snowball 2", "OnCollisionEnter", new Collision(Fresh.Find<Collider>("Player 1 Root/PuppetMaster/Hips")));
        Assert.Equal("Spine_01", prickly.transform.parent.name);
        Assert.False(prickly.transform.GetChild(0).GetComponent<SphereCollider>().enabled);
        Assert.Equal(("0", "1"), (Score(1), Score(2)));
    }

    [Fact]
    public void SnowballsAiWandersGathersChasesThrowsWithinRangeAndItsDeathGivesPlayer1TheRound()
    {
        Fresh.Level("Snowballs Mode_PvE", () => SnowballsScene(true));
        NavMeshAgent agent = Fresh.Find<NavMeshAgent>("AI");
        // The first wander point lies on the ground inside the AI's x and z bounds.
        Vector3 wander = agent.destination;
        Assert.True(wander.x >= -5 && wander.x <= 5 && wander.z >= 5 && wander.z <= 10 && wander.y == 0);

        Transform camera = GameObject.Find("Main Camera").transform;
        camera.eulerAngles = new Vector3(0, 90, 0);
        Host.Wait(0.2f);
        Assert.True(Vector3.Dot(GameObject.Find("AI").transform.forward, agent.velocity.normalized) > 0.9f, "the AI faces the way its agent walks, whatever the camera's turn");
        camera.eulerAngles = Vector3.zero;
        // Put on its wander point, the AI has gathered a ball within 0.8 s and then chases player
        // 1's hips.
        GameObject.Find("AI").transform.position = wander;
        Host.Wait(0.2f + 0.6f);
        Assert.True(Fresh.Find<MeshRenderer>("AI/Snowball Decorate").enabled);
        Assert.Equal(Fresh.Find<Transform>("Player 1 Root/PuppetMaster/Hips").position, agent.destination);

        Host.Wait(0.2f);
        // At (0, 0, 5) facing 180°, the AI has player 1 straight ahead, 5 away. The ball is still
        // absent at 0.3 s and thrown by 0.6 s.
        GameObject.Find("AI").transform.position = new Vector3(0, 0, 5);
        GameObject.Find("AI").transform.eulerAngles = new Vector3(0, 180, 0);
        Host.Wait(0.3f);
        Assert.Null(GameObject.Find("Snowball 2"));
        Host.Wait(0.3f);
        AssertThrown("AI", "Snowball 2", "Player 1 Root/PuppetMaster/Hips");

        // Player 1's ball is activated by hand; its hit on the AI's hips kills the AI and gives
        // player 1 the round.
        Balls["Snowball 1"].SetActive(true);
        Engine.Frame(Host.FrameSeconds);
        Send("Snowball 1", "OnCollisionEnter", new Collision(Fresh.Find<Collider>("Player 2 Root/PuppetMaster/Hips")));
        Assert.Equal(PuppetMaster.State.Dead, Fresh.Find<PuppetMaster>("Player 2 Root/PuppetMaster").state);
        Assert.Equal(("1", "0"), (Score(1), Score(2)));
    }

    // ---- Trap

    static GameObject TrapFighter(string name, int number, Vector3 position, bool ai)
    {
        // The CharacterController is centred 1 up. Club is the prop template and PropRoot the
        // mount that GetABonus fills. The AI's NavMeshAgent sits on a child object with stopping
        // distance 1.6, and both controllers walk at 0.1.
        GameObject body = Fighter(name, number, position, typeof(CharacterController), typeof(Animator), typeof(AudioSource));
        body.GetComponent<CharacterController>().center = Vector3.up;
        Obj("Club", body.transform, position, typeof(PropTemplate));
        Obj("PropRoot", body.transform, position, typeof(PropRoot));
        if (ai)
        {
            Obj("NavMeshAgent", body.transform, position, typeof(NavMeshAgent)).GetComponent<NavMeshAgent>().stoppingDistance = 1.6f;
            var script = body.AddComponent<TrapModeAIControllerScript>();
            (script._puppetMaster, script._walkSpeed, script._clips) = (PuppetOf(body), 0.1f, Clips);
        }
        else
        {
            var script = body.AddComponent<TrapModePlayerControllerScript>();
            (script._puppetMaster, script._walkSpeed, script._clips) = (PuppetOf(body), 0.1f, Clips);
        }
        return body;
    }

    static void TrapScene(bool withAi)
    {
        // PvP puts player 2 1.5 to the right of player 1, within kick reach; the AI starts at x 5.
        // The platform trigger tagged MovingPlatform is at x -5.
        Common(!withAi);
        Obj("PowerUp");
        TrapFighter("Player 1", 1, Vector3.zero, false);
        TrapFighter(withAi ? "AI" : "Player 2", 2, new Vector3(withAi ? 5 : 1.5f, 0, 0), withAi);
        Tagged("Platform", null, new Vector3(-5, 0, 0), "MovingPlatform").isTrigger = true;
    }

    [Fact]
    public void TrapPlayersWalkOnXAndTheKickPushesTheRivalInReachHarderWithTheClub()
    {
        // Player 1 starts at z 0.5 to show that movement keeps it on the z 0 line. With h 1 and
        // walk speed 0.1, x rises by 0.1 and y falls by 0.2 per physics step, so both are whole
        // step counts: four steps give x 0.4 and y -0.8. Falling never takes fewer steps than
        // moving.
        Fresh.Level("Trap Mode_PvP", () => TrapScene(false), () => PlayerPrefs.SetInt("Club Trap", 1));
        Transform p1 = GameObject.Find("Player 1").transform;
        p1.position = new Vector3(0, 0, 0.5f);
        Axes(1, 0);
        Host.Wait(0.1f);
        float moves = p1.position.x / 0.1f, falls = p1.position.y / -0.2f;
        Assert.True(moves >= 3 && Mathf.Abs(moves - Mathf.Round(moves)) < 1e-3f, "x moves by h x walkSpeed a physics step: " + p1.position);
        Assert.True(falls >= moves && Mathf.Abs(falls - Mathf.Round(falls)) < 1e-3f, "y falls by 0.2 a physics step: " + p1.position);
        Assert.Equal(0, p1.position.z);
        Host.Wait(0.3f);
        // After 0.4 s of right input the body faces 90°, and a "push" trigger has reached the
        // animator by 0.1 s after release.
        Assert.Equal(90, p1.eulerAngles.y, 0);
        Axes(0, 0);
        Host.Wait(0.1f);
        Assert.Contains("push", Fresh.Find<Animator>("Player 1").Triggers);

        // Level with player 2 and 1 to its left, DoKick drives player 2's Spine_01 at (500, 0, 0)
        // and unpins its puppet.
        p1.position = new Vector3(0.5f, GameObject.Find("Player 2").transform.position.y, 0);
        Host.Wait(0.05f);
        Rigidbody spine = Fresh.Find<Rigidbody>("Player 2 Root/PuppetMaster/Hips/Spine_01");
        Send("Player 1", "DoKick");
        Assert.Equal(new Vector3(500, 0, 0), spine.velocity);
        Assert.Equal(BehaviourPuppet.State.Unpinned, Fresh.Find<BehaviourPuppet>("Player 2 Root/Behaviours/Puppet").state);

        TrapModePlayerControllerScript player = p1.GetComponent<TrapModePlayerControllerScript>();
        // The first GetABonus(0) returns false with the club already mounted on PropRoot, and the
        // second returns true. With the club the kick becomes (1500, 200, 0): three times the push
        // plus a lift.
        Assert.False(player.GetABonus(0));
        Assert.NotNull(GameObject.Find("Player 1/Club"));
        Assert.Equal(Fresh.Find<PropTemplate>("Player 1/Club"), Fresh.Find<PropRoot>("Player 1/PropRoot").currentProp);
        Assert.True(player.GetABonus(0));
        Host.Wait(0.05f);
        Send("Player 1", "DoKick");
        Assert.Equal(new Vector3(1500, 200, 0), spine.velocity);
        // Player 2 walks right until it is more than 4 beyond player 1; the next DoKick leaves the
        // spine velocity unchanged, so the kick did not reach.
        Axes(1, 0, "_2");
        Host.Wait(0.8f);
        Axes(0, 0, "_2");
        Host.Wait(0.05f);
        Assert.True(GameObject.Find("Player 2").transform.position.x > p1.position.x + 4);
        Send("Player 1", "DoKick");
        Assert.Equal(new Vector3(1500, 200, 0), spine.velocity);

        Transform platform = GameObject.Find("Platform").transform;
        // Entering the platform trigger carries player 1 with the platform, 1 for 1; leaving
        // detaches it, leaving no parent.
        Send("Player 1", "OnTriggerEnter", platform.GetComponent<Collider>());
        Vector3 before = p1.position;
        platform.position += Vector3.right;
        Assert.Equal(before.x + 1, p1.position.x, 3);
        Send("Player 1", "OnTriggerExit", platform.GetComponent<Collider>());
        Assert.Null(p1.parent);

        // A DeathTrigger kills player 2 and gives the round to player 1.
        Send("Player 2", "OnTriggerEnter", Tagged("Spikes", null, Vector3.zero, "DeathTrigger"));
        Assert.Equal(("1", "0"), (Score(1), Score(2)));
    }

    [Fact]
    public void TrapAiFollowsThePlayerAlongXAndKicksItOnlyWithinReach()
    {
        Fresh.Level("Trap Mode_PvE", () => TrapScene(true));
        // The AI walks from x 5 toward player 1. By 0.52 s it stops between 0.5 and 1.7, near its
        // stopping distance of 1.6, and triggers "push".
        Host.Wait(0.02f);
        Transform ai = GameObject.Find("AI").transform;
        Assert.True(ai.position.x < 5);
        Host.Wait(0.5f);
        Assert.True(ai.position.x <= 1.7f && ai.position.x > 0.5f);
        Assert.Contains("push", Fresh.Find<Animator>("AI").Triggers);

        // With player 1 on its left at the same height, the kick pushes at (-500, 0, 0), away from
        // the AI.
        GameObject.Find("Player 1").transform.position = new Vector3(0, ai.position.y, 0);
        Host.Wait(0.05f);
        Send("AI", "DoKick");
        Assert.Equal(new Vector3(-500, 0, 0), Fresh.Find<Rigidbody>("Player 1 Root/PuppetMaster/Hips/Spine_01").velocity);

        // An AI that stands still, and its rival walks out of reach.
        Fresh.Find<NavMeshAgent>("AI/NavMeshAgent").speed = 0;
        Axes(-1, 0);
        Host.Wait(0.8f);
        Axes(0, 0);
        Host.Wait(0.05f);
        Assert.True(GameObject.Find("Player 1").transform.position.x < ai.position.x - 4);
        // Out of reach, the kick leaves the earlier velocity in place.
        Send("AI", "DoKick");
        Assert.Equal(new Vector3(-500, 0, 0), Fresh.Find<Rigidbody>("Player 1 Root/PuppetMaster/Hips/Spine_01").velocity);
    }

    // ---- Teleport

    static void TeleportScene(bool withAi)
    {
        Common(!withAi);
        // Player 1 is at x 12 and the other fighter at x 9, both floating at 4.
        foreach (var (name, number, x) in new[] { ("Player 1", 1, 12f), (withAi ? "AI" : "Player 2", 2, 9f) })
        {
            GameObject body = Fighter(name, number, new Vector3(x, 0, 0), typeof(Animator), typeof(AudioSource));
            if (withAi && number == 2)
            {
                var ai = body.AddComponent<TeleportModeAIControllerScript>();
                (ai._puppetMaster, ai._floatSpeed, ai._clips) = (PuppetOf(body), 4, Clips);
            }
            else
            {
                var player = body.AddComponent<TeleportModePlayerControllerScript>();
                (player._puppetMaster, player._floatSpeed, player._clips) = (PuppetOf(body), 4, Clips);
            }
        }
    }

    [Fact]
    public void TeleportPlayersFloatKickTeleportAndDieOnce()
    {
        Fresh.Level("Teleport Mode_PvP", () => TeleportScene(false));
        Rigidbody hips = Fresh.Find<Rigidbody>("Player 1 Root/PuppetMaster/Hips");
        PuppetMaster puppet = Fresh.Find<PuppetMaster>("Player 1 Root/PuppetMaster");
        Animator animator = Fresh.Find<Animator>("Player 1");
        var player = Fresh.Find<TeleportModePlayerControllerScript>("Player 1");
        // With h 1 and v 0.5, the hips move at (4, 0, 0), h times float speed 4, and turn about z
        // at 0.25. While floating, the muscle spring is 50 and straightPose is off.
        Axes(1, 0.5f);
        Host.Wait(0.1f);
        Assert.Equal((new Vector3(4, 0, 0), new Vector3(0, 0, 0.25f)), (hips.velocity, hips.angularVelocity));
        Assert.Equal((50f, false), (puppet.muscleSpring, animator.GetBool("straightPose")));

        // Releasing the input starts a kick on the next frame: spring 1000, damper 10,
        // straightPose on. The kick ends within 0.1 s, and by 0.3 s spring 50, damper 0 and
        // straightPose off are back.
        Axes(0, 0);
        Engine.Frame(Host.FrameSeconds);
        Assert.True(player._isKicking);
        Assert.Equal((1000f, 10f, true, false), (puppet.muscleSpring, puppet.muscleDamper, animator.GetBool("straightPose"), animator.GetBool("sitPose")));
        Host.Wait(0.1f);
        Assert.False(player._isKicking);
        Host.Wait(0.2f);
        Assert.Equal((50f, 0f, false), (puppet.muscleSpring, puppet.muscleDamper, animator.GetBool("straightPose")));

        // The left portal puts the fighter at x 16.5 and launches the hips up at 70. The right
        // portal puts it at x 8.5; both exits are at y -117, z -18.
        player.Teleport("PortalTriggerLeft");
        Assert.Equal((new Vector3(16.5f, -117, -18), new Vector3(0, 70, 0)), (player.transform.position, hips.velocity));
        player.Teleport("PortalTriggerRight");
        Assert.Equal(new Vector3(8.5f, -117, -18), player.transform.position);

        // The first death decides the round: player 2 dies first, so player 1 scores and player
        // 2's puppet is Dead. Player 1's later death leaves the score at 1 : 0.
        Send("Player 2", "Death");
        Send("Player 1", "Death");
        Assert.Equal(("1", "0"), (Score(1), Score(2)));
        Assert.Equal(PuppetMaster.State.Dead, Fresh.Find<PuppetMaster>("Player 2 Root/PuppetMaster").state);
    }

    [Fact]
    public void TeleportAiKicksWhenThePlayerIsToItsRightAndWalksOnAfterATeleport()
    {
        Fresh.Level("Teleport Mode_PvE", () => TeleportScene(true));
        // Player 1 at x 12 is to the right of the AI at x 9, so the AI kicks as soon as the level
        // loads. It plays Clips[0], and its spring is 1000 one frame later.
        var ai = Fresh.Find<TeleportModeAIControllerScript>("AI");
        Assert.True(ai._isKicking);
        Assert.Contains(Clips[0], Fresh.Find<AudioSource>("AI").OneShots);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(1000f, Fresh.Find<PuppetMaster>("Player 2 Root/PuppetMaster").muscleSpring);

        Rigidbody hips = Fresh.Find<Rigidbody>("Player 2 Root/PuppetMaster/Hips");
        // After the left portal the hips move at 4 along x, in either direction. Two seconds later
        // they have stopped at or outside the span between the two portal exits, x 8.5 to 16.5.
        hips.position = new Vector3(13, 1, 0);
        ai.Teleport("PortalTriggerLeft");
        Assert.Equal(new Vector3(16.5f, -117, -18), ai.transform.position);
        Host.Wait(0.05f);
        Assert.Equal(4, Mathf.Abs(hips.velocity.x));
        Host.Wait(2);
        Assert.Equal(0, hips.velocity.x);
        Assert.True(hips.position.x >= 16.5f || hips.position.x <= 8.5f);
        // Calling Death directly gives player 1 the round.
        ai.Death();
        Assert.Equal("1", Score(1));
    }

    // ---- Football

    static void FootballScene(bool withAi)
    {
        // The ball starts at (0, 0.5, 6) with its Smoke child off. LGate at x -25 is where the AI
        // carries the ball, stopping 4 short at (-21, 0, 3).
        Common(!withAi);
        GameObject ball = Obj("Soccer Ball", null, new Vector3(0, 0.5f, 6), typeof(Rigidbody), typeof(SphereCollider));
        Obj("Smoke", ball.transform, ball.transform.position, typeof(ParticleSystem)).SetActive(false);
        Obj("LGate", null, new Vector3(-25, 0, 3));
        foreach (var (name, number, position) in new[] { ("Player 1", 1, new Vector3(0, 0, 0)), (withAi ? "AI" : "Player 2", 2, new Vector3(0, 0, 10)) })
        {
            GameObject body = Fighter(name, number, position, typeof(Rigidbody), typeof(Animator), typeof(AudioSource));
            // Each fighter gets a PlayMakerFSM BallTrigger, a Mesh and an inactive Teleport with
            // enter and exit effects under its root. The player walks at 3 and the AI at 2, with
            // kick force 10 for both.
            Obj("BallTrigger", body.transform, position, typeof(PlayMakerFSM));
            Obj("Mesh", body.transform, position, typeof(SkinnedMeshRenderer));
            Transform teleport = Obj("Teleport", body.transform.parent, position).transform;
            Obj("ShadowTeleportEnter", teleport, position, typeof(ParticleSystem));
            Obj("ShadowTeleportExit", teleport, position, typeof(ParticleSystem));
            teleport.gameObject.SetActive(false);
            if (withAi && number == 2)
            {
                body.AddComponent<NavMeshAgent>();
                var ai = body.AddComponent<FootballModePlayerAIController>();
                (ai._puppetMaster, ai._walkSpeed, ai._kickForce, ai._clips) = (PuppetOf(body), 2, 10, Clips);
            }
            else
            {
                var player = body.AddComponent<FootballModePlayerControllerScript>();
                (player._puppetMaster, player._walkSpeed, player._kickForce, player._clips) = (PuppetOf(body), 3, 10, Clips);
            }
        }
    }

    [Fact]
    public void FootballPlayersKickTheBallHeldOrLungeOrTeleportWithoutIt()
    {
        Fresh.Level("Football Mode_PvP", () => FootballScene(false));
        Transform p1 = GameObject.Find("Player 1").transform;
        Rigidbody ball = Fresh.Find<Rigidbody>("Soccer Ball");
        // Right input for 0.5 s gives velocity (3, 0, 0), the walk speed, and a 90° heading.
        Axes(1, 0);
        Host.Wait(0.5f);
        Assert.Equal(new Vector3(3, 0, 0), p1.GetComponent<Rigidbody>().velocity);
        Assert.Equal(90, p1.eulerAngles.y, 0);
        // With the ball held, releasing the input kicks it. The FSM gets "DETACH BALL" then
        // "SEARCH FOR BALL", the ball velocity becomes (forward + 0.3 up) × 10 in place of the (1,
        // 1, 1) set here, and the hold is cleared.
        p1.GetComponent<FootballModePlayerControllerScript>()._isHoldingBall = true;
        ball.velocity = Vector3.one;
        Axes(0, 0);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(new[] { "DETACH BALL", "SEARCH FOR BALL" }, Fresh.Find<PlayMakerFSM>("Player 1/BallTrigger").SentEvents);
        Assert.Equal((p1.forward + p1.up * 0.3f) * 10, ball.velocity);
        Assert.False(p1.GetComponent<FootballModePlayerControllerScript>()._isHoldingBall);

        // Without the ball, a released push makes player 2 lunge: its puppet is unpinned and
        // Spine_02 is driven at forward × 600.
        Axes(0, 1, "_2");
        Host.Wait(0.2f);
        Axes(0, 0, "_2");
        Engine.Frame(Host.FrameSeconds);
        Transform p2 = GameObject.Find("Player 2").transform;
        Assert.Equal(BehaviourPuppet.State.Unpinned, Fresh.Find<BehaviourPuppet>("Player 2 Root/Behaviours/Puppet").state);
        Assert.Equal(p2.forward * 600, Fresh.Find<Rigidbody>("Player 2 Root/PuppetMaster/Hips/Spine_01/Spine_02").velocity);

        // A fighter found at y -3 is back near (0, 1, 0) one frame later.
        p2.position = new Vector3(0, -3, 0);
        Engine.Frame(Host.FrameSeconds);
        Assert.True(Vector3.Distance(new Vector3(0, 1, 0), p2.position) < 0.1f);

        // With Shadow Flux the kick is flatter and faster, (forward + 0.15 up) × 20. A released
        // push without the ball moves the fighter 5 along its heading within 0.15 s.
        Fresh.Level("Football Mode_PvP", () => FootballScene(false), () => PlayerPrefs.SetInt("Shadow Flux Football", 1));
        p1 = GameObject.Find("Player 1").transform;
        ball = Fresh.Find<Rigidbody>("Soccer Ball");
        Axes(0, 1);
        Host.Wait(0.5f);
        p1.GetComponent<FootballModePlayerControllerScript>()._isHoldingBall = true;
        Axes(0, 0);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal((p1.forward + p1.up * 0.15f) * 20, ball.velocity);

        Axes(0, 1);
        Host.Wait(0.1f);
        Axes(0, 0);
        Engine.Frame(Host.FrameSeconds);
        Vector3 from = p1.position;
        Host.Wait(0.15f);
        Assert.Equal(from.z + 5, p1.position.z, 1);

        // A Ground-tagged box 3 ahead and 2 up blocks that move: the fighter shifts less than 0.2.
        Tagged("Cliff", null, p1.position + p1.forward * 3 + Vector3.up * 2, "Ground");
        Axes(0, 1);
        Host.Wait(0.1f);
        Axes(0, 0);
        Engine.Frame(Host.FrameSeconds);
        from = p1.position;
        Host.Wait(0.15f);
        Assert.True(Vector3.Distance(from, p1.position) < 0.2f);
    }

    [Fact]
    public void FootballAiFetchesTheBallCarriesItAndShootsOrLungesAtThePlayer()
    {
        Fresh.Level("Football Mode_PvE", () => FootballScene(true));
        // The AI first heads for the ball, and its body moves at twice the agent's flat velocity.
        Host.Wait(0.1f);
        NavMeshAgent agent = Fresh.Find<NavMeshAgent>("AI");
        Rigidbody body = Fresh.Find<Rigidbody>("AI");
        Assert.Equal(GameObject.Find("Soccer Ball").transform.position, agent.destination);
        Assert.True(Vector3.Distance(new Vector3(agent.velocity.x * 2, 0, agent.velocity.z * 2), body.velocity) < 0.05f);

        var ai = body.GetComponent<FootballModePlayerAIController>();
        // Holding the ball, the AI heads for (-21, 0, 3) and walks. Placed 0.5 from that point, it
        // stops, then turns level toward LGate and kicks the ball at (forward + 0.3 up) × 10.
        ai._isHoldingBall = true;
        Host.Wait(0.1f);
        Assert.Equal(new Vector3(-21, 0, 3), agent.destination);
        Assert.True(Fresh.Find<Animator>("AI").GetFloat("speed") > 0);
        body.transform.position = new Vector3(-21, 0, 3.5f);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(0f, Fresh.Find<Animator>("AI").GetFloat("speed"));
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(0, body.transform.eulerAngles.x);
        // Worked angle for the AI at (-21, 0, 3.5): toGate is (-4, 0, -0.5), and Atan2 gives about
        // -97.1°. Adding 360 gives 262.9°, the 0..360 form that eulerAngles reports.
        Vector3 toGate = new Vector3(-25, 0, 3) - body.transform.position;
        Assert.Equal(Mathf.Atan2(toGate.x, toGate.z) * Mathf.Rad2Deg + 360, body.transform.eulerAngles.y, 1);
        Assert.Equal((body.transform.forward + body.transform.up * 0.3f) * 10, Fresh.Find<Rigidbody>("Soccer Ball").velocity);

        Fresh.Level("Football Mode_PvE", () => FootballScene(true));
        Host.Wait(0.1f);
        body = Fresh.Find<Rigidbody>("AI");
        // Without the ball and 1.5 from player 1, the AI stops and lunges: two frames later its
        // velocity is zero and its puppet unpinned.
        body.transform.position = new Vector3(0, 0, 1.5f);
        Engine.Frame(Host.FrameSeconds);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(new Vector3(0, 0, 0), body.velocity);
        Assert.Equal(BehaviourPuppet.State.Unpinned, Fresh.Find<BehaviourPuppet>("Player 2 Root/Behaviours/Puppet").state);
    }
}
