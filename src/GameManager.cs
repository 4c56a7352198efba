/*
 * Runs one match scene. On start it applies the chosen character meshes, wires up the score,
 * pause, game-over and joystick UI, shows a frozen tutorial on the first load, and turns
 * mode-specific objects on or off from PlayerPrefs unlock flags. UI buttons call StartGame,
 * TutorialPage, GamePause, RestartLevel and ReturnToMenu, and FirstPlayerWin or SecondPlayerWin
 * ends a round. Win counts are static, so they survive the scene reload that starts the next
 * round. When a player reaches _roundsToWin, the round-end coroutine may show an ad, slides in the
 * game-over panel and adds earned money to PlayerPrefs.
 */
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Advertisements;

public class GameManager : MonoBehaviour
{

	void Start()
	{
		QualitySettings.shadowProjection = ShadowProjection.CloseFit;

		// Enable Character Changer
		if (GameObject.Find("Mesh 1") != null)
			if (_player1_Mesh != null || _player2_Mesh != null)
			{
				// The static meshes and materials are assigned before this scene loads. They
				// replace the shared mesh and material on both skinned renderers only when "Mesh
				// 1" exists and at least one mesh is set.
				GameObject.Find("Mesh 1").GetComponent<SkinnedMeshRenderer>().sharedMesh = _player1_Mesh;
				GameObject.Find("Mesh 1").GetComponent<SkinnedMeshRenderer>().sharedMaterial = _player1_Material;

				GameObject.Find("Mesh 2").GetComponent<SkinnedMeshRenderer>().sharedMesh = _player2_Mesh;
				GameObject.Find("Mesh 2").GetComponent<SkinnedMeshRenderer>().sharedMaterial = _player2_Material;
			}

		_player1_Text = GameObject.Find("ScoreBG/Player 1 Text").GetComponent<Text>();
		_player2_Text = GameObject.Find("ScoreBG/Player 2 Text").GetComponent<Text>();

		// These show the static win counts, so after a round reload they still hold the scores of
		// earlier rounds.
		_player1_Text.text = _player1_WinCount.ToString();
		_player2_Text.text = _player2_WinCount.ToString();

		_audioSource = GetComponent<AudioSource>();

		_gameOverBG = GameObject.Find("GameOverBG");
		_gamePauseBG = GameObject.Find("PauseBG");

		_pauseButton = GameObject.Find("PauseButton");

		_scoreBG = GameObject.Find("ScoreBG");

		// Check Joystick and Set
		_joystick1 = GameObject.Find("JoystickWalk");

		// A missing second joystick marks a single-player scene, so character 2 is AI-driven and
		// _joystick2 stays null. Each later use of _joystick2 is guarded by _playWithAi or by a
		// null check on the object.
		if (GameObject.Find("JoystickWalk 2") == null)
		{
			_playWithAi = true;
		}
		else
		{
			_joystick2 = GameObject.Find("JoystickWalk 2");
		}

		// Tutorial Implementation
		_tutorialSlides = new GameObject[GameObject.Find("TutorialSprite/TutorialSlides").transform.childCount];

		// Child order under TutorialSlides sets the slide order. Only slide 0 stays visible, which
		// matches the starting value of _currentActiveSlide.
		for (int i = 0; i < GameObject.Find("TutorialSprite/TutorialSlides").transform.childCount; i++)
		{
			_tutorialSlides[i] = GameObject.Find("TutorialSprite/TutorialSlides").transform.GetChild(i).gameObject;
			if (i != 0) _tutorialSlides[i].SetActive(false);
		}

		_pageNumText = GameObject.Find("PageNumText").GetComponent<Text>();
		_pageNumText.text = "1/" + _tutorialSlides.Length;

		// _isFirstTime is static and cleared in StartGame, so the tutorial appears only on the
		// first load. Later reloads hide it straight away.
		if (_isFirstTime)
		{
			// SetUpdate(true) keeps this endless yoyo fade running while timeScale is 0.
			GameObject.Find("TutorialSprite/TapToPlayText").GetComponent<Text>().DOFade(0.1f, 0.7f).SetUpdate(true).SetLoops(-1, LoopType.Yoyo);

			// Freezes gameplay behind the tutorial until StartGame sets timeScale back to 1.
			Time.timeScale = 0;

			_player1_Text.gameObject.SetActive(false);
			_player2_Text.gameObject.SetActive(false);

			_joystick1.SetActive(false);

			if (GameObject.Find("JoystickWalk 2") != null)
			{
				_joystick2.SetActive(false);
			}

			if (GameObject.Find("MusicBG") != null)
				GameObject.Find("MusicBG").GetComponent<AudioSource>().volume = 0.1f;
		}
		else
		{
			GameObject.Find("TutorialSprite").SetActive(false);
		}

		// Mode Enabler Area
		switch (SceneManager.GetActiveScene().name.Substring(0, SceneManager.GetActiveScene().name.Length - 4))
		{
			case "Tornado Mode": // Tornado Mode
				// PlayerPrefs.GetInt returns 0 for a key that was never set, so an item that was
				// never unlocked counts as off.
				if (PlayerPrefs.GetInt("Drunk Viking Tornado") != 1)
				{
					GameObject.Find("DrunkBot Right").SetActive(false);
					GameObject.Find("DrunkBot Left").SetActive(false);
				}
				break;
			case "Sword Mode": // Sword Mode
				if (PlayerPrefs.GetInt("Axe Sword") == 1)
				{
					// The weapon lives under the second AudioSource found in each character's
					// children. Because of the check order, Axe wins over Spade, Spade over Saw,
					// and Sword is the fallback.
					GameObject.FindGameObjectWithTag("Character 1").GetComponentsInChildren<AudioSource>()[1].transform.Find("Axe").gameObject.SetActive(true);
					GameObject.FindGameObjectWithTag("Character 2").GetComponentsInChildren<AudioSource>()[1].transform.Find("Axe").gameObject.SetActive(true);
				}
				else if (PlayerPrefs.GetInt("Spade Sword") == 1)
				{
					GameObject.FindGameObjectWithTag("Character 1").GetComponentsInChildren<AudioSource>()[1].transform.Find("Spade").gameObject.SetActive(true);
					GameObject.FindGameObjectWithTag("Character 2").GetComponentsInChildren<AudioSource>()[1].transform.Find("Spade").gameObject.SetActive(true);
				}
				else if (PlayerPrefs.GetInt("Saw Sword") == 1)
				{
					GameObject.FindGameObjectWithTag("Character 1").GetComponentsInChildren<AudioSource>()[1].transform.Find("Saw").gameObject.SetActive(true);
					GameObject.FindGameObjectWithTag("Character 2").GetComponentsInChildren<AudioSource>()[1].transform.Find("Saw").gameObject.SetActive(true);
				}
				else
				{
					GameObject.FindGameObjectWithTag("Character 1").GetComponentsInChildren<AudioSource>()[1].transform.Find("Sword").gameObject.SetActive(true);
					GameObject.FindGameObjectWithTag("Character 2").GetComponentsInChildren<AudioSource>()[1].transform.Find("Sword").gameObject.SetActive(true);
				}
				break;
			case "Snowballs Mode": // Snowballs Mode
				if (PlayerPrefs.GetInt("Prickly Snowball Snowballs") == 1)
				{
					GameObject.FindGameObjectWithTag("Character 1").GetComponentInChildren<SnowballScript>().transform.Find("Normal Snowball").gameObject.SetActive(false);
					GameObject.FindGameObjectWithTag("Character 2").GetComponentInChildren<SnowballScript>().transform.Find("Normal Snowball").gameObject.SetActive(false);

					// This static flag is shared with SnowballScript, so it must match whichever
					// snowball object is left active.
					SnowballScript._isPricklySnowball = true;
				}
				else
				{
					GameObject.FindGameObjectWithTag("Character 1").GetComponentInChildren<SnowballScript>().transform.Find("Prickly Snowball").gameObject.SetActive(false);
					GameObject.FindGameObjectWithTag("Character 2").GetComponentInChildren<SnowballScript>().transform.Find("Prickly Snowball").gameObject.SetActive(false);

					SnowballScript._isPricklySnowball = false;
				}
				break;
			case "CarWars Mode": // CarWars Mode
				if (PlayerPrefs.GetInt("Police Car CarWars") == 1)
				{
					GameObject.Find("Traffic").SetActive(false);
				}
				else
				{
					GameObject.Find("PoliceCar 1").SetActive(false);
					GameObject.Find("PoliceCar 2").SetActive(false);
				}
				break;
			case "Trap Mode": // Trap Mode
				if (PlayerPrefs.GetInt("Club Trap") != 1)
				{
					GameObject.Find("PowerUp").SetActive(false);
				}
				break;
			case "Teleport Mode": // Teleport Mode
				if (PlayerPrefs.GetInt("Side Kick Teleport") == 1)
				{
					// Character 2 carries the AI controller in single-player scenes and the player
					// controller otherwise, so the pose name is written to whichever one exists.
					GameObject.FindGameObjectWithTag("Character 1").GetComponent<TeleportModePlayerControllerScript>()._animAttackPoseName = "punchPose";

					if (_playWithAi)
						GameObject.FindGameObjectWithTag("Character 2").GetComponent<TeleportModeAIControllerScript>()._animAttackPoseName = "punchPose";
					else
						GameObject.FindGameObjectWithTag("Character 2").GetComponent<TeleportModePlayerControllerScript>()._animAttackPoseName = "punchPose";
				}
				else
				{
					GameObject.FindGameObjectWithTag("Character 1").GetComponent<TeleportModePlayerControllerScript>()._animAttackPoseName = "straightPose";

					if (_playWithAi)
						GameObject.FindGameObjectWithTag("Character 2").GetComponent<TeleportModeAIControllerScript>()._animAttackPoseName = "straightPose";
					else
						GameObject.FindGameObjectWithTag("Character 2").GetComponent<TeleportModePlayerControllerScript>()._animAttackPoseName = "straightPose";
				}
				break;
			case "Football Mode":
				if (PlayerPrefs.GetInt("Shadow Flux Football") == 1)
				{
					GameObject.Find("Soccer Ball").transform.Find("Smoke").gameObject.SetActive(true);
					GameObject.Find("Player 1 Root").transform.Find("Teleport").gameObject.SetActive(true);
					GameObject.Find("Player 2 Root").transform.Find("Teleport").gameObject.SetActive(true);
				}
				break;
		}

		if (GameObject.Find("MusicBG") != null)
		{
			// This return is the last step of Start, so it skips nothing else. When the music
			// object already plays _clips[2], the track keeps going across round reloads instead
			// of restarting.
			if (GameObject.Find("MusicBG").GetComponent<AudioSource>().clip == _clips[2]) return;

			GameObject.Find("MusicBG").GetComponent<AudioSource>().clip = _clips[2];
			GameObject.Find("MusicBG").GetComponent<AudioSource>().Play();
		}
	}

	// This function is for UI button start play
	public void StartGame()
	{
		// Clip 3 is the click sound shared by every UI button here.
		_audioSource.PlayOneShot(_clips[3]);

		// Clearing this static flag makes every later load of the scene skip the tutorial.
		_isFirstTime = false;

		Time.timeScale = 1f;

		GameObject.Find("TutorialSprite").SetActive(false);

		_joystick1.SetActive(true);

		if (!_playWithAi) _joystick2.SetActive(true);
		
		_player1_Text.gameObject.SetActive(true);
		_player2_Text.gameObject.SetActive(true);

		_pauseButton.SetActive(true);

		if (GameObject.Find("MusicBG") != null)
			GameObject.Find("MusicBG").GetComponent<AudioSource>().volume = 0.4f;
	}

	// This function is for UI button next tutorial page and previous tutorial page
	public void TutorialPage(bool isNextPage)
	{
		_audioSource.PlayOneShot(_clips[3]);

		// The page index wraps around. With 4 slides, going back from 0 gives -1, which becomes 3
		// and shows "4/4".
		_currentTutorialSlide += isNextPage ? 1 : -1;

		if (_currentTutorialSlide > _tutorialSlides.Length - 1)
		{
			_currentTutorialSlide = 0;
		}
		else if (_currentTutorialSlide < 0)
		{
			_currentTutorialSlide = _tutorialSlides.Length - 1;
		}

		// _currentActiveSlide still points at the slide on screen, so that slide is hidden before
		// the new one is shown.
		_tutorialSlides[_currentActiveSlide].SetActive(false);
		_tutorialSlides[_currentTutorialSlide].SetActive(true);

		_currentActiveSlide = _currentTutorialSlide;

		_pageNumText.text = (_currentTutorialSlide + 1) + "/" + _tutorialSlides.Length;
	}

	// This function is for UI game pause
	public void GamePause()
	{
		_audioSource.PlayOneShot(_clips[3]);

		// Whether the pause button is visible is the pause state: visible means running. Both
		// branches are blocked once the round has ended.
		if (_pauseButton.activeInHierarchy && !_isGameEnd)
		{
			_audioSource.PlayOneShot(_clips[1]);

			// The panel slides to y 0 to open and back to 380 to close. SetUpdate(true) lets the
			// tween run while timeScale is 0.
			_gamePauseBG.GetComponent<RectTransform>().DOAnchorPosY(0, 1).SetEase(Ease.OutCubic).SetUpdate(true);

			_pauseButton.SetActive(false);

			_joystick1.SetActive(false);
			if (!_playWithAi) _joystick2.SetActive(false);

			Time.timeScale = 0;
		}
		else if (!_pauseButton.activeInHierarchy && !_isGameEnd)
		{
			_audioSource.PlayOneShot(_clips[4]);

			_gamePauseBG.GetComponent<RectTransform>().DOAnchorPosY(380, 0.5f).SetEase(Ease.InCubic).SetUpdate(true);

			_pauseButton.SetActive(true);

			_joystick1.SetActive(true);
			if (!_playWithAi) _joystick2.SetActive(true);

			Time.timeScale = 1;
		}
	}

	// This function adding player 1 wins
	public void FirstPlayerWin()
	{
		// Only the static count changes here. The coroutine decides whether the match is over or
		// the scene reloads.
		_player1_WinCount++;

		_player1_Text.text = _player1_WinCount.ToString();

		StartCoroutine(WaitForEndingSlowMo());
	}

	// This function adding player 2 wins
	public void SecondPlayerWin()
	{
		_player2_WinCount++;

		_player2_Text.text = _player2_WinCount.ToString();

		StartCoroutine(WaitForEndingSlowMo());
	}

	IEnumerator WaitForEndingSlowMo()
	{
		_pauseButton.SetActive(false);

		// Setting this blocks GamePause during the slow-motion ending.
		_isGameEnd = true;

		// This wait uses scaled time, so it lasts 0.2 s at normal speed before slow motion starts.
		yield return new WaitForSeconds(0.2f);

		Time.timeScale = 0.2f;

		// The physics step is scaled along with time. At timeScale 0.2 it becomes 0.002, and
		// restoring timeScale to 1 gives 0.01.
		Time.fixedDeltaTime = 0.01f * Time.timeScale;

		// This wait uses real time because game time now runs at one fifth of normal speed.
		yield return new WaitForSecondsRealtime(1);

		// Counts only rise by one per round and are reset only by RestartLevel or ReturnToMenu, so
		// an equality check is enough to detect the match end.
		if (_player1_WinCount == _roundsToWin || _player2_WinCount == _roundsToWin)
		{
			// adsCounter rises once per round reload and once per restart. The first match end at
			// 20 or more shows "video" and sets the static flag. A later match end at 40 or more
			// shows "rewardedVideo", zeroes the counter and clears the flag. Between 20 and 39
			// with the flag set, no ad is shown.
			if (PlayerPrefs.GetInt("noads") == 0)
			{
				if (PlayerPrefs.GetInt("adsCounter") >= 20 && !_isShowedNormalVideo)
				{
					if (Advertisement.IsReady("video"))
					{
						Advertisement.Show("video");
					}

					_isShowedNormalVideo = true;
				}
				else if (PlayerPrefs.GetInt("adsCounter") >= 40 && _isShowedNormalVideo)
				{
					if (Advertisement.IsReady("rewardedVideo"))
					{
						Advertisement.Show("rewardedVideo");
					}

					PlayerPrefs.SetInt("adsCounter", 0);

					_isShowedNormalVideo = false;
				}
			}

			_audioSource.volume = 1f;
			_audioSource.PlayOneShot(_clips[0]);

			// Slides the joysticks out to each side using unscaled time, because game time is
			// slowed.
			_joystick1.GetComponent<RectTransform>().DOAnchorPosX(-200, 0.5f).SetUpdate(true);
			if (!_playWithAi) _joystick2.GetComponent<RectTransform>().DOAnchorPosX(200, 0.5f).SetUpdate(true);

			yield return new WaitForSecondsRealtime(0.5f);

			_audioSource.PlayOneShot(_clips[0]);

			_scoreBG.GetComponent<RectTransform>().DOAnchorPosY(50, 0.5f).SetUpdate(true);

			yield return new WaitForSecondsRealtime(0.5f);

			_audioSource.PlayOneShot(_clips[1]);

			_gameOverBG.GetComponent<RectTransform>().DOAnchorPosY(0, 1).SetEase(Ease.OutCubic).SetUpdate(true);

			_gameOverBG.transform.Find("WinnerBG/WinnerText").GetComponent<Text>().text = (_player1_WinCount > _player2_WinCount) ? "Player 1 Win!" : "Player 2 Win";
			_gameOverBG.transform.Find("KillCountBG/ScoreText").GetComponent<Text>().text = _player1_WinCount.ToString() + " : " + _player2_WinCount.ToString();

			int earnedMoney;

			// Example with _roundsToWin 3: an AI match gives 30 for a player 1 win and 10 for a
			// loss, and a two-player match gives 12.
			if (_playWithAi)
			{
				if (_player1_WinCount == _roundsToWin)
				{
					earnedMoney = _roundsToWin * 10;
				}
				else
				{
					earnedMoney = 10;
				}
			}
			else
			{
				earnedMoney = _roundsToWin * 4;
			}

			_gameOverBG.transform.Find("DollarBG/MoneyText").GetComponent<Text>().text = "+ " + earnedMoney;

			// Adds the reward to the persistent money total.
			PlayerPrefs.SetInt("money", PlayerPrefs.GetInt("money") + earnedMoney);

			yield return new WaitForSecondsRealtime(0.3f);

			_audioSource.PlayOneShot(_clips[1]);
		}
		else
		{
			// When the match is not over, full speed is restored and the scene reloads after 2 s.
			// The static counts carry the score into the next round.
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.01f * Time.timeScale;

			yield return new WaitForSeconds(2);

			PlayerPrefs.SetInt("adsCounter", PlayerPrefs.GetInt("adsCounter") + 1);

			SceneManager.LoadScene(SceneManager.GetActiveScene().name);
		}
	}

	// This function is for UI restart level
	public void RestartLevel()
	{
		// A restart also advances the ad counter. The counts must be zeroed by hand because they
		// are static and would otherwise survive the reload.
		PlayerPrefs.SetInt("adsCounter", PlayerPrefs.GetInt("adsCounter") + 1);

		_audioSource.PlayOneShot(_clips[3]);

		Time.timeScale = 1f;
		Time.fixedDeltaTime = 0.01f * Time.timeScale;

		_player1_WinCount = 0;
		_player2_WinCount = 0;



		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}

	// This function is for UI return to scene Main Menu
	public void ReturnToMenu()
	{
		_audioSource.PlayOneShot(_clips[3]);

		Time.timeScale = 1f;
		Time.fixedDeltaTime = 0.01f * Time.timeScale;

		_player1_WinCount = 0;
		_player2_WinCount = 0;

		// Leaving for the menu also resets the static counts, so the next match starts at 0 : 0.
		SceneManager.LoadScene("Menu");
	}


	/// <summary>
	/// These statics are set before this scene loads and persist across loads. Start applies them
	/// only when they are non-null.
	/// </summary>
	public static Mesh _player1_Mesh, _player2_Mesh;
	public static Material _player1_Material, _player2_Material;

	/// <summary>
	/// Persists across scenes and records which of the two ad types is due next.
	/// </summary>
	public static bool _isShowedNormalVideo = false;

	public static int _roundsToWin = 0;

	[HideInInspector]
	public bool _isGameEnd;

	bool _playWithAi = false;

	public static bool _isFirstTime = true;

	/// <summary>
	/// Static, so round wins accumulate across scene reloads within one match.
	/// </summary>
	static int _player1_WinCount;
	static int _player2_WinCount;

	Text _player1_Text, _player2_Text;

	GameObject _gameOverBG, _gamePauseBG;

	GameObject _scoreBG;

	AudioSource _audioSource;
	/// <summary>
	/// Indices used here: 0 and 1 for game-over sounds, 2 for the background music track, 3 for
	/// button clicks and 4 for resuming from pause.
	/// </summary>
	public AudioClip[] _clips;

	// Tutorial
	GameObject[] _tutorialSlides;
	Text _pageNumText;
	int _currentTutorialSlide = 0;
	int _currentActiveSlide = 0;

	// Joysick 1
	GameObject _joystick1;
	// Joystick 2
	GameObject _joystick2;

	GameObject _pauseButton;
}
