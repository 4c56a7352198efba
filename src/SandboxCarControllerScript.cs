/*
 * Drives a car that a player can board. Start looks up the game manager, the wheel drive, the
 * rigidbody and several named children, and it throws if any of them is missing. Each frame,
 * Update stores the stick axes of the player in the car and converts them into torque, steering
 * angle and handbrake on the WheelDrive. The player controller's DoAction calls TakeControl and
 * ExitControl, which toggle _isUnderControl, hide or restore the player's character objects and
 * choose the axis-name suffix. The trigger callbacks offer the car to a nearby ragdoll through its
 * action button, and hits against bodies without a rigidbody play sparks and a sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Cinemachine;
using DG.Tweening;
using CnControls;
using RootMotion.Dynamics;
using UnityEngine.XR.WSA;
using Random = UnityEngine.Random;

public class SandboxCarControllerScript : MonoBehaviour
{
	#region Private variables
	private float _maxHealth;
	private Rigidbody _playerRigidBody;
	private EditorManagerScript _gameManager;
	private WheelDrive _wheelDrive;
	private ParticleSystem _sparkleFX, _smokeFX, _explosionFX;
	private Material _carMaterial;
	private AudioSource _audioSource;
	#endregion

	#region Public variables
	// Health
	public float _health = 50f;
	public AudioClip[] _clips;
	[HideInInspector] public bool _isSecondPlayer;
	#endregion

	#region Private methods
	// Start is called before the first frame update
	void Start()
	{
		_maxHealth = _health;
		// GameObject.Find returns null when no active object has this name, and the GetComponent
		// call then throws, so a "GameManager" object must exist before Start runs.
		_gameManager = GameObject.Find("GameManager").GetComponent<EditorManagerScript>();
		_audioSource = GetComponent<AudioSource>();
		_wheelDrive = GetComponent<WheelDrive>();

		// transform.Find only matches children by name or path, so the prefab must contain each of
		// these children.
		_sparkleFX = transform.Find("SparkleFX").GetComponent<ParticleSystem>();
		_smokeFX = transform.Find("FX_Smoke").GetComponent<ParticleSystem>();
		_explosionFX = transform.Find("ExplosionFX").GetComponent<ParticleSystem>();
		// Reading Renderer.material gives this renderer its own material instance, so changes to
		// it affect this car only.
		_carMaterial = transform.Find("CarChasse").GetComponent<MeshRenderer>().material;
		_playerRigidBody = GetComponent<Rigidbody>();
	}

	// Update is called once per frame
	void Update()
	{
		// Press escape for game pause
		if(!_isSecondPlayer && Time.timeScale == 1f && Input.GetKeyDown(KeyCode.Escape))
		{
			// Only the first player's car handles Escape, and only at normal time scale, so a game
			// that is already paused is not paused again.
			_gameManager.GamePause();
		}

		// Input is read before it is applied, so the drive acts on this frame's stick values.
		PlayerInput();
		CarJoystickController();
	}

	/// <summary>
	/// These values are shared by PlayerInput and CarJoystickController and are kept between
	/// frames; while nobody drives, they keep whatever was last written.
	/// </summary>
	float _horizontalInput, _verticalInput;

	void PlayerInput()
	{
		// Without a driver the axes are not read, so the car drives on the last stored values,
		// which ExitControl resets to zero.
		if(!_isUnderControl) return;

		_horizontalInput = CnInputManager.GetAxis("Horizontal" + _secondPlayerPostfix);
        _verticalInput = CnInputManager.GetAxis("Vertical" + _secondPlayerPostfix);
	}

	void CarJoystickController()
	{
		// Both axes must be exactly zero to count as idle: there is no torque, the wheels are
		// straight, and the full brakeTorque is applied as the handbrake so the car holds still.
		if(_horizontalInput == 0 && _verticalInput == 0)
		{
			_wheelDrive.torque = 0;
			_wheelDrive.angle = 0;
			_wheelDrive.handBrake = _wheelDrive.brakeTorque;
			return;
		}

		// Car controller
		_wheelDrive.handBrake = 0;
		// One player uses vertical as throttle and horizontal as steering. In two-player mode the
		// axes swap, with one of them negated for each player. For example, with maxAngle 30, the
		// second player pushing horizontal to 1 and vertical to 0.5 gives torque -1 and angle 15.
		if(_gameManager._isOnePlayer)
		{
			_wheelDrive.torque = _verticalInput;
			_wheelDrive.angle = _horizontalInput * _wheelDrive.maxAngle;
		}
		else
		{
			if(_isSecondPlayer)
			{
				_wheelDrive.torque = _horizontalInput * -1;
				_wheelDrive.angle = _verticalInput * _wheelDrive.maxAngle;
			}
			else
			{
				_wheelDrive.torque = _horizontalInput;
				_wheelDrive.angle = _verticalInput * -1 * _wheelDrive.maxAngle;
			}
		}
	}

	/// <summary>
	/// The angle is measured from +Y toward +X, with sine giving x and cosine giving y: 0 gives (0,
	/// 1) and π/2 gives (1, 0).
	/// </summary>
	public static Vector2 RadianToVector2(float radian)
	{
		return new Vector2(Mathf.Sin(radian), Mathf.Cos(radian));
	}
	/// <summary>
	/// 90 degrees becomes π/2 and gives about (1, 0).
	/// </summary>
	public static Vector2 DegreeToVector2(float degree)
	{
		return RadianToVector2(degree * Mathf.Deg2Rad);
	}
	#endregion

	#region Public methods
	/// <summary>
	/// GameObject.Find ignores inactive objects, so after the first call hides the camera, later
	/// calls return early and GameEnd runs only once.
	/// </summary>
	public void Death()
	{
		if(GameObject.Find("GameCamera") == null) return;
		GameObject.Find("GameCamera").SetActive(false);
		_gameManager.GameEnd();
}

	/// <summary>
	/// This is empty for the first player and "_2" for the second, and it is appended to the axis
	/// names.
	/// </summary>
	[HideInInspector] public string _secondPlayerPostfix;
	[HideInInspector] public bool _isUnderControl;
	
	/// <summary>Players take control of car.</summary>
	/// <param name="playerGameObject">Player game object.</param>
	public void TakeControl(GameObject playerGameObject)
	{
		// A car that already has a driver ignores further requests.
		if(_isUnderControl) return;
		_isUnderControl = true;

		// Both the ragdoll and the animated character are hidden while driving, so neither
		// collides with the car.
		playerGameObject.transform.Find("PuppetMaster").gameObject.SetActive(false);
		playerGameObject.transform.Find("Player").gameObject.SetActive(false);

		// Check for player 2
		_isSecondPlayer = playerGameObject.transform.Find("Player").tag == "Character 2" ? true : false;
		// PlayerInput appends this suffix, so the car reads the axes of whoever boarded it.
		_secondPlayerPostfix = _isSecondPlayer ? "_2" : string.Empty;
	}

	/// <summary>Players exit control of car.</summary>
	/// <param name="playerGameObject">Player game object.</param>
	public void ExitControl(GameObject playerGameObject)
	{
		// The last stick values are cleared, so the unoccupied car brakes.
		_isUnderControl = false;
		_horizontalInput = _verticalInput = 0;

		// Set player on left side of car
		playerGameObject.transform.Find("Player").position = transform.position + transform.TransformVector(Vector3.left * 2);
		// The character is placed two units to the car's local left, with the car's scale applied
		// by TransformVector, before it is reactivated.
		playerGameObject.transform.Find("Player").gameObject.SetActive(true);
		playerGameObject.transform.Find("PuppetMaster").gameObject.SetActive(true);
		// In one-player mode the character faces -90 degrees about Y; in two-player mode it faces
		// 0.
		if(_gameManager._isOnePlayer) playerGameObject.transform.Find("Player").localEulerAngles = Vector3.up * -90;
		else playerGameObject.transform.Find("Player").localEulerAngles = Vector3.up * 0;

		// Ragdoll on impact
		if(_playerRigidBody.velocity.magnitude > 5)
		{
			// Above 5 units per second the puppet is unpinned and its hips are thrown at five
			// times the car's velocity, so leaving at 8 units per second launches them at 40.
			playerGameObject.transform.Find("Behaviours/Puppet").GetComponent<BehaviourPuppet>().SetState(BehaviourPuppet.State.Unpinned);
			playerGameObject.transform.Find("PuppetMaster/Hips").GetComponent<Rigidbody>().velocity = _playerRigidBody.velocity * 5f;
		}
	}
    #endregion

	#region Collide Behaviour
	private void OnTriggerEnter(Collider other)
	{
		// The path runs from the collider up to its PuppetMaster, then to that object's parent,
		// then to the sibling "Player" that owns the controller.
		if(other.tag == "CharacterRagdoll 1" || other.tag == "CharacterRagdoll 2")
		{
			// A car that already has a driver does not show the button.
			if(_isUnderControl) return;

			// Show action button
			other.gameObject.GetComponentInParent<PuppetMaster>().transform.parent.Find("Player").GetComponent<SandboxPlayerControllerScript>()._actionButton.SetActive(true);
			other.gameObject.GetComponentInParent<PuppetMaster>().transform.parent.Find("Player").GetComponent<SandboxPlayerControllerScript>()._actionObject = gameObject;
		}
	}

	/// <summary>
	/// Leaving always hides the button and clears the target, even when the car is occupied, so
	/// DoAction stops referring to this car.
	/// </summary>
	private void OnTriggerExit(Collider other)
	{
		if(other.tag == "CharacterRagdoll 1" || other.tag == "CharacterRagdoll 2")
		{
			// Hide action button
			other.gameObject.GetComponentInParent<PuppetMaster>().transform.parent.Find("Player").GetComponent<SandboxPlayerControllerScript>()._actionButton.SetActive(false);
			other.gameObject.GetComponentInParent<PuppetMaster>().transform.parent.Find("Player").GetComponent<SandboxPlayerControllerScript>()._actionObject = null;
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Only bodies without a rigidbody, such as static scenery, spark. The effect is not
		// restarted while it is still playing, so sparks and sounds do not stack, and _clips needs
		// at least one entry.
		if(collision.gameObject.GetComponent<Rigidbody>() == null)
		{
			if(!_sparkleFX.isPlaying)
			{
				_sparkleFX.transform.position = collision.contacts[0].point;
				_sparkleFX.Play();

				_audioSource.pitch = Random.Range(0.8f, 1.2f);
				_audioSource.PlayOneShot(_clips[0]);
			}
		}
	}
	#endregion
}
