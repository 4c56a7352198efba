/*
 * Drives Tornado and Sword duels end to end. Each test builds a level through Fresh.Level with one
 * of the scene builders here, sets axes through CnInputManager, and advances time with Host.Wait
 * or Engine.Frame. It fakes physics contacts by sending collision and trigger messages straight to
 * weapons and bodies. The builders wire each fighter's controller and weapon scripts to one
 * PuppetMaster and the shared FighterClips, so assertions can read ragdoll state, IK weights,
 * audio one-shots and the score texts after a hit. Each Fresh.Level call starts a new run, so a
 * second call inside a test starts the next case from a clean score.
 */
using System.Linq;
using CnControls;
using RootMotion.Dynamics;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;
using static Scenes;

/// <summary>Tornado and Sword modes: their fighters, weapons and AI, in scenes built as the engine would.</summary>
public class DuelTests
{
    /// <summary>
    /// Every fighter and drunk bot shares these clips; tests read their names back from
    /// AudioSource.OneShots, as with "Clash" after a weapon meets the wall.
    /// </summary>
    static readonly AudioClip[] FighterClips = { new AudioClip("Hit"), new AudioClip("Clash"), new AudioClip("Weapon Clash") };
    /// <summary>
    /// Reads the score label of player 1 or 2 under ScoreBG; the label holds the kill count as
    /// text, "0" before any kill.
    /// </summary>
    static string Score(int player) => Fresh.Find<Text>("ScoreBG/Player " + player + " Text").text;

    /// <summary>
    /// Stands in for a physics contact: OnTrigger handlers receive the collider itself, while
    /// OnCollision handlers receive a Collision built around it, so one helper serves both kinds.
    /// </summary>
    static void Hit(GameObject target, string message, Collider other) => target.SendMessage(message, message.StartsWith("OnTrigger") ? other : new Collision(other));

    static Collider Solid(string name, Transform parent, Vector3 position, string tag = "Untagged", int layer = 0)
    {
        // Tag and layer default to "Untagged" and 0; callers pass tags such as "CharacterRagdoll
        // 2", "EnvironmentRagdoll" or "DeathTrigger" to set what a contact with this collider
        // means.
        GameObject go = Obj(name, parent, position, typeof(BoxCollider), typeof(Rigidbody));
        go.tag = tag;
        go.layer = layer;
        return go.GetComponent<Collider>();
    }

    /// <summary>A Tornado fighter: body, Character with both IKs and the prop (its weapon), and its PuppetMaster with a ragdoll part.</summary>
    static GameObject TornadoFighter(string name, int number, Vector3 position, bool ai)
    {
        // The body and its PuppetMaster are siblings under this root; AssertDead reaches the
        // PuppetMaster through body.transform.parent, so the nesting must stay this way.
        Transform root = Obj(name + " Root", null, position).transform;
        GameObject body = Obj(name, root, position, typeof(Rigidbody), typeof(AudioSource));
        body.tag = "Character " + number;
        Obj("Character", body.transform, position, typeof(FullBodyBipedIK), typeof(VRIK));
        // The weapon hangs under Character/PropRoot, one unit forward. AI weapons are named "AI
        // Weapon" and player weapons "Weapon N", the names tests look up.
        GameObject weapon = Obj(ai ? "AI Weapon" : "Weapon " + number, Obj("PropRoot", body.transform.Find("Character"), position, typeof(PropRoot)).transform, position + Vector3.forward,
            typeof(PropTemplate), typeof(Rigidbody), typeof(AudioSource), typeof(BoxCollider));
        Obj("BloodFX", weapon.transform, position, typeof(ParticleSystem));
        PuppetMaster puppet = Obj("PuppetMaster", root, position, typeof(PuppetMaster)).GetComponent<PuppetMaster>();
        // One tagged ragdoll part stands for the whole ragdoll; its tag carries the same fighter
        // number as the body tag.
        Solid("Spine", puppet.transform, position, "CharacterRagdoll " + number);
        if (ai)
        {
            body.AddComponent<NavMeshAgent>();
            weapon.AddComponent<TornadoModeAIWeaponScript>()._clips = FighterClips;
            // walkSpeed 2 gives the AI a velocity of (-2,0,0) when it heads from x 5 toward player
            // 1 at x -5. A rotateSpeed of 100 is the value the wall test expects back once the
            // weapon leaves the wall.
            var script = body.AddComponent<TornadoModeAIControllerScript>();
            (script._puppetMaster, script._walkSpeed, script._clips, script._rotateSpeed) = (puppet, 2, FighterClips, 100);
        }
        else
        {
            weapon.AddComponent<WeaponTornadoModeScript>()._clips = FighterClips;
            // walkSpeed 3 with a full Horizontal axis gives (3,0,0). Player 2's Vertical_2 at -0.5
            // gives 3 × -0.5 = -1.5 on z.
            var script = body.AddComponent<TornadoModePlayerControllerScript>();
            (script._puppetMaster, script._walkSpeed, script._clips) = (puppet, 3, FighterClips);
        }
        return body;
    }

    /// <summary>A drunk bystander: its AI body and its PuppetMaster with an "EnvironmentRagdoll" part.</summary>
    static void DrunkBot(string name, Vector3 position)
    {
        // The bot's body is named "AI" under the bot root, so tests reach it by paths such as
        // "DrunkBot Right/AI".
        Transform root = Obj(name, null, position).transform;
        GameObject ai = Obj("AI", root, position, typeof(Rigidbody), typeof(AudioSource), typeof(NavMeshAgent));
        // The drunk-bot test expects this PlayMakerFSM to be disabled once the bot is killed.
        Obj("Character", ai.transform, position, typeof(FullBodyBipedIK), typeof(VRIK), typeof(PlayMakerFSM));
        Obj("PropRoot", ai.transform.Find("Character"), position, typeof(PropRoot));
        var script = ai.AddComponent<TornadoModeAIDrunkControllerScript>();
        PuppetMaster puppet = Obj("PuppetMaster", root, position, typeof(PuppetMaster)).GetComponent<PuppetMaster>();
        // The bystander's single ragdoll part is tagged "EnvironmentRagdoll" instead of
        // "CharacterRagdoll N".
        Solid("Ragdoll", puppet.transform, position, "EnvironmentRagdoll");
        (script._puppetMaster, script._walkSpeed, script._clips) = (puppet, 1, FighterClips);
    }

    /// <summary>
    /// Places two fighters 10 apart on x, a wall at z 20 on layer 9 for clash tests, and two drunk
    /// bots far off near (80, 93). withAi swaps player 2 for the AI fighter and is passed inverted
    /// to Level.
    /// </summary>
    static void TornadoScene(bool withAi)
    {
        Level(!withAi);
        // Tests expect GameCamera to be destroyed once a kill ends a round, and to remain after a
        // parry.
        Obj("GameCamera");
        Obj("Wall", null, new Vector3(0, 0, 20), typeof(BoxCollider)).layer = 9;
        TornadoFighter("Player 1", 1, new Vector3(-5, 0, 0), false);
        TornadoFighter(withAi ? "AI" : "Player 2", 2, new Vector3(5, 0, 0), withAi);
        DrunkBot("DrunkBot Right", new Vector3(80, 0, 93));
        DrunkBot("DrunkBot Left", new Vector3(78, 0, 92));
    }

    /// <summary>
    /// fighter is a body name such as "Player 2" or "AI". A full death means the PuppetMaster is
    /// Dead, FullBodyBipedIK is off, VRIK weight is 0 and the prop has been released.
    /// </summary>
    static void AssertDead(string fighter)
    {
        GameObject body = GameObject.Find(fighter);
        Assert.Equal(PuppetMaster.State.Dead, body.transform.parent.Find("PuppetMaster").GetComponent<PuppetMaster>().state);
        Assert.False(body.transform.Find("Character").GetComponent<FullBodyBipedIK>().enabled);
        Assert.Equal(0, body.transform.Find("Character").GetComponent<VRIK>().solver.IKPositionWeight);
        Assert.Null(body.GetComponentInChildren<PropRoot>().currentProp);
    }

    [Fact]
    public void TornadoPlayersMoveSpinClashAndTheFirstKillWinsTheRound()
    {
        Fresh.Level("Tornado Mode_PvP", () => TornadoScene(false));
        // Player 1 steers with Horizontal and player 2 with the "_2" axes. After 0.1 s, player 1
        // moves at 3 on x while spinning about y.
        CnInputManager.SetAxis("Horizontal", 1);
        CnInputManager.SetAxis("Vertical_2", -0.5f);
        Host.Wait(0.1f);
        Rigidbody p1 = Fresh.Find<Rigidbody>("Player 1"), p2 = Fresh.Find<Rigidbody>("Player 2");
        Assert.Equal((new Vector3(3, 0, 0), new Vector3(0, 6, 0)), (p1.velocity, p1.angularVelocity));
        Assert.Equal(new Vector3(0, 0, -1.5f), p2.velocity);

        GameObject weapon1 = GameObject.Find("Weapon 1");
        // A weapon touching the wall stops its body's spin and plays the "Clash" clip.
        Hit(weapon1, "OnCollisionEnter", Fresh.Find<Collider>("Wall"));
        Host.Wait(0.1f);
        Assert.Equal(Vector3.zero, p1.angularVelocity);
        Assert.Equal("Clash", weapon1.GetComponent<AudioSource>().OneShots.Last().name);
        // Ending a contact restores the spin; this exit names Weapon 2 even though the contact
        // began on the wall.
        Hit(weapon1, "OnCollisionExit", Fresh.Find<Collider>("Weapon 2"));
        Host.Wait(0.1f);
        Assert.Equal(new Vector3(0, 6, 0), p1.angularVelocity);

        Collider ragdoll2 = Fresh.Find<Collider>("Player 2 Root/PuppetMaster/Spine");
        // Weapon 1 striking player 2's ragdoll decides the round: player 2 dies, its weapon script
        // turns off, GameCamera is destroyed and player 1 scores.
        Hit(weapon1, "OnCollisionEnter", ragdoll2);
        AssertDead("Player 2");
        Assert.False(Fresh.Find<WeaponTornadoModeScript>("Weapon 2").enabled);
        Assert.Null(GameObject.Find("GameCamera"));
        Assert.Equal("1", Score(1));
        // Once the round is decided, a second strike and player 1 falling into a DeathTrigger
        // change neither score.
        Hit(weapon1, "OnCollisionEnter", ragdoll2);
        Hit(GameObject.Find("Player 1"), "OnTriggerEnter", Solid("Water", null, Vector3.zero, "DeathTrigger"));
        Assert.Equal(("1", "0"), (Score(1), Score(2)));

        // In a new run, the DeathTrigger alone gives the point to player 2.
        Fresh.Level("Tornado Mode_PvP", () => TornadoScene(false));
        Hit(GameObject.Find("Player 1"), "OnTriggerEnter", Solid("Water", null, Vector3.zero, "DeathTrigger"));
        Assert.Equal(("0", "1"), (Score(1), Score(2)));
    }

    [Fact]
    public void TornadoAiChasesThePlayerAndEitherWeaponKillsTheOther()
    {
        Fresh.Level("Tornado Mode_PvE", () => TornadoScene(true));
        // After 0.1 s, the AI's agent targets player 1's position and the body moves toward it at
        // walkSpeed 2.
        Host.Wait(0.1f);
        NavMeshAgent agent = Fresh.Find<NavMeshAgent>("AI");
        Assert.Equal(GameObject.Find("Player 1").transform.position, agent.destination);
        Assert.Equal(new Vector3(-2, 0, 0), Fresh.Find<Rigidbody>("AI").velocity);

        // The AI's weapon on player 1's ragdoll kills player 1 and scores for player 2.
        Hit(GameObject.Find("AI Weapon"), "OnCollisionEnter", Fresh.Find<Collider>("Player 1 Root/PuppetMaster/Spine"));
        AssertDead("Player 1");
        Assert.Equal(("0", "1"), (Score(1), Score(2)));

        Fresh.Level("Tornado Mode_PvE", () => TornadoScene(true));
        TornadoModeAIControllerScript ai = Fresh.Find<TornadoModeAIControllerScript>("AI");
        // Wall contact drops the AI's _rotateSpeed to 0, and the exit restores the 100 set in
        // TornadoFighter.
        Hit(GameObject.Find("AI Weapon"), "OnCollisionEnter", Fresh.Find<Collider>("Wall"));
        Assert.Equal(0, ai._rotateSpeed);
        Hit(GameObject.Find("AI Weapon"), "OnCollisionExit", Fresh.Find<Collider>("Wall"));
        Assert.Equal(100, ai._rotateSpeed);
        Hit(GameObject.Find("Weapon 1"), "OnCollisionEnter", Fresh.Find<Collider>("AI Root/PuppetMaster/Spine"));
        AssertDead("AI");
        Assert.Equal(("1", "0"), (Score(1), Score(2)));
    }

    [Fact]
    public void TornadoDrunkBotsWanderAndAreKilledOnce()
    {
        // The setup runs before the scene starts, so the "Drunk Viking Tornado" pref is already 1
        // when the scene's scripts begin.
        Fresh.Level("Tornado Mode_PvE", () => TornadoScene(true), () => PlayerPrefs.SetInt("Drunk Viking Tornado", 1));
        Host.Wait(0.1f);
        NavMeshAgent agent = Fresh.Find<NavMeshAgent>("DrunkBot Right/AI");
        Vector3 first = agent.destination;
        // The first wander target is a whole-number point with x in 75..85 and z in 91..95, around
        // the bot placed at (80, 0, 93). Fresh.Run seeds Random with 7, so the same draw repeats
        // on every run.
        Assert.True(first.x >= 75 && first.x <= 85 && first.z >= 91 && first.z <= 95 && first.x == Mathf.Round(first.x) && first.z == Mathf.Round(first.z));
        Assert.Equal(new Vector3(0, 6, 0), Fresh.Find<Rigidbody>("DrunkBot Right/AI").angularVelocity);
        // The target is still the same 3.8 s after start, but has changed by 7.2 s.
        Host.Wait(3.7f);
        Assert.Equal(first, agent.destination);
        Host.Wait(3.4f);
        Assert.NotEqual(first, agent.destination);

        PuppetMaster puppet = Fresh.Find<PuppetMaster>("DrunkBot Right/PuppetMaster");
        Rigidbody ragdoll = Fresh.Find<Rigidbody>("DrunkBot Right/PuppetMaster/Ragdoll");
        // With the weapon moving at (0,0,2), the hit should leave the ragdoll flying at (0,0,50),
        // the puppet Dead with pinWeight 0, and the bot's FSM and VRIK switched off.
        Fresh.Find<Rigidbody>("Weapon 1").velocity = new Vector3(0, 0, 2);
        Hit(GameObject.Find("Weapon 1"), "OnCollisionEnter", ragdoll.GetComponent<Collider>());
        Assert.Equal((PuppetMaster.State.Dead, 0f), (puppet.state, puppet.pinWeight));
        Assert.Equal(new Vector3(0, 0, 50), ragdoll.velocity);
        Assert.False(Fresh.Find<PlayMakerFSM>("DrunkBot Right/AI/Character").enabled);
        Assert.Equal(0, Fresh.Find<VRIK>("DrunkBot Right/AI/Character").solver.IKPositionWeight);
        // muscleDamper is zeroed by hand before a second hit on the dead bot. That hit must leave
        // the damper at 0 and must not play BloodFX again, so the bot is killed only once.
        puppet.muscleDamper = 0;
        Hit(GameObject.Find("Weapon 1"), "OnCollisionEnter", ragdoll.GetComponent<Collider>());
        Assert.Equal((0f, 1), (puppet.muscleDamper, Fresh.Find<ParticleSystem>("Weapon 1/BloodFX").PlayCount));
    }

    /// <summary>A Sword fighter: body, eye anchor with hands holding the blade (layer 11), its trigger and its bones.</summary>
    static GameObject SwordFighter(string name, int number, Vector3 position, bool ai)
    {
        // Same layout as the Tornado fighter: the body and the PuppetMaster are siblings under
        // "<name> Root".
        Transform root = Obj(name + " Root", null, position).transform;
        GameObject body = Obj(name, root, position, typeof(Rigidbody), typeof(AudioSource), typeof(BoxCollider));
        body.tag = "Character " + number;
        // Hands hang under CenterEyeAnchor one unit up. Stab tests read Hands.localPosition, which
        // is zero at rest.
        Transform hands = Obj("Hands", Obj("CenterEyeAnchor", body.transform, position + Vector3.up).transform, position + Vector3.up).transform;
        GameObject weapon = Obj("Weapon " + number, hands, position + Vector3.up, typeof(AudioSource), typeof(Rigidbody), typeof(BoxCollider));
        // The held weapon is a kinematic trigger. A kill drops the loser's weapon to the scene
        // root with isKinematic off.
        weapon.GetComponent<Rigidbody>().isKinematic = true;
        weapon.GetComponent<Collider>().isTrigger = true;
        Obj("BloodFX", weapon.transform, position, typeof(ParticleSystem));
        // This layer-11 blade child is the collider a parry hits ("Weapon 2/Sword"). It sits one
        // unit forward at height 1.4.
        Solid("Sword", weapon.transform, position + new Vector3(0, 1.4f, 1), "Untagged", 11).isTrigger = true;
        // A blade entering this body trigger, tagged "CharacterTrigger N", is what kills the
        // fighter.
        Solid("Trigger", body.transform, position + Vector3.up, "CharacterTrigger " + number).isTrigger = true;
        Transform bone = Obj("Root", Obj("Character", body.transform, position).transform, position).transform;
        float y = 0.9f;
        // Bones stack upward from 0.9 in steps of 0.25: Hips 0.9, Spine_01 1.15, Spine_02 1.4,
        // Spine_03 1.65, Head 1.9. Spine_02 matches the blade's height of 1.4 and is where the
        // kill test expects the winning weapon to end up.
        foreach (string b in new[] { "Hips", "Spine_01", "Spine_02", "Spine_03", "Head" }) { bone = Obj(b, bone, position + new Vector3(0, y, 0)).transform; y += 0.25f; }
        PuppetMaster puppet = Obj("PuppetMaster", root, position, typeof(PuppetMaster)).GetComponent<PuppetMaster>();
        if (ai)
        {
            weapon.AddComponent<KnifeModeAIWeaponScript>()._clips = FighterClips;
            // walkSpeed 2 gives (-1,0,-1).normalized × 2 when the AI walks from (4,0,4) toward
            // player 1 at the origin.
            var script = body.AddComponent<KnifeModeAIControllerScript>();
            (script._puppetMaster, script._walkSpeed, script._clips) = (puppet, 2, FighterClips);
        }
        else
        {
            // The controller also holds this weapon script through _weaponScript; the stab test
            // reads its _canKill flag.
            var weaponScript = weapon.AddComponent<WeaponKnifeModeScriptUpd>();
            weaponScript._clips = FighterClips;
            var script = body.AddComponent<KnifeModePlayerControllerScriptUpd>();
            (script._puppetMaster, script._walkSpeed, script._clips, script._weaponScript) = (puppet, 3, FighterClips, weaponScript);
        }
        return body;
    }

    /// <summary>
    /// The rival stands at (4,0,4), diagonal from player 1 at the origin, so facing it means a yaw
    /// of 45°.
    /// </summary>
    static void SwordScene(bool withAi)
    {
        Level(!withAi);
        Obj("GameCamera");
        SwordFighter("Player 1", 1, new Vector3(0, 0, 0), false);
        SwordFighter(withAi ? "AI" : "Player 2", 2, new Vector3(4, 0, 4), withAi);
    }

    [Fact]
    public void SwordPlayersFaceEachOtherStabAndTheBladeInTheRivalWinsTheRound()
    {
        Fresh.Level("Sword Mode_PvP", () => SwordScene(false));
        Transform p1 = GameObject.Find("Player 1").transform, hands = GameObject.Find("Player 1/CenterEyeAnchor/Hands").transform;
        // Turning input makes player 1 face its rival; the expected yaw is atan2(4, 4) = 45°.
        CnInputManager.SetAxis("Horizontal", 1);
        Host.Wait(0.1f);
        Vector3 toRival = GameObject.Find("Player 2").transform.position - p1.position;
        Assert.Equal(new Vector3(0, Mathf.Atan2(toRival.x, toRival.z) * Mathf.Rad2Deg, 0), p1.eulerAngles);

        CnInputManager.SetAxis("Horizontal", 0);
        Host.Wait(0.3f);
        // Pushing Vertical leaves the body still while the hands start a stab.
        CnInputManager.SetAxis("Vertical", 1);
        Host.Wait(0.1f);
        Assert.Equal(Vector3.zero, p1.GetComponent<Rigidbody>().velocity);
        CnInputManager.SetAxis("Vertical", 0);
        // Four frames later, the hands are at (0,-0.6,0.2) and pitched 140° on x. One frame after
        // that, _canKill is still false, so a blade entering player 2's trigger leaves player 2
        // alive.
        for (int frame = 0; frame < 4; frame++) Engine.Frame(Host.FrameSeconds);
        Assert.Equal(new Vector3(0, -0.6f, 0.2f), hands.localPosition);
        Assert.True(Quaternion.Angle(Quaternion.Euler(140, 0, 0), hands.localRotation) < 0.01f);
        Engine.Frame(Host.FrameSeconds);
        Assert.False(GameObject.Find("Weapon 1").GetComponent<WeaponKnifeModeScriptUpd>()._canKill);
        Hit(GameObject.Find("Weapon 1"), "OnTriggerEnter", Fresh.Find<Collider>("Player 2/Trigger"));
        Assert.Equal(PuppetMaster.State.Alive, Fresh.Find<PuppetMaster>("Player 2 Root/PuppetMaster").state);
        // After 1.5 s the hands are back at rest and the weapon can kill again.
        Host.Wait(1.5f);
        Assert.Equal(Vector3.zero, hands.localPosition);
        Assert.True(GameObject.Find("Weapon 1").GetComponent<WeaponKnifeModeScriptUpd>()._canKill);

        GameObject weapon1 = GameObject.Find("Weapon 1");
        // A ready blade in the rival's trigger ends the round: Weapon 1 is reparented to Spine_02,
        // Weapon 2 falls free and non-kinematic, player 2 dies, GameCamera is destroyed and player
        // 1 scores.
        Hit(weapon1, "OnTriggerEnter", Fresh.Find<Collider>("Player 2/Trigger"));
        Assert.Equal("Spine_02", weapon1.transform.parent.name);
        Assert.Null(GameObject.Find("Weapon 2").transform.parent);
        Assert.False(Fresh.Find<Rigidbody>("Weapon 2").isKinematic);
        Assert.Equal(PuppetMaster.State.Dead, Fresh.Find<PuppetMaster>("Player 2 Root/PuppetMaster").state);
        Assert.Null(GameObject.Find("GameCamera"));
        Assert.Equal(("1", "0"), (Score(1), Score(2)));
    }

    [Fact]
    public void SwordBladesMeetingParryBothStabs()
    {
        Fresh.Level("Sword Mode_PvP", () => SwordScene(false));
        // Both players turn toward each other, then release the axes and wait 0.2 s before the
        // blades meet.
        foreach (string axis in new[] { "Horizontal", "Horizontal_2" }) CnInputManager.SetAxis(axis, 1);
        Host.Wait(0.1f);
        foreach (string axis in new[] { "Horizontal", "Horizontal_2" }) CnInputManager.SetAxis(axis, 0);
        Host.Wait(0.2f);
        // Blade-on-blade contact parries both stabs: player 1's hands are at rest 0.7 s later, and
        // player 2's only after a further 0.9 s. Nobody dies and the score stays 0–0.
        Hit(GameObject.Find("Weapon 1"), "OnTriggerEnter", Fresh.Find<Collider>("Weapon 2/Sword"));
        Host.Wait(0.7f);
        Assert.Equal(Vector3.zero, GameObject.Find("Player 1/CenterEyeAnchor/Hands").transform.localPosition);
        Assert.NotEqual(Vector3.zero, GameObject.Find("Player 2/CenterEyeAnchor/Hands").transform.localPosition);
        Host.Wait(0.9f);
        Assert.Equal(Vector3.zero, GameObject.Find("Player 2/CenterEyeAnchor/Hands").transform.localPosition);
        Assert.Equal(PuppetMaster.State.Alive, Fresh.Find<PuppetMaster>("Player 2 Root/PuppetMaster").state);
        Assert.NotNull(GameObject.Find("GameCamera"));
        Assert.Equal(("0", "0"), (Score(1), Score(2)));
    }

    [Fact]
    public void SwordAiWalksAtThePlayerStabsNearItAndEitherBladeKills()
    {
        Fresh.Level("Sword Mode_PvE", () => SwordScene(true));
        // The AI's blade in player 1's trigger kills at once and scores for player 2.
        Hit(GameObject.Find("Weapon 2"), "OnTriggerEnter", Fresh.Find<Collider>("Player 1/Trigger"));
        Assert.Equal(PuppetMaster.State.Dead, Fresh.Find<PuppetMaster>("Player 1 Root/PuppetMaster").state);
        Assert.Equal(("0", "1"), (Score(1), Score(2)));

        Fresh.Level("Sword Mode_PvE", () => SwordScene(true));
        Host.Wait(0.1f);
        Assert.Equal(new Vector3(-1, 0, -1).normalized * 2, Fresh.Find<Rigidbody>("AI").velocity);
        // Player 1's body entering the AI's own trigger starts the hit exchange. From 0.15 s on,
        // for 22 frames, the AI moves slower than 1, and at the end its hands are out in a stab.
        Hit(GameObject.Find("AI"), "OnTriggerEnter", Fresh.Find<Collider>("Player 1"));
        Host.Wait(0.15f);
        for (int frame = 0; frame < 22; frame++)
        {
            Engine.Frame(Host.FrameSeconds);
            Assert.True(Fresh.Find<Rigidbody>("AI").velocity.magnitude < 1, "the hit exchange holds the AI: " + Fresh.Find<Rigidbody>("AI").velocity);
        }
        Assert.NotEqual(Vector3.zero, GameObject.Find("AI/CenterEyeAnchor/Hands").transform.localPosition);

        // Player 1's blade in the AI's trigger kills the AI, drops Weapon 2 to the scene root and
        // scores for player 1.
        Hit(GameObject.Find("Weapon 1"), "OnTriggerEnter", Fresh.Find<Collider>("AI/Trigger"));
        Assert.Equal(PuppetMaster.State.Dead, Fresh.Find<PuppetMaster>("AI Root/PuppetMaster").state);
        Assert.Null(GameObject.Find("Weapon 2").transform.parent);
        Assert.Equal(("1", "0"), (Score(1), Score(2)));
    }
}
