/*
 * Drives a player-controlled footballer from CnControls axes, with "_2" appended to the axis names
 * for the object named "Player 2". Update reads the input, FixedUpdate converts it to Rigidbody
 * velocity, and LateUpdate turns the body toward the camera-relative direction. Releasing the
 * stick triggers one action: a kick in the current facing if the ball is held, otherwise a
 * teleport or a ragdoll lunge. _isFalling, toggled by OnFalling and OnGetUp, blocks both movement
 * and actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using RootMotion.Dynamics;

public class FootballModePlayerControllerScript : MonoBehaviour
{
    public AudioClip[] _clips;
    public PuppetMaster _puppetMaster;
    public PuppetMaster.StateSettings _stateSettings;
    
    public float _walkSpeed;
    public float _kickForce;
    
    
    [HideInInspector] public bool _isHoldingBall;
    [HideInInspector] public bool _isFalling;

    private Rigidbody _rb;
    private Rigidbody _soccerBallRigidBody;
    private Animator _animator;
    private AudioSource _audioSource;
    private GameManager _gameManager;

    private bool _isSecondPlayer;
    private string _secondPlayerPostfix;

    private float _horizontalWalk;
    private float _verticalWalk;

    private float _angleVel;

    private bool _isAlreadyJumped;
    private bool _isAlreadyKicked;
    private bool _isFirstTime = true;

    void Start()
    {
        // Collisions between all objects on layer 8 are disabled globally, not just for this
        // player.
        Physics.IgnoreLayerCollision(8, 8, true);
        _rb = GetComponent<Rigidbody>();
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _isSecondPlayer = name == "Player 2" ? true : false;
        // The suffix separates the two players' input axes, for example "Horizontal" and
        // "Horizontal_2".
        _secondPlayerPostfix = _isSecondPlayer ? "_2" : string.Empty;
        _soccerBallRigidBody = GameObject.Find("Soccer Ball").GetComponent<Rigidbody>();
        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
    }

    private void FixedUpdate()
    {
        PhysicsProcess();
    }

    private void Update()
    {
        if (transform.position.y < 0)
        {
            // A player below y = 0 is moved back to (0, 1, 0).
            transform.position = Vector3.zero + Vector3.up;
        }

        PlayerInput();
    }

    private void LateUpdate()
    {
        TransfromProcess();
    }

    private void PhysicsProcess()
    {
        // Because && binds tighter than ||, this reads as (no input) or falling; velocity.y is
        // kept so gravity still applies.
        if (_horizontalWalk == 0 && _verticalWalk == 0 || _isFalling)
        {
            _rb.velocity = new Vector3(0, _rb.velocity.y, 0);
            return;
        }
        // Example: inputs (1, 1) with _walkSpeed 5 give (5, vy, 5).
        _rb.velocity = new Vector3(_horizontalWalk * _walkSpeed, _rb.velocity.y, _verticalWalk * _walkSpeed);
    }

    private void PlayerInput()
    {
        _horizontalWalk = CnControls.CnInputManager.GetAxis("Horizontal" + _secondPlayerPostfix);
        _verticalWalk = CnControls.CnInputManager.GetAxis("Vertical" + _secondPlayerPostfix);
        // The speed is the raw input length, so a full diagonal gives about 1.41.
        _animator.SetFloat("speed", new Vector3(_horizontalWalk, 0, _verticalWalk).magnitude);
    }

    private void TransfromProcess()
    {
        if (_isFalling) return;
        if (_horizontalWalk == 0 && _verticalWalk == 0)
        {
            // Nothing fires until the player has moved at least once.
            if (_isFirstTime) return;
            // The ball goes along the current facing, and the kick happens once per release.
            if (_isHoldingBall && !_isAlreadyKicked)
            {
                // Ball detach
                transform.Find("BallTrigger").GetComponent<PlayMakerFSM>().SendEvent("DETACH BALL");
                transform.Find("BallTrigger").GetComponent<PlayMakerFSM>().SendEvent("SEARCH FOR BALL");
                _soccerBallRigidBody.angularVelocity = Vector3.zero;
                // The ball is stopped first so the impulse alone sets its path.
                _soccerBallRigidBody.velocity = Vector3.zero;
                // The teleport-mode kick uses double force with half the upward tilt. For example,
                // with _kickForce 10 it gives 20 forward and 3 up, against 10 and 3.
                if (transform.parent.Find("Teleport/ShadowTeleportEnter").gameObject.activeInHierarchy)
                {
                    _audioSource.volume = 1;
                    _audioSource.PlayOneShot(_clips[2]);
                    _soccerBallRigidBody.AddForce((transform.forward + transform.up * 0.15f) * _kickForce * 2, ForceMode.Impulse);
                }
                else
                {
                    _soccerBallRigidBody.AddForce((transform.forward + transform.up * 0.3f) * _kickForce, ForceMode.Impulse);
                }
                _isHoldingBall = false;

                _isAlreadyJumped = true;
                _isAlreadyKicked = true;
                StartCoroutine(WaitForSmokeEnd());

            }
            else if (!_isAlreadyJumped && !_isFalling)
            {
                // Both flags are latched before the checks below, so a cancelled teleport waits
                // for new movement.
                _isAlreadyJumped = true;
                _isAlreadyKicked = true;
                if (transform.parent.Find("Teleport/ShadowTeleportEnter").gameObject.activeInHierarchy)
                {
                    // The ray is tilted upward from 1.5 units high and limited to 6 units; hitting
                    // "Ground" cancels the teleport.
                    if (Physics.Raycast(transform.position + transform.up * 1.5f, transform.forward * 10 + transform.up * 1.5f, out RaycastHit hit, 6) && hit.collider.gameObject.tag == "Ground") return;

                    _audioSource.volume = 1;
                    _audioSource.PlayOneShot(_clips[3]);
                    StartCoroutine(WaitForTeleportation()); 
                }
                else
                {
                    // The puppet is unpinned and Spine_02 is pushed forward with a 600 impulse.
                    transform.parent.Find("Behaviours/Puppet").GetComponent<RootMotion.Dynamics.BehaviourPuppet>().SetState(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned);
                    _puppetMaster.transform.Find("Hips/Spine_01/Spine_02").GetComponent<Rigidbody>().AddForce(transform.forward * 600, ForceMode.Impulse);
                }
            }
            return;
        }

        // Any frame with input re-arms the kick and jump, and ends the start-up guard.
        _isAlreadyJumped = false;
        _isAlreadyKicked = false;
        _isFirstTime = false;
        
        // The camera rotation maps stick input into world space, so "up" means away from the view.
        Vector3 myMoveDirection = Camera.main.transform.rotation * new Vector3(_horizontalWalk, 0, _verticalWalk); 
        
        // Atan2(x, z) gives yaw in degrees from +z toward +x. For example, a world direction (1,
        // 0, 0) gives 90.
        float myAngle = Mathf.Atan2(transform.forward.x, transform.forward.z) * Mathf.Rad2Deg;
        float targetAngle = Mathf.Atan2(myMoveDirection.x, myMoveDirection.z) * Mathf.Rad2Deg;

        // SmoothDampAngle handles wrap-around at ±180 and settles in about 0.1 s. _angleVel must
        // persist between frames as its velocity state.
        float angle = Mathf.SmoothDampAngle(myAngle, targetAngle, ref _angleVel, 0.1f);
        
        // Only yaw is applied, so the character never tilts.
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.up);
    }

    public void OnFalling()
    {
        _isFalling = true;
        _audioSource.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
        // A held ball is dropped through the BallTrigger FSM when the player falls.
        _audioSource.PlayOneShot(_clips[1]);
        if (_isHoldingBall)
        {
            transform.Find("BallTrigger").GetComponent<PlayMakerFSM>().SendEvent("DETACH BALL");
        }
    }

    public void OnGetUp()
    {
        _isFalling = false;
        // Getting up re-arms ball search and clears the animator's "grab" flag.
        transform.Find("BallTrigger").GetComponent<PlayMakerFSM>().SendEvent("SEARCH FOR BALL");
        _animator.SetBool("grab", false);
    }


    public void FootStepSound(int moveType)
    {
        if (moveType == 0)
        {
            // Walking steps (type 0) are muted above half _walkSpeed; other move types always
            // sound.
            if (_rb.velocity.magnitude > _walkSpeed / 2)
                return;
        }

        _audioSource.volume = 0.3f;
        _audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        _audioSource.PlayOneShot(_clips[0]);
    }

    IEnumerator WaitForSmokeEnd()
    {
        // The ball smoke runs for 1 second after a kick.
        _soccerBallRigidBody.transform.Find("Smoke").GetComponent<ParticleSystem>().Play(false);
        yield return new WaitForSeconds(1f);
        _soccerBallRigidBody.transform.Find("Smoke").GetComponent<ParticleSystem>().Stop(false);
    }

    IEnumerator WaitForTeleportation()
    {
        // The enter effect plays, then after 0.1 s the player hides, jumps 5 units forward, shows
        // the exit effect and reappears 0.1 s later. Falling during the first wait cancels the
        // jump.
        transform.parent.Find("Teleport/ShadowTeleportEnter").position = transform.position;
        transform.parent.Find("Teleport/ShadowTeleportEnter").GetComponent<ParticleSystem>().Play(false);
        yield return new WaitForSeconds(0.1f);
        if (!_isFalling)
        {
            GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
            transform.parent.Find("PuppetMaster").gameObject.SetActive(false);
            transform.position += transform.forward * 5;
            yield return new WaitForSeconds(0.1f);
            transform.parent.Find("Teleport/ShadowTeleportExit").position = transform.position;
            transform.parent.Find("Teleport/ShadowTeleportExit").GetComponent<ParticleSystem>().Play(false);
            yield return new WaitForSeconds(0.1f);
            transform.parent.Find("PuppetMaster").gameObject.SetActive(true);
            GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;

        }
    }
}
