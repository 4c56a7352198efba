/*
 * Drives GameManager through whole matches in level scenes built by Scenes.Level: the first-match
 * tutorial, pausing, round wins with slow motion and reload, end-of-match coins and ads, restart
 * and return to menu, and each mode's shop item. Each test registers a scene builder and runs the
 * Menu scene first. It then writes GameManager's static match settings or PlayerPrefs and loads
 * the level, so the level starts from those values. Simulated time comes from Host.Wait and
 * Engine.Frame. The checks read Time.timeScale, UI objects found by path, PlayerPrefs keys and the
 * ads shown.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MatchTests
{
    /// <summary>
    /// Looked up again on each access, so after a level reload inside a test the calls reach the
    /// new scene's GameManager rather than the one from before the reload.
    /// </summary>
    static GameManager Manager => Fresh.Find<GameManager>("GameManager");
    static string TextOf(string path) => Fresh.Find<Text>(path).text;

    /// <summary>A level scene with no mode part (its name is none of the modes).</summary>
    static void StartLevel(string scene, bool twoPlayers, int rounds, bool firstTime)
    {
        // Order matters: the menu run comes first, and the static settings are written after it
        // and before the load, so the level reads these values. Every caller passes firstTime
        // false, and none of them calls StartGame.
        Scenes.Register(scene, () => Scenes.Level(twoPlayers));
        Fresh.Run("Menu");
        GameManager._roundsToWin = rounds;
        GameManager._isFirstTime = firstTime;
        Fresh.Load(scene);
    }

    [Fact]
    public void FirstMatchShowsTheTutorialWithTimeFrozenUntilStartGame()
    {
        // No _isFirstTime is written here, unlike in StartLevel; the checks below expect the level
        // to open on the tutorial.
        Scenes.Register("Arena_PvP", () => Scenes.Level(true));
        Fresh.Run("Menu");
        // The chosen skin crosses from menu to level through static fields; the first two checks
        // expect it on the Mesh 1 and Mesh 2 renderers.
        GameManager._player1_Mesh = new Mesh("Chosen 1");
        GameManager._player2_Material = new Material("Chosen 2");
        Fresh.Load("Arena_PvP");
        AudioSource music = Fresh.Find<AudioSource>("MusicBG");

        Assert.Equal("Chosen 1", Fresh.Find<SkinnedMeshRenderer>("Mesh 1").sharedMesh.name);
        Assert.Equal("Chosen 2", Fresh.Find<SkinnedMeshRenderer>("Mesh 2").sharedMaterial.name);
        Assert.Equal("Game Music", music.clip.name);
        // While the tutorial shows, time is frozen at 0, the second joystick and the score texts
        // are absent and the music plays at 0.1.
        Assert.Equal(0, Time.timeScale);
        Assert.Null(GameObject.Find("JoystickWalk 2"));
        Assert.Null(GameObject.Find("ScoreBG/Player 1 Text"));
        Assert.Equal(0.1f, music.volume);
        Assert.Equal("1/3", TextOf("PageNumText"));

        // Paging wraps both ways: false from page 1 goes to 3/3 and shows only Slide 3, and true
        // from page 3 goes back to 1/3.
        Manager.TutorialPage(false);
        Assert.Equal("3/3", TextOf("PageNumText"));
        Assert.NotNull(GameObject.Find("TutorialSlides/Slide 3"));
        Assert.Null(GameObject.Find("TutorialSlides/Slide 1"));
        Manager.TutorialPage(true);
        Assert.Equal("1/3", TextOf("PageNumText"));

        // StartGame ends the tutorial: time scale goes to 1, the joysticks, scores starting at "0"
        // and the pause button appear, and the music rises to 0.4.
        Manager.StartGame();
        Assert.Equal(1, Time.timeScale);
        Assert.Null(GameObject.Find("TutorialSprite"));
        Assert.NotNull(GameObject.Find("JoystickWalk 2"));
        Assert.Equal("0", TextOf("ScoreBG/Player 1 Text"));
        Assert.NotNull(GameObject.Find("PauseButton"));
        Assert.Equal(0.4f, music.volume);

        // A second load of the level in the same run skips the tutorial and starts with time
        // running.
        Fresh.Load("Arena_PvP");
        Assert.Null(GameObject.Find("TutorialSprite"));
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void PauseTogglesTimeAndJoysticksUntilTheMatchEnds()
    {
        StartLevel("Arena_PvP", true, 3, false);
        // Pausing freezes time and hides the joysticks and the pause button.
        Manager.GamePause();
        Assert.Equal(0, Time.timeScale);
        Assert.Null(GameObject.Find("JoystickWalk"));
        Assert.Null(GameObject.Find("PauseButton"));
        // The pause panel has reached y 0 after 1.1 s of waiting, although the time scale is 0.
        Host.Wait(1.1f);
        Assert.Equal(0, Fresh.Find<RectTransform>("PauseBG").anchoredPosition.y);

        // A second call undoes the pause.
        Manager.GamePause();
        Assert.Equal(1, Time.timeScale);
        Assert.NotNull(GameObject.Find("JoystickWalk 2"));
        Assert.NotNull(GameObject.Find("PauseButton"));

        // Once a round is won, time runs at 0.2 by 0.25 s later, and GamePause then changes
        // neither the time scale nor the hidden pause button.
        Manager.FirstPlayerWin();
        Host.Wait(0.25f);
        Manager.GamePause();
        Assert.Equal(0.2f, Time.timeScale);
        Assert.Null(GameObject.Find("PauseButton"));
    }

    [Fact]
    public void ARoundWonShortOfTheTargetReloadsTheLevelWithTheScoresKept()
    {
        // Timeline for a 2-win PvE match after one round: score "1" and _isGameEnd at once, and
        // slow motion at 0.2 at 0.25 s. Time scale is back to 1 by 1.25 s. By 3.35 s the same
        // scene has reloaded, with _isGameEnd cleared, the score kept at "1" and adsCounter raised
        // from 0 to 1.
        StartLevel("Arena_PvE", false, 2, false);
        Manager.FirstPlayerWin();
        Assert.Equal("1", TextOf("ScoreBG/Player 1 Text"));
        Assert.True(Manager._isGameEnd);
        Assert.Null(GameObject.Find("PauseButton"));
        Host.Wait(0.25f);
        Assert.Equal(0.2f, Time.timeScale);
        Host.Wait(1);
        Assert.Equal(1, Time.timeScale);
        Host.Wait(2.1f);
        Assert.Equal(1, PlayerPrefs.GetInt("adsCounter"));
        Assert.False(Manager._isGameEnd);
        Assert.Equal("1", TextOf("ScoreBG/Player 1 Text"));
        Assert.Equal("Arena_PvE", SceneManager.GetActiveScene().name);
    }

    /// <summary>A match to two wins, a round at a time: each round short of the end reloads the level.</summary>
    static void EndMatch(string scene, bool twoPlayers, params bool[] roundWinners)
    {
        // Each round waits 3.5 s, past the 3.35 s the round-reload test needs, so the next win
        // lands in the reloaded level; the target is 2 wins.
        StartLevel(scene, twoPlayers, 2, false);
        foreach (bool firstPlayerWins in roundWinners)
        {
            if (firstPlayerWins) Manager.FirstPlayerWin(); else Manager.SecondPlayerWin();
            Host.Wait(3.5f);
        }
    }

    /// <summary>
    /// Two frames after RestartLevel the reloaded scene is in place, as the restart test checks
    /// before reading it.
    /// </summary>
    static void Restart()
    {
        Manager.RestartLevel();
        Engine.Frame(Host.FrameSeconds);
        Engine.Frame(Host.FrameSeconds);
    }

    [Fact]
    public void MatchEndShowsTheWinnerAndPaysCoinsByModeAndResult()
    {
        // PvE, with rounds won by player 2, then 1, then 1: the match ends 2 : 1 for player 1,
        // shows "Player 1 Win!" and pays 20 coins. The balance of 70 is the 50 of a first start
        // plus 20.
        EndMatch("Arena_PvE", false, false, true, true);
        Assert.Equal("Player 1 Win!", TextOf("GameOverBG/WinnerBG/WinnerText"));
        Assert.Equal("2 : 1", TextOf("GameOverBG/KillCountBG/ScoreText"));
        Assert.Equal("+ 20", TextOf("GameOverBG/DollarBG/MoneyText"));
        Assert.Equal(70, PlayerPrefs.GetInt("money"));
        // The game-over panel has slid to y 0.
        Assert.Equal(0, Fresh.Find<RectTransform>("GameOverBG").anchoredPosition.y);

        // A PvE loss shows "Player 2 Win", with no exclamation mark, and pays 10.
        EndMatch("Arena_PvE", false, false, false);
        Assert.Equal("Player 2 Win", TextOf("GameOverBG/WinnerBG/WinnerText"));
        Assert.Equal("+ 10", TextOf("GameOverBG/DollarBG/MoneyText"));

        // A PvP match won 2-0 by player 2 pays 8. The balance of 58 = 50 + 8 shows that StartLevel
        // began again from the first-start 50, not from the earlier 70.
        EndMatch("Arena_PvP", true, false, false);
        Assert.Equal("+ 8", TextOf("GameOverBG/DollarBG/MoneyText"));
        Assert.Equal(58, PlayerPrefs.GetInt("money"));
    }

    [Fact]
    public void MatchEndRunsTheAdCycleUnlessAdsWereRemoved()
    {
        // One win ends each match here. Counter values set before the win give these ads 3 s
        // later: 20 gives a "video", 39 gives nothing new, and 40 gives a "rewardedVideo" and
        // resets the counter to 0. Restart does not clear Advertisement.Shown, so each check lists
        // every ad since the test began.
        StartLevel("Arena_PvP", true, 1, false);
        PlayerPrefs.SetInt("adsCounter", 20);
        Manager.FirstPlayerWin();
        Host.Wait(3);
        Assert.Equal(new[] { "video" }, Advertisement.Shown);

        Restart();
        PlayerPrefs.SetInt("adsCounter", 39);
        Manager.FirstPlayerWin();
        Host.Wait(3);
        Assert.Equal(new[] { "video" }, Advertisement.Shown);
        Restart();
        PlayerPrefs.SetInt("adsCounter", 40);
        Manager.FirstPlayerWin();
        Host.Wait(3);
        Assert.Equal(new[] { "video", "rewardedVideo" }, Advertisement.Shown);
        Assert.Equal(0, PlayerPrefs.GetInt("adsCounter"));

        // With "noads" at 1, a counter of 25 shows no ad, and the count stays at the two from
        // before.
        PlayerPrefs.SetInt("noads", 1);
        PlayerPrefs.SetInt("adsCounter", 25);
        Restart();
        Manager.FirstPlayerWin();
        Host.Wait(3);
        Assert.Equal(2, Advertisement.Shown.Count);
    }

    [Fact]
    public void RestartClearsTheScoresAndReloadsAndReturnToMenuLoadsTheMenu()
    {
        StartLevel("Arena_PvP", true, 3, false);
        Manager.FirstPlayerWin();
        // The time scale is set to 0.2 by hand, as in slow motion, so the check shows RestartLevel
        // sets it back to 1 at once.
        Time.timeScale = 0.2f;
        Manager.RestartLevel();
        Assert.Equal((1f, 1), (Time.timeScale, PlayerPrefs.GetInt("adsCounter")));
        Engine.Frame(Host.FrameSeconds);
        Engine.Frame(Host.FrameSeconds);
        // The reload clears the won round: player 1's score reads "0" again.
        Assert.Equal("0", TextOf("ScoreBG/Player 1 Text"));
        Assert.Equal("Arena_PvP", SceneManager.GetActiveScene().name);

        Manager.SecondPlayerWin();
        // After ReturnToMenu following a win, the Menu scene is active one frame later with time
        // at 1, and a new level load shows player 2's win was not carried over.
        Manager.ReturnToMenu();
        Engine.Frame(Host.FrameSeconds);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.Equal(1, Time.timeScale);
        Scenes.Register("Arena_PvP", () => Scenes.Level(true));
        Fresh.Load("Arena_PvP");
        Assert.Equal("0", TextOf("ScoreBG/Player 2 Text"));
    }

    /// <summary>Each mode's shop item, in use or not, on the objects the mode's scene holds.</summary>
    [Fact]
    public void EachModeAppliesItsShopItem()
    {
        // Builds "name Root" with the fighter as its child, tagged and given an AudioSource; any
        // script types passed in are added and disabled, and the test only reads their fields.
        GameObject Fighter(string tag, string name, params Type[] scripts)
        {
            GameObject root = Scenes.Obj(name + " Root");
            GameObject fighter = Scenes.Obj(name, root.transform, default, typeof(AudioSource));
            fighter.tag = tag;
            foreach (Type t in scripts) ((Behaviour)fighter.AddComponent(t)).enabled = false;
            return fighter;
        }
        // GameObject.Find returns only active objects, so false means the object is inactive or
        // missing.
        bool Active(string path) => GameObject.Find(path) != null;
        // The builder makes a two-player level when the scene name ends with "PvP", then adds the
        // mode's objects; the item's state is stored after the menu run and before the level
        // loads.
        void Play(string scene, string item, int state, Action build)
        {
            Scenes.Register(scene, () => { Scenes.Level(scene.EndsWith("PvP")); build(); });
            Fresh.Run("Menu");
            GameManager._isFirstTime = false;
            PlayerPrefs.SetInt(item, state);
            Fresh.Load(scene);
        }

        Action tornado = () => { Scenes.Obj("DrunkBot Right"); Scenes.Obj("DrunkBot Left"); };
        // Tornado: state 2 leaves both DrunkBots inactive, and state 1 has both active.
        Play("Tornado Mode_PvE", "Drunk Viking Tornado", 2, tornado);
        Assert.False(Active("DrunkBot Right") || Active("DrunkBot Left"));
        Play("Tornado Mode_PvE", "Drunk Viking Tornado", 1, tornado);
        Assert.True(Active("DrunkBot Right") && Active("DrunkBot Left"));

        Action sword = () =>
        {
            foreach (string tag in new[] { "Character 1", "Character 2" })
            {
                // Each fighter holds the four weapons, all inactive. State 1 of "Spade Sword"
                // activates the Spade on both fighters and leaves the Sword off; state 2 activates
                // the Sword.
                GameObject holder = Scenes.Obj("Hands", Fighter(tag, tag == "Character 1" ? "Player 1" : "AI").transform, default, typeof(AudioSource));
                foreach (string weapon in new[] { "Sword", "Axe", "Spade", "Saw" }) Scenes.Obj(weapon, holder.transform).SetActive(false);
            }
        };
        Play("Sword Mode_PvE", "Spade Sword", 1, sword);
        Assert.True(Active("Player 1/Hands/Spade") && Active("AI/Hands/Spade"));
        Assert.False(Active("Player 1/Hands/Sword"));
        Play("Sword Mode_PvE", "Spade Sword", 2, sword);
        Assert.True(Active("Player 1/Hands/Sword") && Active("AI/Hands/Sword"));

        Action snowballs = () =>
        {
            foreach (string tag in new[] { "Character 1", "Character 2" })
            {
                GameObject ball = Scenes.Obj("Snowball", Fighter(tag, tag == "Character 1" ? "Player 1" : "Player 2").transform);
                ball.AddComponent<SnowballScript>().enabled = false;
                Scenes.Obj("Normal Snowball", ball.transform);
                Scenes.Obj("Prickly Snowball", ball.transform);
            }
        };
        // State 1 sets the static _isPricklySnowball and swaps the Normal Snowball for the Prickly
        // one; state 0 clears the flag even though the previous load had set it.
        Play("Snowballs Mode_PvP", "Prickly Snowball Snowballs", 1, snowballs);
        Assert.True(SnowballScript._isPricklySnowball);
        Assert.False(Active("Player 2/Snowball/Normal Snowball"));
        Assert.True(Active("Player 2/Snowball/Prickly Snowball"));
        Play("Snowballs Mode_PvP", "Prickly Snowball Snowballs", 0, snowballs);
        Assert.False(SnowballScript._isPricklySnowball);
        Assert.False(Active("Player 1/Snowball/Prickly Snowball"));

        Action carWars = () => { Scenes.Obj("Traffic"); Scenes.Obj("PoliceCar 1"); Scenes.Obj("PoliceCar 2"); };
        Play("CarWars Mode_PvE", "Police Car CarWars", 1, carWars);
        // CarWars: state 1 hides Traffic and shows both police cars, and state 2 does the reverse.
        Assert.Equal((false, true, true), (Active("Traffic"), Active("PoliceCar 1"), Active("PoliceCar 2")));
        Play("CarWars Mode_PvE", "Police Car CarWars", 2, carWars);
        Assert.Equal((true, false, false), (Active("Traffic"), Active("PoliceCar 1"), Active("PoliceCar 2")));

        Action trap = () => Scenes.Obj("PowerUp");
        // Trap: state 0 leaves PowerUp inactive, and state 1 leaves it active.
        Play("Trap Mode_PvE", "Club Trap", 0, trap);
        Assert.False(Active("PowerUp"));
        Play("Trap Mode_PvE", "Club Trap", 1, trap);
        Assert.True(Active("PowerUp"));

        Action teleport = () =>
        {
            Fighter("Character 1", "Player 1", typeof(TeleportModePlayerControllerScript));
            Fighter("Character 2", "AI", typeof(TeleportModeAIControllerScript));
        };
        Play("Teleport Mode_PvE", "Side Kick Teleport", 1, teleport);
        // Teleport: state 1 gives both controllers the "punchPose" attack pose, and state 2 gives
        // "straightPose".
        Assert.Equal("punchPose", Fresh.Find<TeleportModePlayerControllerScript>("Player 1")._animAttackPoseName);
        Assert.Equal("punchPose", Fresh.Find<TeleportModeAIControllerScript>("AI")._animAttackPoseName);
        Play("Teleport Mode_PvE", "Side Kick Teleport", 2, teleport);
        Assert.Equal("straightPose", Fresh.Find<TeleportModeAIControllerScript>("AI")._animAttackPoseName);

        Action football = () =>
        {
            Scenes.Obj("Smoke", Scenes.Obj("Soccer Ball").transform).SetActive(false);
            // The Teleport objects go under each fighter's root, not under the fighter, hence the
            // "Player N Root/Teleport" paths. All three objects start inactive; state 1 activates
            // them and state 2 leaves them off.
            Scenes.Obj("Teleport", Fighter("Character 1", "Player 1").transform.parent).SetActive(false);
            Scenes.Obj("Teleport", Fighter("Character 2", "Player 2").transform.parent).SetActive(false);
        };
        Play("Football Mode_PvP", "Shadow Flux Football", 1, football);
        Assert.True(Active("Soccer Ball/Smoke") && Active("Player 1 Root/Teleport") && Active("Player 2 Root/Teleport"));
        Play("Football Mode_PvP", "Shadow Flux Football", 2, football);
        Assert.False(Active("Soccer Ball/Smoke") || Active("Player 1 Root/Teleport") || Active("Player 2 Root/Teleport"));
    }
}
