/*
 * Controls the computer fighter in teleport mode through the puppet's hips rigidbody. FixedUpdate
 * applies horizontal velocity from _horizontalInput, pins z to 0, and casts a ray along the hips'
 * right axis, kicking when it sees "CharacterRagdoll 1". Teleport drops the body at one of two
 * fixed x positions and launches it upward. WaitForMove then steers toward a randomly chosen side
 * until the hips pass that x. _isKicked is shared by PhysicsProcess and WaitForKickEnd, and it
 * blocks new kicks until the coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RootMotion.Dynamics;

public class TeleportModeAIControllerScript : MonoBehaviour
{
    Animator _animator;
    Rigidbody _hipsRigidBody;
    AudioSource _audioSource;
    GameManager _gameManager;

    public AudioClip[] _clips;
    public PuppetMaster _puppetMaster;
    public PuppetMaster.StateSettings _stateSettings;

    public float _floatSpeed;
    public float _rotateSpeed;

    float _horizontalInput;
    float _verticalInput;

    [HideInInspector]
    public bool _isKicking;
    bool _isKicked;
    [HideInInspector]
    public bool _wasKicked;
    RaycastHit _hitInfo;

    [HideInInspector]
    public string _animAttackPoseName;

    // Start is called before the first frame update
    void Start()
    {
        // With the third argument left at its default of true, collision among layer 8 objects is
        // switched off.
        Physics.IgnoreLayerCollision(8, 8);

        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        _hipsRigidBody = _puppetMaster.transform.Find("Hips").GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        PhysicsProcess();
    }

    void PhysicsProcess()
    {
        if (_wasKicked)
        {
            // While _wasKicked is set, the existing x velocity is kept, so the hit carries the
            // body instead of steering it.
            _hipsRigidBody.velocity = new Vector3(_hipsRigidBody.velocity.x, _hipsRigidBody.velocity.y, 0f);
        }
        else
        {
            _hipsRigidBody.velocity = new Vector3(_horizontalInput * _floatSpeed, _hipsRigidBody.velocity.y, 0f);
        }
        // Spin about z is the square of _verticalInput, so it is never negative; for example, -0.5
        // gives 0.25.
        _hipsRigidBody.angularVelocity = new Vector3(0f, 0f, _verticalInput * _verticalInput);

        // The hit is limited to 100 units by the distance argument.
        if (Physics.Raycast(_hipsRigidBody.transform.position, _hipsRigidBody.transform.TransformVector(Vector3.right) * 100f, out _hitInfo, 100f))
        {
            if (_hitInfo.collider.tag == "CharacterRagdoll 1" && !_isKicked)
            {
                _audioSource.PlayOneShot(_clips[0]);

                _isKicked = true;

                _animator.SetBool(_animAttackPoseName, true);
                _animator.SetBool("sitPose", false);
                // High spring and damping stiffen the ragdoll toward the kick pose; the values
                // below relax it again.
                _puppetMaster.muscleSpring = 1000f;
                _puppetMaster.muscleDamper = 10f;

                StartCoroutine(WaitForKickEnd());
            }
            else if (!_isKicked)
            {
                // Any other hit drops the pose; a running kick keeps it until WaitForKickEnd.
                _animator.SetBool(_animAttackPoseName, false);
                _animator.SetBool("sitPose", true);
                _puppetMaster.muscleSpring = 50f;
                _puppetMaster.muscleDamper = 0f;
            }
        }
    }

    public void Death()
    {
        if (_gameManager._isGameEnd)
        {
            return;
        }

        _gameManager.FirstPlayerWin();
        _puppetMaster.Kill(_stateSettings);
    }

    IEnumerator WaitForKickEnd()
    {
        // _isKicking marks a 0.1 s strike window, and the pose relaxes 0.2 s after that.
        _isKicking = true;

        yield return new WaitForSeconds(0.1f);
        _isKicking = false;


        yield return new WaitForSeconds(0.2f);
        _animator.SetBool(_animAttackPoseName, false);
        _animator.SetBool("sitPose", true);
        _puppetMaster.muscleSpring = 50f;
        _puppetMaster.muscleDamper = 0f;

        // New kicks stay blocked for a further 0.5 s, so 0.8 s in total after the kick began.
        yield return new WaitForSeconds(0.5f);

        _isKicked = false;
    }

    public void Teleport(string colliderName)
    {
        // The left trigger places the body at x 16.5, and any other name places it at x 8.5.
        if (colliderName == "PortalTriggerLeft")
        {
            _puppetMaster.gameObject.SetActive(false);
            transform.position = new Vector3(16.5f, -117f, -18f);
            _puppetMaster.gameObject.SetActive(true);
            _hipsRigidBody.velocity = new Vector3(0f, 70f, 0f);
        }
        else
        {
            _puppetMaster.gameObject.SetActive(false);
            transform.position = new Vector3(8.5f, -117f, -18f);
            _puppetMaster.gameObject.SetActive(true);
            _hipsRigidBody.velocity = new Vector3(0f, 70f, 0f);
        }

        // Random.Range with int bounds excludes the maximum, so the chosen portal is 0 or 1.
        StartCoroutine(WaitForMove(Random.Range(0, 2)));
    }

    IEnumerator WaitForMove(int portal)
    {
        // Portal 1 pushes right until the hips reach x 16.5, and portal 0 pushes left until x 8.5,
        // yielding once per frame. Input is cleared when the loop ends.
        if (portal == 1)
        {
            while (_hipsRigidBody.transform.position.x < 16.5f)
            {
                _horizontalInput = 1f;
                yield return null;
            }
        }
        else
        {
            while (_hipsRigidBody.transform.position.x > 8.5f)
            {
                _horizontalInput = -1f;
                yield return null;
            }
        }
        _horizontalInput = 0f;
    }
}
