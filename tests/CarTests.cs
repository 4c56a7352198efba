/*
 * Builds CarWars and Traffic scenes object by object on the stub engine and drives them with axis
 * input, sent collision and trigger messages, faked particle hits and timed frames. The tests then
 * check the scripts' health, WheelDrive values, effects, scores and positions. The Car helper
 * gives each car the child names its script looks up. CarWarsScene and TrafficScene add the cars,
 * police, bonuses and effects around them. Each test starts from Fresh.Level with a scene builder,
 * and objects a test wires into a script, such as path points or road blocks, are made inside that
 * builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CnControls;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;
using static Scenes;

/// <summary>CarWars and Traffic modes: cars, damage, bonuses, rockets, AI, police and traffic, in scenes built as the engine would.</summary>
public class CarTests
{
    static readonly AudioClip[] Clips = { new AudioClip("Hit"), new AudioClip("Splash"), new AudioClip("Explosion"), new AudioClip("Bonus"), new AudioClip("Rocket") };
    static readonly Material Paint = new Material("Paint");
    /// <summary>
    /// Scores are compared as label text, so the expected values are strings such as "0" and "1".
    /// </summary>
    static string Score(int player) => Fresh.Find<Text>("ScoreBG/Player " + player + " Text").text;
    /// <summary>
    /// A postfix of "_2" addresses player 2's axes. The tests reset player 1 to (0, 0) before
    /// moving player 2, so a set axis is treated as held until it is set again.
    /// </summary>
    static void Axes(float h, float v, string postfix = "") { CnInputManager.SetAxis("Horizontal" + postfix, h); CnInputManager.SetAxis("Vertical" + postfix, v); }
    /// <summary>
    /// The single contact point sits at the other collider's position.
    /// </summary>
    static Collision Hit(Collider other) => new Collision(other, new ContactPoint { point = other.transform.position });

    /// <summary>A car: body with Rigidbody and WheelDrive, its effects, CarChasse, Weapon and four wheels (the front two ahead of its centre).</summary>
    static GameObject Car(string name, string tag, Vector3 position, Type script)
    {
        // The body carries the Rigidbody, AudioSource and WheelDrive that the scripts and the
        // Drive helper read.
        GameObject car = Obj(name, null, position, typeof(Rigidbody), typeof(AudioSource), typeof(WheelDrive));
        car.tag = tag;
        (car.GetComponent<WheelDrive>().maxAngle, car.GetComponent<WheelDrive>().maxTorque, car.GetComponent<WheelDrive>().brakeTorque) = (30, 300, 3000);
        // These effects are looked up by child name; the tests check SparkleFX and FX_Smoke on
        // hits, WaterFX on drowning and ExplosionFX on death.
        foreach (string fx in new[] { "SparkleFX", "FX_Smoke", "WaterFX", "ExplosionFX" }) Obj(fx, car.transform, position, typeof(ParticleSystem));
        // The chasse's BoxCollider is what collisions and rockets name as the other car.
        GameObject chasse = Obj("CarChasse", car.transform, position, typeof(MeshRenderer), typeof(BoxCollider));
        chasse.GetComponent<MeshRenderer>().sharedMaterial = Paint;
        // The Weapon child is expected to be removed once a rocket is fired.
        Obj("Weapon", car.transform, position);
        // The front pair sits 1.5 ahead of the centre; the tests expect only Wheel FL to steer and
        // the rear wheels to get motor and brake torque.
        foreach (var (wheel, z) in new[] { ("Wheel FL", 1.5f), ("Wheel FR", 1.5f), ("Wheel RL", -1.5f), ("Wheel RR", -1.5f) })
            Obj(wheel, car.transform, position + new Vector3(0, 0, z), typeof(WheelCollider));
        // Only non-player scripts get an AI child. Its stopping distance of 3 is why an AI car 2
        // units from its target is expected to brake instead of drive.
        if (script != typeof(CarWarsModePlayerControllerScript) && script != typeof(TrafficModePlayerControllerScript)) Obj("AI", car.transform, position, typeof(NavMeshAgent)).GetComponent<NavMeshAgent>().stoppingDistance = 3;
        // The script is added last, once every child it may look up exists.
        var behaviour = (MonoBehaviour)car.AddComponent(script);
        // GetField returns null when the script has no public _clips field, and ?. then skips the
        // assignment.
        behaviour.GetType().GetField("_clips")?.SetValue(behaviour, Clips);
        return car;
    }

    static void CarWarsScene(bool withAi)
    {
        // GameObject.Find("Canvas") below relies on Level having made a Canvas.
        Level(!withAi);
        Obj("GameCamera");
        Ui("Player_1 Healthbar", GameObject.Find("Canvas").transform, typeof(Image));
        Ui("Player_2 Healthbar", GameObject.Find("Canvas").transform, typeof(Image));
        Obj("RepairEffect", null, default, typeof(ParticleSystem));
        Obj("BoxGloveBonus", null, default, typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = Paint;
        Obj("RocketTrailEffect", null, default, typeof(ParticleSystem), typeof(AudioSource), typeof(RocketScript));
        Obj("Explosion_FX", null, default, typeof(ParticleSystem));
        // The PvE test with the police preference expects this Traffic object to be gone.
        Obj("Traffic");
        Car("Player 1", "Character 1", Vector3.zero, typeof(CarWarsModePlayerControllerScript));
        // The second car stands 10 ahead on z and is tagged "Character 2" whether a player or the
        // AI drives it.
        Car(withAi ? "AI Car" : "Player 2", "Character 2", new Vector3(0, 0, 10), withAi ? typeof(CarWarsModeAIControllerScript) : typeof(CarWarsModePlayerControllerScript));
        foreach (int n in new[] { 1, 2 })
        {
            // The police cars start at x 20 and x 40, and the test expects one dropped below the
            // road to be put back at (40, 0, 0). _playerEnemy is 1 or 2; police 1 is expected to
            // chase Player 1 and police 2 the AI Car.
            GameObject police = Car("PoliceCar " + n, "Untagged", new Vector3(20 * n, 0, 0), typeof(CarWarsModePoliceCarAIControllerScript));
            police.GetComponent<CarWarsModePoliceCarAIControllerScript>()._playerEnemy = n;
            Obj("Flasher 1", police.transform, police.transform.position, typeof(Light));
            Obj("Flasher 2", police.transform, police.transform.position, typeof(Light));
        }
        // The rock and wall lie behind the start. A hit at the same speed is expected to cost
        // health on Rock but not on WallCollider.
        Obj("Rock", null, new Vector3(0, 0, -5), typeof(BoxCollider));
        Obj("WallCollider", null, new Vector3(0, 0, -6), typeof(BoxCollider));
    }

    static (float torque, float angle, float brake) Drive(string car)
    {
        WheelDrive drive = Fresh.Find<WheelDrive>(car);
        // The third value is handBrake, which the callers name brake.
        return (drive.torque, drive.angle, drive.handBrake);
    }

    /// <summary>A car tipped on its side far from the world's origin is turned about its own right axis.</summary>
    static void AssertRighted(string name)
    {
        Rigidbody car = Fresh.Find<Rigidbody>(name);
        (car.position, car.rotation, car.angularVelocity) = (new Vector3(40, 0, 40), Quaternion.Euler(0, 0, 90), Vector3.zero);
        Engine.Frame(0.02f);
        // A dot product above 0.999 between unit vectors puts the spin axis within about 2.6
        // degrees of the car's right axis.
        Assert.True(Vector3.Dot(car.transform.right, car.angularVelocity.normalized) > 0.999f, name + " spins about " + car.angularVelocity);
    }

    [Fact]
    public void EachPlayersStickSetsItsWheelDriveWhichTurnsTheWheelsAndATippedCarIsPushedBack()
    {
        Fresh.Level("CarWars Mode_PvP", () => CarWarsScene(false));
        Axes(0, 1);
        Engine.Frame(Host.FrameSeconds);
        // Torque is read as the stick value, 1 for full forward, not as newton metres.
        Assert.Equal((1f, 0f, 0f), Drive("Player 1"));
        Axes(1, 0);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal((0f, 30f, 0f), Drive("Player 1"));
        Axes(-0.6f, 0.8f);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(0.8f, Drive("Player 1").torque, 4);
        // A horizontal of -0.6 is expected to give -0.2 of maxAngle, that is -6 degrees, not the
        // -18 that -0.6 × 30 would give.
        Assert.Equal(-0.2f * 30, Drive("Player 1").angle, 3);
        // The 0.02 s frame carries the WheelDrive values onto the wheel colliders.
        Engine.Frame(0.02f);
        Assert.Equal(-6f, Fresh.Find<WheelCollider>("Player 1/Wheel FL").steerAngle, 3);
        // 0.8 × maxTorque 300 = 240 on a rear wheel, with no brake while driving.
        Assert.Equal((240f, 0f), (Fresh.Find<WheelCollider>("Player 1/Wheel RR").motorTorque, Fresh.Find<WheelCollider>("Player 1/Wheel RL").brakeTorque));
        Assert.Equal(0, Fresh.Find<WheelCollider>("Player 1/Wheel RL").steerAngle);
        Axes(0, -1);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(-1f, Drive("Player 1").torque, 4);
        Axes(0, 0);
        Axes(0, 1, "_2");
        Engine.Frame(Host.FrameSeconds);
        // With no input, player 1 holds the hand brake at brakeTorque 3000, while player 2's "_2"
        // axes drive only player 2.
        Assert.Equal(((0f, 0f, 3000f), (1f, 0f, 0f)), (Drive("Player 1"), Drive("Player 2")));

        AssertRighted("Player 1");
        Rigidbody car = Fresh.Find<Rigidbody>("Player 1");
        car.transform.rotation = Quaternion.identity;
        car.angularVelocity = new Vector3(0, 0, 8);
        Engine.Frame(0.02f);
        // A roll spin of 8 about z is expected to leave 2 after one 0.02 s frame.
        Assert.Equal(new Vector3(0, 0, 2), car.angularVelocity);
    }

    [Fact]
    public void HitsFromFasterCarsAndWallsCostHealthUntilTheCarExplodesAndLosesTheRound()
    {
        Fresh.Level("CarWars Mode_PvP", () => CarWarsScene(false));
        GameObject p1 = GameObject.Find("Player 1");
        Rigidbody other = Fresh.Find<Rigidbody>("Player 2");
        Collider chasse = Fresh.Find<Collider>("Player 2/CarChasse");
        Image bar = Fresh.Find<Image>("Player_1 Healthbar");
        var script = p1.GetComponent<CarWarsModePlayerControllerScript>();

        // The other car closing at 4 costs nothing, though it still throws sparks.
        other.velocity = new Vector3(0, 0, -4);
        p1.SendMessage("OnCollisionEnter", Hit(chasse));
        Assert.Equal(50, script._health);
        Assert.True(Fresh.Find<ParticleSystem>("Player 1/SparkleFX").isPlaying);

        other.velocity = new Vector3(0, 0, -20);
        p1.SendMessage("OnCollisionEnter", Hit(chasse));
        // The bar shows 30 out of a full 50 as 0.6.
        Assert.Equal((30f, 0.6f), (script._health, bar.fillAmount));
        Host.Wait(0.3f);
        // After 0.3 s the bar is red; by 0.7 s it is white again.
        Assert.True(bar.color.g < 0.1f, "the bar flashes red");
        Host.Wait(0.4f);
        Assert.Equal(Color.white, bar.color);
        // No smoke yet at 30 health.
        Assert.False(Fresh.Find<ParticleSystem>("Player 1/FX_Smoke").isPlaying);

        other.velocity = new Vector3(0, 0, -14);
        p1.SendMessage("OnCollisionEnter", Hit(chasse));
        // The losses at closing speeds 20 and 14 equal those speeds, and smoke starts at 16
        // health.
        Assert.Equal(16, script._health, 3);
        Assert.True(Fresh.Find<ParticleSystem>("Player 1/FX_Smoke").isPlaying);

        p1.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 12);
        other.velocity = Vector3.zero;
        // Driving into the wall at 12 costs nothing, while the rock costs 6, half the car's own
        // speed of 12.
        p1.SendMessage("OnCollisionEnter", Hit(Fresh.Find<Collider>("WallCollider")));
        Assert.Equal(16, script._health, 3);
        p1.SendMessage("OnCollisionEnter", Hit(Fresh.Find<Collider>("Rock")));
        Assert.Equal(10, script._health, 3);

        p1.GetComponent<Rigidbody>().velocity = Vector3.zero;
        // A closing speed of 80 exceeds any health left, so the car is destroyed and player 2
        // scores.
        other.velocity = new Vector3(0, 0, -80);
        p1.SendMessage("OnCollisionEnter", Hit(chasse));
        Assert.True(script._health <= 0);
        Assert.True(Fresh.Find<ParticleSystem>("Player 1/ExplosionFX").isPlaying);
        Assert.Equal(Color.black, Fresh.Find<MeshRenderer>("Player 1/CarChasse").sharedMaterial.color);
        Assert.Equal(Color.white, Paint.color);
        Assert.Null(GameObject.Find("GameCamera"));
        Assert.Equal(("0", "1"), (Score(1), Score(2)));

        // Once dead, the car takes no more damage and no longer responds to the stick.
        float health = script._health;
        p1.SendMessage("OnCollisionEnter", Hit(chasse));
        Axes(0, 1);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal((health, 0f), (script._health, Drive("Player 1").torque));

        Fresh.Level("CarWars Mode_PvP", () => CarWarsScene(false));
        GameObject p2 = GameObject.Find("Player 2");
        // The car stands at height 1 before it falls into the lake.
        p2.transform.position = new Vector3(3, 1, 10);
        Obj("Lake", null, default, typeof(BoxCollider)).tag = "DeathTrigger";
        ParticleSystem splash = Fresh.Find<ParticleSystem>("Player 2/WaterFX");
        p2.SendMessage("OnTriggerEnter", Fresh.Find<Collider>("Lake"));
        Assert.Equal(0, p2.GetComponent<CarWarsModePlayerControllerScript>()._health);
        // The splash is detached from the car and placed 5 below it, at y -4.
        Assert.Equal((new Vector3(3, -4, 10), true, (Transform)null), (splash.transform.position, splash.isPlaying, splash.transform.parent));
        Assert.Equal(("1", "0"), (Score(1), Score(2)));
    }

    /// <summary>A rocket hit on a car's CarChasse, or on the collider of an object with no car parts.</summary>
    static void Rocket(string target, Vector3 at)
    {
        GameObject struck = GameObject.Find(target);
        // A car has no collider on its body, so the chasse's collider stands in; the rock's own
        // collider is used directly.
        Collider collider = struck.GetComponent<Collider>() ?? struck.transform.Find("CarChasse").GetComponent<Collider>();
        ParticleSystem rocket = Fresh.Find<ParticleSystem>("RocketTrailEffect");
        // The rocket's particle system reports one collision at the given point, moving +z at 30,
        // for the struck object.
        rocket.CollisionEvents[struck] = new List<ParticleCollisionEvent> { new ParticleCollisionEvent { intersection = at, velocity = new Vector3(0, 0, 30), colliderComponent = collider } };
        rocket.gameObject.SendMessage("OnParticleCollision", struck);
    }

    [Fact]
    public void BonusesRepairGloveAndRocketOneAtATimeAndTwoRocketsKill()
    {
        Fresh.Level("CarWars Mode_PvE", () => CarWarsScene(true));
        var player = Fresh.Find<CarWarsModePlayerControllerScript>("Player 1");
        Rocket("Player 1", new Vector3(0, 1, -1));
        // A rocket costs 25, half of 50, so two rockets kill.
        Assert.Equal((25f, 0.5f), (player._health, Fresh.Find<Image>("Player_1 Healthbar").fillAmount));
        Assert.Equal(new Vector3(0, 1, -1), GameObject.Find("Explosion_FX").transform.position);
        Rigidbody body = Fresh.Find<Rigidbody>("Player 1");
        // A rocket hit is expected to throw the car forward at 1000 on z.
        Assert.Equal(1000, body.velocity.z, 3);
        (body.velocity, body.angularVelocity, body.position, body.rotation) = (Vector3.zero, Vector3.zero, Vector3.zero, Quaternion.identity);
        // The smoke is started here so that the repair can be seen to stop it.
        Fresh.Find<ParticleSystem>("Player 1/FX_Smoke").Play();

        // Bonus 0 is the repair: health returns to 50 and RepairEffect is attached to the car.
        Assert.False(player.GetABonus(0));
        Assert.Equal((50f, 1f), (player._health, Fresh.Find<Image>("Player_1 Healthbar").fillAmount));
        Assert.False(Fresh.Find<ParticleSystem>("Player 1/FX_Smoke").isPlaying);
        Assert.Equal(GameObject.Find("Player 1").transform, GameObject.Find("RepairEffect").transform.parent);

        Assert.False(player.GetABonus(1));
        Assert.Equal(GameObject.Find("Player 1").transform, GameObject.Find("BoxGloveBonus").transform.parent);
        // GetABonus returns false when a bonus is taken. It returns true here while the glove is
        // still held, and false for the same rocket once the glove has gone.
        Assert.True(player.GetABonus(2));
        Rigidbody ai = Fresh.Find<Rigidbody>("AI Car");
        ai.velocity = Vector3.zero;
        GameObject.Find("Player 1").SendMessage("OnCollisionEnter", Hit(Fresh.Find<Collider>("AI Car/CarChasse")));
        // A glove hit pushes the AI car forward and costs the player nothing.
        Assert.True(ai.velocity.z > 0);
        Assert.Equal(50, player._health);
        // The glove lasts between 9.1 and 10.1 seconds.
        Host.Wait(9.1f);
        Assert.NotNull(GameObject.Find("BoxGloveBonus"));
        Host.Wait(1);
        Assert.Null(GameObject.Find("BoxGloveBonus"));

        Assert.False(player.GetABonus(2));
        Assert.NotNull(GameObject.Find("Player 1/Weapon"));
        Axes(0, 1);
        Engine.Frame(Host.FrameSeconds);
        Axes(0, 0);
        // After one frame with the stick forward and one at rest, the trail is attached 3.5 ahead
        // of and 1 above the car and plays, and the Weapon child is gone.
        Engine.Frame(Host.FrameSeconds);
        Transform trail = GameObject.Find("RocketTrailEffect").transform;
        Transform car = GameObject.Find("Player 1").transform;
        Assert.Equal(car, trail.parent);
        Assert.Equal(car.TransformPoint(Vector3.forward * 3.5f + Vector3.up), trail.position);
        Assert.True(trail.GetComponent<ParticleSystem>().isPlaying);
        Assert.Null(GameObject.Find("Player 1/Weapon"));

        Rocket("AI Car", new Vector3(0, 1, 9));
        Rocket("AI Car", new Vector3(0, 1, 9));
        // Two rockets take the AI car from 50 to 0, and player 1 scores.
        Assert.Equal(0, Fresh.Find<CarWarsModeAIControllerScript>("AI Car")._health);
        Assert.Equal(("1", "0"), (Score(1), Score(2)));
        // A struck object with no car parts still gets the explosion at the hit point.
        Rocket("Rock", new Vector3(0, 0, -5));
        Assert.Equal(new Vector3(0, 0, -5), GameObject.Find("Explosion_FX").transform.position);
    }

    [Fact]
    public void AiAndPoliceCarsChaseWithTheirAgentsAndPoliceReturnToTheirStart()
    {
        // The third argument sets the police preference for this level.
        Fresh.Level("CarWars Mode_PvE", () => CarWarsScene(true), () => PlayerPrefs.SetInt("Police Car CarWars", 1));
        Assert.Null(GameObject.Find("Traffic"));
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(Vector3.zero, Fresh.Find<NavMeshAgent>("AI Car/AI").destination);
        // The player at the origin lies 10 behind the AI car on z, and the expected torque is
        // negative, -3.5 × maxTorque 300.
        Assert.Equal((-3.5f * 300, 0f), (Drive("AI Car").torque, Drive("AI Car").brake));
        // At 2 from its target, inside the stopping distance of 3, the car is expected to brake
        // fully.
        GameObject.Find("AI Car").transform.position = new Vector3(0, 0, 2);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal((0f, 3000f), (Drive("AI Car").torque, Drive("AI Car").brake));

        Assert.Equal(GameObject.Find("Player 1").transform.position, Fresh.Find<NavMeshAgent>("PoliceCar 1/AI").destination);
        Assert.Equal(GameObject.Find("AI Car").transform.position, Fresh.Find<NavMeshAgent>("PoliceCar 2/AI").destination);
        WheelDrive police = Fresh.Find<WheelDrive>("PoliceCar 1");
        // Police 1 at x 20 heads for player 1 at the origin, so its steer angle is negative.
        Assert.True(police.angle < 0, "the police car steers left toward player 1");

        Host.Wait(0.5f);
        Light flasher1 = Fresh.Find<Light>("PoliceCar 1/Flasher 1"), flasher2 = Fresh.Find<Light>("PoliceCar 1/Flasher 2");
        // Half a second apart, the two lights are expected to swap which one is brighter by more
        // than 2.
        Assert.True(flasher1.intensity > flasher2.intensity + 2, "the lights blink out of phase");
        Host.Wait(0.5f);
        Assert.True(flasher2.intensity > flasher1.intensity + 2, "the lights blink out of phase");

        var policeScript = Fresh.Find<CarWarsModePoliceCarAIControllerScript>("PoliceCar 1");
        Fresh.Find<Rigidbody>("Player 1").velocity = new Vector3(20, 0, 0);
        GameObject.Find("PoliceCar 1").SendMessage("OnCollisionEnter", Hit(Fresh.Find<Collider>("Player 1/CarChasse")));
        // Player 1 hitting at 20 takes police 1 from 50 to 30; a rocket then costs 25, leaving 5.
        Assert.Equal(30, policeScript._health);
        Rocket("PoliceCar 1", new Vector3(20, 1, 0));
        Assert.Equal(5, policeScript._health);
        Rocket("PoliceCar 1", new Vector3(20, 1, 0));
        Assert.True(Fresh.Find<ParticleSystem>("PoliceCar 1/ExplosionFX").isPlaying);
        Assert.Equal(Color.black, Fresh.Find<MeshRenderer>("PoliceCar 1/CarChasse").sharedMaterial.color);

        Transform police2 = GameObject.Find("PoliceCar 2").transform;
        // Police 2 is dropped to y -6.
        police2.position = new Vector3(3, -6, 3);
        Engine.Frame(0.02f);
        Assert.Equal((new Vector3(40, 0, 0), Vector3.zero), (police2.position, police2.GetComponent<Rigidbody>().velocity));
        AssertRighted("AI Car");
        AssertRighted("PoliceCar 2");
    }

    [Fact]
    public void EnvironmentCarsDriveTheirPathsInOrderAndLoopOrJumpBack()
    {
        GameObject car = null;
        Fresh.Level("CarWars Mode_PvP", () =>
        {
            CarWarsScene(false);
            car = Car("Taxi", "Untagged", new Vector3(0, 0, 30), typeof(EnvironmentCarAI));
            // The three points are made inside the builder and handed to the script as its path,
            // in order.
            car.GetComponent<EnvironmentCarAI>()._paths = new[] { new Vector3(0, 0, 50), new Vector3(20, 0, 50), new Vector3(0, 0, 30) }
                .Select((p, i) => Obj("Point " + i, null, p).transform).ToArray();
        });
        NavMeshAgent agent = Fresh.Find<NavMeshAgent>("Taxi/AI");
        Assert.Equal(new Vector3(0, 0, 50), agent.destination);
        Assert.True(Drive("Taxi").torque > 0);
        car.transform.position = new Vector3(0, 0, 49);
        Engine.Frame(Host.FrameSeconds);
        // At 1 from point 0, within the stopping distance, the taxi is expected to brake. The next
        // frame it targets point 1.
        Assert.Equal(3000, Drive("Taxi").brake);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(new Vector3(20, 0, 50), agent.destination);
        car.transform.position = new Vector3(0, 0, 60);
        Engine.Frame(Host.FrameSeconds);
        // From z 60, point 1 at z 50 lies behind, so the torque is expected to be negative.
        Assert.True(Drive("Taxi").torque < 0, "the point behind is reached in reverse");
        car.transform.position = new Vector3(20, 0, 40);
        car.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, -8);
        Engine.Frame(Host.FrameSeconds);
        // Rolling backward at 8 with the point still ahead, the taxi is expected to stop driving
        // and brake.
        Assert.Equal((0f, 3000f), (Drive("Taxi").torque, Drive("Taxi").brake));
        car.GetComponent<Rigidbody>().velocity = Vector3.zero;
        car.transform.position = new Vector3(19, 0, 50);
        Engine.Frame(Host.FrameSeconds);
        car.transform.position = new Vector3(1, 0, 31);
        Engine.Frame(Host.FrameSeconds);
        Engine.Frame(Host.FrameSeconds);
        // Reaching point 1 and then point 2, the last point, sends the taxi back to point 0 two
        // frames later.
        Assert.Equal(new Vector3(0, 0, 50), agent.destination);

        car.GetComponent<EnvironmentCarAI>()._teleportToStart = true;
        foreach (Vector3 p in new[] { new Vector3(0, 0, 49), new Vector3(19, 0, 50), new Vector3(1, 0, 31) })
        {
            car.transform.position = p;
            Engine.Frame(Host.FrameSeconds);
        }
        // With _teleportToStart set, finishing the path puts the car on point 0 itself, and it
        // then heads for point 1.
        Assert.Equal(new Vector3(0, 0, 50), car.transform.position);
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal(new Vector3(20, 0, 50), agent.destination);
    }

    // ---- Traffic

    static void TrafficScene()
    {
        Level(true);
        // The MainCamera tag is what Camera.main looks for.
        Obj("Main Camera", null, new Vector3(0, 10, -11), typeof(Camera)).tag = "MainCamera";
        foreach (var (name, x) in new[] { ("Player 1", 0f), ("Player 2", 2f) })
        {
            // name[^1] takes the last character of the name, so the tags are "Character 1" and
            // "Character 2".
            GameObject car = Car(name, "Character " + name[^1], new Vector3(x, 0, 0), typeof(TrafficModePlayerControllerScript));
            // The PuppetMaster sits under a Character child of the car.
            Obj("PuppetMaster", Obj("Character", car.transform, car.transform.position).transform, car.transform.position, typeof(PuppetMaster));
            var script = car.GetComponent<TrafficModePlayerControllerScript>();
            (script._maxSpeed, script._maxSidewaySpeed, script._maxAngle) = (20, 5, 20);
        }
    }

    [Fact]
    public void TrafficCarsRunForwardOnTheirOwnSticksSteerDriftWhenHitAndEndTheirRunInTheWater()
    {
        Fresh.Level("Traffic Mode_PvP", TrafficScene);
        Rigidbody p1 = Fresh.Find<Rigidbody>("Player 1");
        Host.Wait(0.1f);
        // With no stick input the car still runs forward at 12.
        Assert.Equal(new Vector3(0, 0, 12), p1.velocity);
        Axes(0.5f, 0.7f);
        Host.Wait(0.1f);
        // Sideways 0.5 × _maxSidewaySpeed 5 = 2.5 and forward 0.7 × _maxSpeed 20 = 14; later 0.9
        // gives 18.
        Assert.Equal(new Vector3(2.5f, 0, 14), p1.velocity);
        Assert.True(p1.transform.eulerAngles.y > 0 && p1.transform.eulerAngles.y < 10, "yaws toward the steer");
        Axes(0, 0.9f);
        Host.Wait(0.1f);
        Assert.Equal(18, p1.velocity.z, 3);

        Axes(0, 0);
        Axes(-1, 1, "_2");
        Host.Wait(0.1f);
        Rigidbody p2 = Fresh.Find<Rigidbody>("Player 2");
        // Player 2 at (-1, 1) reaches (-5, 0, 20), the full sideways and forward speeds, while
        // player 1, released, is back at 12.
        Assert.Equal((new Vector3(0, 0, 12), new Vector3(-5, 0, 20)), (p1.velocity, p2.velocity));
        // Player 2 is placed 2 to player 1's right before the hit.
        p2.transform.position = p1.position + Vector3.right * 2;
        p1.gameObject.SendMessage("OnCollisionEnter", Hit(Fresh.Find<Collider>("Player 2/CarChasse")));
        Assert.True(p1.GetComponent<TrafficModePlayerControllerScript>()._lostControll);
        Host.Wait(0.1f);
        // While out of control, player 1 drifts left at the full sideways speed of 5, away from
        // the car that hit it. By 0.9 s it is back under control at (0, 0, 12).
        Assert.Equal(new Vector3(-5, 0, 12), p1.velocity);
        Host.Wait(0.8f);
        Assert.False(p1.GetComponent<TrafficModePlayerControllerScript>()._lostControll);
        Assert.Equal(new Vector3(0, 0, 12), p1.velocity);

        GameObject water = Obj("Water", null, default, typeof(BoxCollider));
        water.tag = "DeathTrigger";
        PuppetMaster puppet = Fresh.Find<PuppetMaster>("Player 1/Character/PuppetMaster");
        p1.gameObject.SendMessage("OnTriggerEnter", water.GetComponent<Collider>());
        int clips = p1.GetComponent<AudioSource>().OneShots.Count;
        // Drowning kills the puppet, detaches it from the car and scores for player 2.
        Assert.Equal((PuppetMaster.State.Dead, (Transform)null), (puppet.state, puppet.transform.parent));
        Assert.Equal(("0", "1"), (Score(1), Score(2)));
        Vector3 velocity = p1.velocity;
        Axes(1, 1);
        Host.Wait(0.1f);
        // A drowned car no longer answers the stick.
        Assert.Equal(velocity, p1.velocity);
        p1.gameObject.SendMessage("OnTriggerEnter", water.GetComponent<Collider>());
        // A second touch of the water plays no clip and scores nothing.
        Assert.Equal(clips, p1.GetComponent<AudioSource>().OneShots.Count);
        Assert.Equal(("0", "1"), (Score(1), Score(2)));
    }

    [Fact]
    public void TheRoadManagerMovesTheCameraPlacesRoadBlocksAndSpawnsTrafficInTheLanes()
    {
        Transform[] blocks = null;
        GameObject[] cars = null;
        Fresh.Level("Traffic Mode_PvP", () =>
        {
            TrafficScene();
            var manager = Obj("RoadManager").AddComponent<TrafficModeRoadManager>();
            manager._cameraSpeed = 50;
            blocks = manager._roadBlocks = Enumerable.Range(0, 4).Select(i => Obj("Block " + i, manager.transform).transform).ToArray();
            foreach (Transform b in blocks) b.gameObject.SetActive(false);
            // Twelve cars and four blocks, all inactive, are given to the manager inside the
            // builder.
            cars = manager._trafficCars = Enumerable.Range(0, 12).Select(i => Obj("Traffic Car " + i, manager.transform)).ToArray();
            foreach (GameObject c in cars) c.SetActive(false);
        });
        Transform camera = GameObject.Find("Main Camera").transform;
        Assert.Single(blocks, b => b.gameObject.activeSelf);
        // At start only one block is active, 45 ahead locally.
        Assert.Equal(45, blocks.Single(b => b.gameObject.activeSelf).localPosition.z);

        float z = camera.position.z;
        Engine.Frame(0.02f);
        // A camera speed of 50 × 0.02 s moves the camera 1.
        Assert.Equal(z + 1, camera.position.z, 3);
        Host.Wait(0.9f);
        // From z -11 the camera passes 34 and then 79 as it moves 45 per 0.9 s. The next block
        // appears at 90 and then 135, while the one at 45 is turned off.
        Assert.True(camera.position.z >= 34);
        Assert.True(blocks.Single(b => b.localPosition.z == 90).gameObject.activeSelf);
        Host.Wait(0.9f);
        Assert.True(camera.position.z >= 79);
        Assert.Equal(new[] { 90f, 135f }, blocks.Where(b => b.gameObject.activeSelf).Select(b => b.localPosition.z).OrderBy(v => v));

        // With the camera stopped, only traffic spawns are left to observe.
        Fresh.Find<TrafficModeRoadManager>("RoadManager")._cameraSpeed = 0;
        GameObject[] before = cars.Where(c => c.activeSelf).ToArray();
        Host.Wait(1.6f);
        GameObject[] spawned = cars.Where(c => c.activeSelf).Except(before).ToArray();
        Assert.NotEmpty(spawned);
        foreach (GameObject car in spawned)
        {
            Vector3 p = car.transform.localPosition;
            // Lanes at x 1 and 4 face yaw 0, lanes at -3 and -6 face yaw 180, and each car appears
            // 45 ahead of the camera.
            Assert.Contains(p.x, new[] { 1f, 4f, -3f, -6f });
            Assert.Equal(p.x > 0 ? 0 : 180, car.transform.localEulerAngles.y, 3);
            Assert.Equal(camera.position.z + 45, p.z, 3);
        }
    }
}
