/*
 * Drives a computer-controlled footballer. Each Update aims the NavMeshAgent at the ball, or at
 * the fixed point (-21, 0, 3) while holding it, and copies the agent's horizontal velocity into
 * the walk inputs. FixedUpdate turns those inputs into Rigidbody velocity. When the inputs drop to
 * zero, LateUpdate acts once: a held ball is kicked toward the object named "LGate", otherwise the
 * character teleports or is thrown forward as a ragdoll. _isFalling, set by OnFalling and cleared
 * by OnGetUp, halts both movement and actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using RootMotion.Dynamics;

public class FootballModePlayerAIController : MonoBehaviour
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
    private NavMeshAgent _agent;

    private bool _isSecondPlayer;
    private string _secondPlayerPostfix;

    private float _horizontalWalk;
    private float _verticalWalk;
    
    private Transform _enemyTransform;

    private float _angleVel;
    private float _distanceToShoot;

    private bool _isAlreadyJumped;
    private bool _isAlreadyKicked;
    private bool _isFirstTime = true;




    void Start()
    {
        // This is a global physics setting, so it turns off collisions between every pair of
        // objects on layer 8, not only this character.
        Physics.IgnoreLayerCollision(8, 8, true);
        _rb = GetComponent<Rigidbody>();
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _isSecondPlayer = name == "Player 2" ? true : false;
        _secondPlayerPostfix = _isSecondPlayer ? "_2" : string.Empty;
        _soccerBallRigidBody = GameObject.Find("Soccer Ball").GetComponent<Rigidbody>();
        _agent = GetComponent<NavMeshAgent>();
        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        // The int overload is used, so the maximum is exclusive and the result is a whole number
        // from 5 to 19.
        _distanceToShoot = UnityEngine.Random.Range(5, 20);
        // AIMakeWaypoint stops the chase within 2 units of this transform while the ball is not
        // held.
        _enemyTransform = GameObject.FindGameObjectWithTag("Character 1").transform;
    }

    private void FixedUpdate()
    {
        PhysicsProcess();
    }

    private void Update()
    {
        // Anything that drops below y = 0 is put back at (0, 1, 0).
        if (transform.position.y < 0)
        {
            transform.position = Vector3.zero + Vector3.up;
        }

        AIMakeWaypoint();
    }

    private void LateUpdate()
    {
        TransfromProcess();
    }

    private void PhysicsProcess()
    {
        // && binds tighter than ||, so this reads as (no input) or falling; keeping velocity.y
        // lets gravity still act.
        if (_horizontalWalk == 0 && _verticalWalk == 0 || _isFalling)
        {
            _rb.velocity = new Vector3(0, _rb.velocity.y, 0);
            return;
        }
        // Example: agent velocity (2, 0, 1) with _walkSpeed 3 gives a Rigidbody velocity of (6,
        // vy, 3).
        _rb.velocity = new Vector3(_horizontalWalk * _walkSpeed, _rb.velocity.y, _verticalWalk * _walkSpeed);
    }

    private void AIMakeWaypoint()
    {
        // The destination is reset every frame, so the agent follows the moving ball.
        _agent.SetDestination(_isHoldingBall ? new Vector3(-21, 0, 3) : _soccerBallRigidBody.transform.position);

        // There are three stop cases: holding the ball and within _distanceToShoot of (-21, 0, 3);
        // not holding it and within 2 units of the opponent; or the game has ended. Zeroed inputs
        // are what TransfromProcess treats as the signal to kick or jump.
        if (Vector3.Distance(transform.position, new Vector3(-21, 0, 3)) < _distanceToShoot && _isHoldingBall || Vector3.Distance(transform.position, _enemyTransform.position) < 2 && !_isHoldingBall || _gameManager._isGameEnd == true)
        {
            _horizontalWalk = 0;
            _verticalWalk = 0;
            _animator.SetFloat("speed", 0);
            return;
        }

        _horizontalWalk = _agent.velocity.x;
        _verticalWalk = _agent.velocity.z;
        // The animator speed is the length of the agent's horizontal velocity.
        _animator.SetFloat("speed", new Vector3(_horizontalWalk, 0, _verticalWalk).magnitude);
    }

    private void TransfromProcess()
    {
        if (_isFalling) return;
        if (_horizontalWalk == 0 && _verticalWalk == 0)
        {
            // _isFirstTime stays true until the first frame with movement, so standing still at
            // the start triggers nothing.
            if (_isFirstTime) return;
            // The kick fires once per stop, because _isAlreadyKicked is cleared only when movement
            // resumes.
            if (_isHoldingBall && !_isAlreadyKicked)
            {
                // Rotate
                transform.LookAt(GameObject.Find("LGate").transform.position);
                // Multiplying by Vector3.up keeps only the yaw from LookAt, so the body stays
                // upright.
                transform.eulerAngles = Vector3.Scale(transform.eulerAngles, Vector3.up);
                // A new shooting distance is drawn for the next possession.
                _distanceToShoot = UnityEngine.Random.Range(5, 20);

                // Ball detach
                transform.Find("BallTrigger").GetComponent<PlayMakerFSM>().SendEvent("DETACH BALL");
                transform.Find("BallTrigger").GetComponent<PlayMakerFSM>().SendEvent("SEARCH FOR BALL");
                // The ball is brought to rest so the kick impulse alone decides its flight.
                _soccerBallRigidBody.angularVelocity = Vector3.zero;
                _soccerBallRigidBody.velocity = Vector3.zero;
                // With the teleport object active, the kick is stronger and flatter. For example,
                // with _kickForce 10 the teleport kick gives 20 forward and 3 up, while the normal
                // kick gives 10 forward and 3 up.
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

                // Setting _isAlreadyJumped here keeps the jump branch from firing on the next
                // still frame.
                _isAlreadyJumped = true;
                _isAlreadyKicked = true;

                StartCoroutine(WaitForSmokeEnd());
            }
            else if (!_isAlreadyJumped && !_isFalling)
            {
                // The flags are set before the early returns below, so a blocked teleport is not
                // retried until the character moves again.
                _isAlreadyJumped = true;
                _isAlreadyKicked = true;
                if (transform.parent.Find("Teleport/ShadowTeleportEnter").gameObject.activeInHierarchy)
                {
                    // The ray starts 1.5 units up, is tilted upward and reaches 6 units. A hit on
                    // a "Ground"-tagged collider cancels the teleport.
                    if (Physics.Raycast(transform.position + transform.up * 1.5f, transform.forward * 10 + transform.up * 1.5f, out RaycastHit hit, 6) && hit.collider.gameObject.tag == "Ground") return;
                    // While the enter effect is still playing, a new teleport is not started.
                    if (transform.parent.Find("Teleport/ShadowTeleportEnter").GetComponent<ParticleSystem>().isPlaying) return;
                    _audioSource.volume = 1;
                    _audioSource.PlayOneShot(_clips[3]);
                    StartCoroutine(WaitForTeleportation());
                    
                }
                else
                {
                    // Without the teleport, the puppet is unpinned and Spine_02 gets a 600 forward
                    // impulse, throwing the ragdoll ahead.
                    transform.parent.Find("Behaviours/Puppet").GetComponent<RootMotion.Dynamics.BehaviourPuppet>().SetState(RootMotion.Dynamics.BehaviourPuppet.State.Unpinned);
                    _puppetMaster.transform.Find("Hips/Spine_01/Spine_02").GetComponent<Rigidbody>().AddForce(transform.forward * 600, ForceMode.Impulse);
                }
            }
            return;
        }

        _isAlreadyJumped = false;
        _isAlreadyKicked = false;
        _isFirstTime = false;
    }

    public void OnFalling()
    {
        // The audio pitch is randomised to between 0.8 and 1.2 for the fall sound, and a held ball
        // is released through the BallTrigger FSM.
        _isFalling = true;
        _audioSource.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
        _audioSource.PlayOneShot(_clips[1]);
        if (_isHoldingBall)
        {
            transform.Find("BallTrigger").GetComponent<PlayMakerFSM>().SendEvent("DETACH BALL");
        }
    }

    public void OnGetUp()
    {
        _isFalling = false;
        // Ball search is re-armed so the character can pick the ball up again.
        transform.Find("BallTrigger").GetComponent<PlayMakerFSM>().SendEvent("SEARCH FOR BALL");
        _animator.SetBool("grab", false);
    }


    public void FootStepSound(int moveType)
    {
        if (moveType == 0)
        {
            // Steps of type 0 stay silent above half walk speed. For example, with _walkSpeed 4, a
            // speed of 2.5 is over 2, so no sound plays. Other move types always play.
            if (_rb.velocity.magnitude > _walkSpeed / 2)
                return;
        }

        _audioSource.volume = 0.3f;
        _audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
        _audioSource.PlayOneShot(_clips[0]);
    }

    IEnumerator WaitForSmokeEnd()
    {
        // Play(false) and Stop(false) affect only the ball's Smoke system, not its children.
        _soccerBallRigidBody.transform.Find("Smoke").GetComponent<ParticleSystem>().Play(false);
        yield return new WaitForSeconds(1f);
        _soccerBallRigidBody.transform.Find("Smoke").GetComponent<ParticleSystem>().Stop(false);
    }

    IEnumerator WaitForTeleportation()
    {
        // The enter effect plays at the current spot. After 0.1 s the mesh and PuppetMaster are
        // hidden and the body moves 5 units forward. The exit effect plays 0.1 s later, and
        // everything is shown again after another 0.1 s.
        transform.parent.Find("Teleport/ShadowTeleportEnter").position = transform.position;
        transform.parent.Find("Teleport/ShadowTeleportEnter").GetComponent<ParticleSystem>().Play(false);
        yield return new WaitForSeconds(0.1f);
        // _isFalling is checked only here, so falling during the first wait cancels the move.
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
