/*
 * Drives a human fighter in teleport mode through the puppet's hips rigidbody, reading the "_2"
 * axes when the object is named "Player 2". Update releases a kick whenever both axes are zero,
 * and FixedUpdate turns the same axes into hips velocity and spin in the XY plane. The kick
 * stiffens the puppet muscles, and WaitForKickEnd relaxes them after 0.3 s without clearing
 * _isKicked. Teleport relocates the body and launches it upward, and Death reports the opposite
 * side as winner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RootMotion.Dynamics;
using CnControls;

public class TeleportModePlayerControllerScript : MonoBehaviour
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

    bool _isSecondPlayer;
    string _secondPlayerPostfix;

    float _horizontalInput;
    float _verticalInput;

    [HideInInspector]
    public bool _isKicking;
    bool _isKicked;

    [HideInInspector]
    public string _animAttackPoseName;

    [HideInInspector]
    public bool _wasKicked;

    // Start is called before the first frame update
    void Start()
    {
        Physics.IgnoreLayerCollision(8, 8);

        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _isSecondPlayer = name == "Player 2" ? true : false;
        _secondPlayerPostfix = _isSecondPlayer ? "_2" : string.Empty;
        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        _hipsRigidBody = _puppetMaster.transform.Find("Hips").GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {
        CharacterInput();
    }

    private void FixedUpdate()
    {
        PhysicsProcess();
    }

    void CharacterInput()
    {
        _horizontalInput = CnInputManager.GetAxis("Horizontal" + _secondPlayerPostfix);
        _verticalInput = CnInputManager.GetAxis("Vertical" + _secondPlayerPostfix);

        // A released stick kicks once; _isKicked stops the kick from repeating on every idle
        // frame.
        if (_horizontalInput == 0f && _verticalInput == 0f && !_isKicked)
        {
            _audioSource.PlayOneShot(_clips[0]);

            _isKicked = true;

            _animator.SetBool(_animAttackPoseName, true);
            _animator.SetBool("sitPose", false);
            _puppetMaster.muscleSpring = 1000f;
            _puppetMaster.muscleDamper = 10f;

            StartCoroutine(WaitForKickEnd());
        }
        else if (Mathf.Abs(_horizontalInput) > 0f && Mathf.Abs(_verticalInput) > 0f)
        {
            _animator.SetBool(_animAttackPoseName, false);
            _animator.SetBool("sitPose", true);
            _puppetMaster.muscleSpring = 50f;
            _puppetMaster.muscleDamper = 0f;
            _isKicked = false;
        }
    }

    void PhysicsProcess()
    {
        if (_wasKicked)
        {
            // While _wasKicked is set, the current x velocity is kept instead of following the
            // stick.
            _hipsRigidBody.velocity = new Vector3(_hipsRigidBody.velocity.x, _hipsRigidBody.velocity.y, 0f);
        }
        else
        {
            _hipsRigidBody.velocity = new Vector3(_horizontalInput * _floatSpeed, _hipsRigidBody.velocity.y, 0f);
        }
        // The square of vertical input ignores the stick's sign; for example, -0.5 and 0.5 both
        // give a spin of 0.25.
        _hipsRigidBody.angularVelocity = new Vector3(0f, 0f, _verticalInput * _verticalInput);
    }

    public void Death()
    {
        // Once the game has ended, later deaths report no winner and leave the puppet unkilled.
        if (_gameManager._isGameEnd)
        {
            return;
        }

        if (_isSecondPlayer)
        {
            _gameManager.FirstPlayerWin();
        }
        else
        {
            _gameManager.SecondPlayerWin();
        }
        _puppetMaster.Kill(_stateSettings);
    }

    IEnumerator WaitForKickEnd()
    {
        _isKicking = true;

        yield return new WaitForSeconds(0.1f);
        _isKicking = false;

        // The pose relaxes 0.3 s after the kick, but _isKicked stays set until CharacterInput
        // clears it.
        yield return new WaitForSeconds(0.2f);
        _animator.SetBool(_animAttackPoseName, false);
        _animator.SetBool("sitPose", true);
        _puppetMaster.muscleSpring = 50f;
        _puppetMaster.muscleDamper = 0f;
    }

    public void Teleport(string colliderName)
    {
        // The left trigger places the body at x 16.5, and any other name at 8.5. The puppet is
        // inactive during the move, then the hips are launched upward at 70.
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
    }
}
