/*
 * Moves a walking character and lets it board cars. Update reads the stick axes, using the "_2"
 * suffix for the object tagged "Character 2", drives the animator's speed and turns the body
 * toward the input direction relative to the camera. FixedUpdate then sets the horizontal
 * rigidbody velocity from the same stored axes. While _isFalling is set by OnFalling, steering and
 * walking stop until OnGetUp clears it. DoAction uses the _actionObject set by a car's trigger
 * either to enter the car and aim the sibling virtual camera at it, or to leave and aim the camera
 * back.
 */
using UnityEngine;
using Cinemachine;
using RootMotion.Dynamics;
using CnControls;

public class SandboxPlayerControllerScript : MonoBehaviour
{
	#region Private variables
    private Rigidbody _rb;
	private Animator _animator;
    private AudioSource _audioSource;
	private EditorManagerScript _gameManager;
	#endregion

    #region Public variables
    public GameObject _actionButton;
    public Transform _camera;
    public AudioClip[] _clips;
    public PuppetMaster _puppetMaster;
    public PuppetMaster.StateSettings _stateSettings;
    public float _walkSpeed;

    private bool _isSecondPlayer;
    private bool _isFalling;

    private string _secondPlayerPostfix;
	#endregion

    #region Private methods
    void Start()
    {
		// This is a global physics setting: objects on layer 8 stop colliding with each other, and
		// every instance sets it again with the same value.
		Physics.IgnoreLayerCollision(8, 8, true);

        _rb = GetComponent<Rigidbody>();
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        // The tag decides which player this is, and the postfix then selects that player's input
        // axes.
        _isSecondPlayer = tag == "Character 2"? true : false;
        _secondPlayerPostfix = _isSecondPlayer ? "_2" : string.Empty;

        _gameManager = GameObject.Find("GameManager").GetComponent<EditorManagerScript>();
    }

	/// <summary>
	/// Update writes these values and FixedUpdate reads them, so physics always uses the input of
	/// the latest frame.
	/// </summary>
	float _horizontalWalk, _verticalWalk;

    void Update()
	{
		// Press escape for game pause
		if(!_isSecondPlayer && Time.timeScale == 1f && Input.GetKeyDown(KeyCode.Escape))
		{
			_gameManager.GamePause();
		}

		// Get input 
        PlayerInput();
    }

    void FixedUpdate()
    {
        PhysicsProcess();
    }

    void PhysicsProcess()
    {
        // The vertical velocity is kept so gravity still acts while horizontal motion stops. With
        // walkSpeed 4 and input (0.5, 1) the velocity becomes (2, y, 4), along the world axes.
        if ((_horizontalWalk == 0 && _verticalWalk == 0) || _isFalling)
        {
            _rb.velocity = new Vector3(0, _rb.velocity.y, 0);
            return;
        }
        _rb.velocity = new Vector3(_horizontalWalk * _walkSpeed, _rb.velocity.y, _verticalWalk * _walkSpeed);
    }

    /// <summary>
    /// SmoothDampAngle keeps its velocity state here between frames.
    /// </summary>
    float angleVel = 0;

	void PlayerInput()
    {
		_horizontalWalk = CnInputManager.GetAxis("Horizontal" + _secondPlayerPostfix);
        _verticalWalk = CnInputManager.GetAxis("Vertical" + _secondPlayerPostfix);

		// Walk manager
		_animator.SetFloat("speed", new Vector3(_horizontalWalk, 0, _verticalWalk).magnitude);

		// Speed was already sent to the animator, so idle still sets it to 0 before this early
		// return.
		if(_isFalling || (_horizontalWalk == 0 && _verticalWalk == 0)) return;
		
		// The stick is treated as (h, v, 0) and rotated by the camera, so for a tilted camera the
		// vertical input gains the z component used for heading.
		Vector3 localPlayerRotation = _camera.transform.rotation * new Vector3(_horizontalWalk, _verticalWalk, 0);
		// This is the current yaw in degrees from +Z, so a body facing +X gives 90.
		float desttinationAngle = Mathf.Atan2(transform.forward.x, transform.forward.z) * Mathf.Rad2Deg;
		float toMoveDirection = Mathf.Atan2(localPlayerRotation.x, localPlayerRotation.z) * Mathf.Rad2Deg;
		// The yaw eases toward the target over about 0.1 s and wraps correctly across ±180; the
		// rotation is replaced by this yaw alone.
		float angle = Mathf.SmoothDampAngle(desttinationAngle, toMoveDirection, ref angleVel, 0.1f);
		transform.rotation = Quaternion.AngleAxis(angle, Vector3.up);
    }

    Coroutine _snowballCoroutine;
    #endregion

    #region Public methods
    public void Death()
    {
		// After the game has ended, further deaths are ignored, so GameEnd is called once and the
		// puppet is killed once.
		if(_gameManager._isGameEnd) return;
		_gameManager.GameEnd();

		// Puppet to dead state
		_puppetMaster.Kill(_stateSettings);
		// The muscle damper is raised right after Kill for the dead ragdoll.
		_puppetMaster.muscleDamper = 10f;

		// Animation to dead state
		_animator.SetTrigger("dead");
    }

    public void OnFalling()
    {
        _isFalling = true;

		// Play sound
		_audioSource.pitch = Random.Range(0.8f, 1.2f);
		// The fall sound uses index 1, so _clips needs at least two entries.
		_audioSource.PlayOneShot(_clips[1]);
    }

    public void OnGetUp()
    {
        _isFalling = false;
    }
    
    public void FootStepSound(int moveType)    // Wreste dar - 0; Dawying dar - 1
	{
        if (moveType == 0)
        {
            // For moveType 0, the step sound is skipped above half the walking speed; with
            // walkSpeed 4 that means above 2. Any other moveType always plays.
            if (_rb.velocity.magnitude > _walkSpeed / 2f) return;
        }
		
		// Play sound
		_audioSource.pitch = Random.Range(0.9f, 1.1f);
		_audioSource.PlayOneShot(_clips[0]);
	}

    /// <summary>
    /// A car's trigger callbacks set and clear this value.
    /// </summary>
    [HideInInspector] public GameObject _actionObject;
    /// <summary>
    /// The camera's local angles are saved on entering a car so leaving can restore them.
    /// </summary>
    Vector3 previousRotation;

    public void DoAction()
    {
        // The name must be at least four characters long or Substring throws. Only the "CCar"
        // prefix is handled, and any other prefix does nothing.
        switch (_actionObject.name.Substring(0, 4))
		{
			case "CCar":
				if(!_actionObject.GetComponent<SandboxCarControllerScript>()._isUnderControl) // Take control
				{
					// The parent is passed because it holds Player, PuppetMaster and VirtualCamera
					// as siblings.
					_actionObject.GetComponent<SandboxCarControllerScript>().TakeControl(transform.parent.gameObject);

					// Camera 
					transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().m_Follow = _actionObject.transform;
					transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().m_LookAt = _actionObject.transform;
					// The car view sits 10 units up and 10 back, steeply tilted at 60 degrees and
					// turned 90 degrees.
					transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset = new Vector3(0, 10, -10);
					transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineTransposer>().m_BindingMode = CinemachineTransposer.BindingMode.LockToTargetWithWorldUp;
					previousRotation = transform.parent.Find("VirtualCamera").transform.localEulerAngles;
					transform.parent.Find("VirtualCamera").transform.localEulerAngles = new Vector3(60,90,0);
				}
				else // Exit control
				{
					_actionObject.GetComponent<SandboxCarControllerScript>().ExitControl(transform.parent.gameObject);

					// Camera
					transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().m_Follow = gameObject.transform;
					transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().m_LookAt = gameObject.transform;
					// The walking view offset and binding mode are restored along with the saved
					// angles.
					transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset = new Vector3(0, 16, -9);
					transform.parent.Find("VirtualCamera").GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineTransposer>().m_BindingMode = CinemachineTransposer.BindingMode.LockToTargetOnAssign;
					transform.parent.Find("VirtualCamera").transform.localEulerAngles = previousRotation;
				}
				break;
		}
	}
    #endregion

    #region Trigger Behaviour
    private void OnTriggerEnter(Collider other)
    {
        // Touching any collider tagged "DeathTrigger" kills the player, with Death's guard
        // preventing repeats.
        if (other.tag == "DeathTrigger")
        {
            Death();
        }
    }
    #endregion
}
