/*
 * Drives one player's car along a forward-scrolling road. Update reads the axes, with "_2" added
 * for "Player 2", and eases the car's yaw; FixedUpdate sets velocity from those axes, so forward
 * speed never falls below 60% of _maxSpeed. A car-to-car hit can start DriftAfterCollision, which
 * sets _lostControll so that Input and PhysicsProcess stand aside while the coroutine pushes the
 * car sideways. A DeathTrigger sets _isBroken, which this class never clears, so updates and later
 * hits stop. Death detaches the ragdoll and reports the other player's win.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CnControls;
using RootMotion.Dynamics;

public class TrafficModePlayerControllerScript : MonoBehaviour
{
    private bool _isBroken;
    private Rigidbody _playerRigidBody;
    private GameManager _gameManager;

    private PuppetMaster _puppetMaster;

    private ParticleSystem _sparkleFX;
    private ParticleSystem _waterFX;
    private ParticleSystem _explosionFX;
    private Material _carMaterial;
    private AudioSource _audioSource;
    public AudioClip[] _clips;

    public float _maxSpeed;
    public float _maxSidewaySpeed;
    public float _maxAngle;

    [HideInInspector]
    public bool _isSecondPlayer;
    [HideInInspector]
    public float _horizontalInput;
    [HideInInspector]
    public float _verticalInput;
    private string _secondPlayerPostfix;
    [HideInInspector]
    public bool _lostControll;

    void Start()
    {
        _isSecondPlayer = name == "Player 2" ? true : false;
        _secondPlayerPostfix = _isSecondPlayer ? "_2" : string.Empty;

        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        _audioSource = GetComponent<AudioSource>();
        _sparkleFX = transform.Find("SparkleFX").GetComponent<ParticleSystem>();
        _waterFX = transform.Find("WaterFX").GetComponent<ParticleSystem>();
        _explosionFX = transform.Find("ExplosionFX").GetComponent<ParticleSystem>();
        _carMaterial = transform.Find("CarChasse").GetComponent<MeshRenderer>().material;
        // The path is relative to this car, so the ragdoll must sit at Character/PuppetMaster
        // under it.
        _puppetMaster = transform.Find("Character/PuppetMaster").GetComponent<PuppetMaster>();
        _playerRigidBody = GetComponent<Rigidbody>();
    }

    void Update()
    {
        if (_isBroken)
        {
            return;
        }
        Input();
    }

    void FixedUpdate()
    {
        if (_isBroken)
        {
            return;
        }
        PhysicsProcess();
    }

    void PhysicsProcess()
    {
        if (_lostControll)
        {
            return;
        }
        // Forward speed uses two bands. Input below 0.8 is clamped to 0.6..0.8, so 0 or -1 still
        // gives 0.6 * _maxSpeed and the car never stops or reverses. Input of 0.8 or more is
        // clamped to 0.8..1, e.g. 0.9 gives 0.9 * _maxSpeed. Y velocity is forced to zero.
        if (_verticalInput < 0.8f)
        {
            // Sideways speed follows the horizontal axis, e.g. 0.5 gives half of _maxSidewaySpeed.
            _playerRigidBody.velocity = new Vector3(_maxSidewaySpeed * (_horizontalInput * _maxAngle / _maxAngle), 0, _maxSpeed * Mathf.Clamp(_verticalInput, 0.6f, 0.8f));
        }
        else
        {
            _playerRigidBody.velocity = new Vector3(_maxSidewaySpeed * (_horizontalInput * _maxAngle / _maxAngle), 0, _maxSpeed * Mathf.Clamp(_verticalInput, 0.8f, 1));
        }
    }

    void Input()
    {
        if (_lostControll)
        {
            return;
        }
        _horizontalInput = CnInputManager.GetAxis("Horizontal" + _secondPlayerPostfix);
        _verticalInput = CnInputManager.GetAxis("Vertical" + _secondPlayerPostfix);
        // Target yaw is input * _maxAngle when input is positive. Otherwise 360 is added, e.g.
        // -0.5 with _maxAngle 30 gives 345, the same heading as -15. LerpAngle eases toward it at
        // rate deltaTime * 10.
        transform.eulerAngles = new Vector3(0, Mathf.LerpAngle(transform.eulerAngles.y, _horizontalInput > 0 ? (_horizontalInput * _maxAngle) : (_horizontalInput * _maxAngle) + 360, Time.deltaTime * 10), 0);
    }

    public void Death()
    {
        // Once GameManager marks the game as ended, later deaths do nothing, so only one win is
        // reported.
        if (_gameManager._isGameEnd)
        {
            return;
        }
        // Unparenting the ragdoll means it no longer follows the car's transform.
        _puppetMaster.transform.parent = null;
        _puppetMaster.state = PuppetMaster.State.Dead;
        if (_isSecondPlayer)
        {
            _gameManager.FirstPlayerWin();
        }
        else
        {
            _gameManager.SecondPlayerWin();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (_isBroken)
        {
            return;
        }
        if (other.tag == "DeathTrigger")
        {
            // Death runs before _isBroken is set; the crash sound plays even if Death returned
            // early because the game had ended.
            Death();
            _audioSource.PlayOneShot(_clips[0]);
            _isBroken = true;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (_isBroken)
        {
            return;
        }
        if (collision.collider.name == "CarChasse")
        {
            // If the other car is already drifting, this hit is ignored entirely: no sparks, no
            // sound and no drift.
            if (collision.gameObject.GetComponentInParent<TrafficModePlayerControllerScript>()._lostControll)
            {
                return;
            }
            // Sparks and sound start only when the sparks are not already playing; the sparks are
            // placed at the first contact point.
            if (!_sparkleFX.isPlaying)
            {
                _sparkleFX.transform.position = collision.contacts[0].point;
                _sparkleFX.Play();
                _audioSource.pitch = Random.Range(0.8f, 1.2f);
                _audioSource.PlayOneShot(_clips[0]);
            }

            // This car drifts only when the other car pushes harder. If the other car is to the
            // right, its absolute steering must exceed this car's signed input. For example, other
            // steering -0.7 against this 0.2 gives 0.7 > 0.2, so this car drifts, hit from the
            // right.
            if (collision.transform.position.x > transform.position.x && (Mathf.Abs(collision.transform.GetComponentInParent<TrafficModePlayerControllerScript>()._horizontalInput)) > (_horizontalInput))
            {
                StartCoroutine(DriftAfterCollision(collision.transform.position.x > transform.position.x ));
            }
            else if (collision.transform.position.x < transform.position.x && (collision.transform.GetComponentInParent<TrafficModePlayerControllerScript>()._horizontalInput) > (Mathf.Abs(_horizontalInput)))
            {
                // Mirror case for a car on the left: its signed steering must exceed this car's
                // absolute input. The argument is then false, so the push goes toward +X.
                StartCoroutine(DriftAfterCollision(collision.transform.position.x > transform.position.x));
            }
        }
    }

    IEnumerator DriftAfterCollision(bool fromRightSide)
    {
        // Set first so Input and PhysicsProcess stop overwriting velocity and yaw while the drift
        // runs.
        _lostControll = true;
        // Forward speed is frozen at its value at the moment of impact for the whole drift.
        float currentSpeed = _playerRigidBody.velocity.z;
        float time = 0.5f;
        while (time > 0)
        {
            // This yields each frame and subtracts the frame time, so the drift lasts 0.5 s.
            time -= Time.deltaTime;
            // A hit from the right pushes toward -X, a hit from the left toward +X, both at full
            // sideways speed.
            _playerRigidBody.velocity = new Vector3(fromRightSide ? -_maxSidewaySpeed : _maxSidewaySpeed, 0, currentSpeed);
            // Yaw eases toward -_maxAngle, written as 360 - _maxAngle, or toward +_maxAngle,
            // matching the push direction.
            transform.eulerAngles = new Vector3(0, Mathf.LerpAngle(transform.eulerAngles.y, fromRightSide ? (-_maxAngle) + 360 : _maxAngle, Time.deltaTime * 10), 0);
            yield return null;
        }
        // Control returns, and the next FixedUpdate applies steering input again.
        _lostControll = false;
    }
}
