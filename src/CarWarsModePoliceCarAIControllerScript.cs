/*
 * Drives an AI police car that chases one player. Each frame a NavMeshAgent on the child "AI"
 * plans a path to the object tagged "Character " plus _playerEnemy, and the agent's desired
 * velocity, turned into the car's own space, sets WheelDrive steering, torque and hand brake. Each
 * physics step the car is pushed upright when rolled too far, and put back at its start point if
 * it falls below y -5. Hits cut health much as they do for the player car, but with no healthbar,
 * glove or winner; at zero the car stops steering, explodes and turns its flashing lights off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;

public class CarWarsModePoliceCarAIControllerScript : MonoBehaviour
{
    public AudioClip[] _clips;

    /// <summary>
    /// Number appended to "Character " to form the chased player's tag, e.g. 1 looks for "Character
    /// 1".
    /// </summary>
    public int _playerEnemy;
    public float _health = 50;

    private float _maxHealth;
    private Transform _playerTransform;
    /// <summary>
    /// Spawn point, reused whenever the car falls below y -5.
    /// </summary>
    private Vector3 _startPosition;
    private ParticleSystem _sparkleFX;
    private ParticleSystem _smokeFX;
    private ParticleSystem _waterFX;
    private ParticleSystem _explosionFX;
    private Material _carMaterial;
    private NavMeshAgent _agent;
    private AudioSource _audioSource;
    private WheelDrive _wheelDrive;
    private Rigidbody _rb;
    private bool _isTorqued;
    void Start()
    {
        _maxHealth = _health;

        _audioSource = GetComponent<AudioSource>();
        // The chased player is looked up once, so the target is fixed from Start on.
        _playerTransform = GameObject.FindGameObjectWithTag("Character " + _playerEnemy.ToString()).transform;
        _agent = transform.Find("AI").GetComponent<NavMeshAgent>();
        _wheelDrive = GetComponent<WheelDrive>();
        _rb = GetComponent<Rigidbody>();
        _sparkleFX = transform.Find("SparkleFX").GetComponent<ParticleSystem>();
        _smokeFX = transform.Find("FX_Smoke").GetComponent<ParticleSystem>();
        _waterFX = transform.Find("WaterFX").GetComponent<ParticleSystem>();
        _explosionFX = transform.Find("ExplosionFX").GetComponent<ParticleSystem>();
        _carMaterial = transform.Find("CarChasse").GetComponent<MeshRenderer>().material;

        // Each light pulses to intensity 5 and back every 0.5 s without end; the second starts 0.5
        // s later, so the two alternate.
        transform.Find("Flasher 1").GetComponent<Light>().DOIntensity(5f, 0.5f).SetLoops(-1, LoopType.Yoyo);
        transform.Find("Flasher 2").GetComponent<Light>().DOIntensity(5f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetDelay(0.5f);

        _startPosition = transform.position;
    }
    
    void Update()
    {
        // Dead: both light intensities are set to 0 each frame and steering stops, leaving
        // WheelDrive with the values set at death.
        if(_health <= 0)
        {
            transform.Find("Flasher 1").GetComponent<Light>().intensity = 0;
            transform.Find("Flasher 2").GetComponent<Light>().intensity = 0;

            return;
        }

        GenerateWayPoint();
    }

    private void FixedUpdate()
    {
        PhysicsProcess();
    }

    private void PhysicsProcess()
    {
        // Same roll righting as the player car: past 85 degrees of roll, torque about the right
        // axis every step, and on recovery the z spin is cut to a quarter.
        if (Mathf.Abs(transform.eulerAngles.z > 180 ? transform.eulerAngles.z - 360 : transform.eulerAngles.z) > 85)
        {
            _rb.AddTorque(transform.TransformDirection(Vector3.right) * 100);
            _isTorqued = true;
        }
        else if (_isTorqued)
        {
            _rb.angularVelocity = new Vector3(_rb.angularVelocity.x, _rb.angularVelocity.y, _rb.angularVelocity.z / 4);
            _isTorqued = false;
        }

        // Fall reset: back to the start point, with no velocity or spin and upright rotation;
        // health is not restored.
        if (transform.position.y < -5f)
        {
            transform.position = _startPosition;
            _rb.velocity = Vector3.zero;
            _rb.angularVelocity = Vector3.zero;
            transform.rotation = Quaternion.identity;
            _wheelDrive.torque = 0;
        }
    }

    private void GenerateWayPoint()
    {
        // The child agent is snapped back to the car's origin and to world-zero rotation each
        // frame, so its path and desired velocity start from where the car is now.
        _agent.transform.localPosition = Vector3.zero;
        _agent.transform.eulerAngles = Vector3.zero;

        _agent.SetDestination(_playerTransform.position);

        // In car space x is sideways and z is forward, so x drives steering and z drives torque; a
        // negative z gives reverse torque.
        Vector3 desiredValue = transform.InverseTransformDirection(_agent.desiredVelocity);

        // Steering eases 10 times the frame time towards the target each frame rather than
        // jumping.
        _wheelDrive.angle = Mathf.Lerp(_wheelDrive.angle, desiredValue.x * _wheelDrive.maxAngle, Time.deltaTime * 10f);
        // Turning raises drive: the factor |x|·maxTorque is held to 1..5, so straight ahead (x =
        // 0) gives desiredValue.z·maxTorque, and a sharp turn gives up to five times that.
        _wheelDrive.torque = desiredValue.z * _wheelDrive.maxTorque * Mathf.Clamp(Mathf.Abs(desiredValue.x) * _wheelDrive.maxTorque, 1, 5);

        // Within the agent's stopping distance of the player the hand brake is set; otherwise it
        // is released.
        if (Vector3.Distance(transform.position, _playerTransform.position) < _agent.stoppingDistance)
        {
            _wheelDrive.handBrake = _wheelDrive.brakeTorque;
        }
        else
        {
            _wheelDrive.handBrake = 0f;
        }
    }

    /// <summary>
    /// A rocket costs 25 health and gives an impulse of 1000 at the hit point; at zero the car
    /// explodes, but no result is declared.
    /// </summary>
    public void GetRocketDamage(Vector3 rocketVelocity, Vector3 rocketPosition)
    {
        if (_health <= 0)
            return;

        _rb.AddForceAtPosition(rocketVelocity.normalized * 1000, rocketPosition, ForceMode.Impulse);

        _health -= 25;

        if (_health <= 0)
        {
            _explosionFX.Play(true);
            _carMaterial.color = Color.black;
            _wheelDrive.torque = 0;
            _audioSource.PlayOneShot(_clips[2]);
        }
    }

    /// <summary>
    /// There is no health check and health is left unchanged; the fall check in PhysicsProcess
    /// resets a car that drops below y -5.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "DeathTrigger")
        {
            _waterFX.transform.position = new Vector3(transform.position.x, -4, transform.position.z);
            _waterFX.transform.parent = null;
            _waterFX.Play();
            _audioSource.PlayOneShot(_clips[1]);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (_health <= 0)
            return;

        if (collision.gameObject.GetComponent<Rigidbody>() != null)
        {
            // The faster car in a chassis hit takes damage, here with no minimum speed, e.g.
            // another car at speed 60 costs the cap of 50.
            if(collision.collider.name == "CarChasse" && collision.gameObject.GetComponent<Rigidbody>().velocity.magnitude > _rb.velocity.magnitude)
            {
                _health -= Mathf.Clamp(collision.gameObject.GetComponent<Rigidbody>().velocity.magnitude, 0, 50);

                if (!_sparkleFX.isPlaying)
                {
                    _sparkleFX.transform.position = collision.contacts[0].point;
                    _sparkleFX.Play();

                    _audioSource.pitch = Random.Range(0.8f, 1.2f);
                    _audioSource.PlayOneShot(_clips[0]);
                }

                if (_health <= 0)
                {
                    _explosionFX.Play(true);
                    _carMaterial.color = Color.black;
                    _wheelDrive.torque = 0;
                    _audioSource.PlayOneShot(_clips[2]);
                }
                else if (_health <= _maxHealth / 3)
                {
                    _smokeFX.Play();
                }
            }
            else
            {
                if (!_sparkleFX.isPlaying)
                {
                    _sparkleFX.transform.position = collision.contacts[0].point;
                    _sparkleFX.Play();

                    _audioSource.pitch = Random.Range(0.8f, 1.2f);
                    _audioSource.PlayOneShot(_clips[0]);
                }
            }
        }
        else if (_rb.velocity.magnitude > 10 && collision.collider.name != "WallCollider")
        {
            // Static hits above speed 10, except on WallCollider, cost half this car's speed
            // capped at 50.
            _health -= Mathf.Clamp(_rb.velocity.magnitude / 2, 0, 50);

            if (!_sparkleFX.isPlaying)
            {
                _sparkleFX.transform.position = collision.contacts[0].point;
                _sparkleFX.Play();

                _audioSource.pitch = Random.Range(0.8f, 1.2f);
                _audioSource.PlayOneShot(_clips[0]);
            }

            if (_health <= 0)
            {
                _explosionFX.Play(true);
                _carMaterial.color = Color.black;
                _wheelDrive.torque = 0;
                _audioSource.PlayOneShot(_clips[2]);
            }
            else if (_health <= _maxHealth / 3)
            {
                _smokeFX.Play();
            }
        }
    }

    /// <summary>
    /// Applies a torque of 500 about the right axis once per rendered frame while t counts down
    /// from 0.5 by the fixed time step, e.g. 25 frames at a 0.02 s step, then waits 2 s.
    /// </summary>
    private IEnumerator AddForceWithinTime()
    {
        float t = 0.5f;
        while (t > 0)
        {
            t -= Time.fixedDeltaTime;
            _rb.AddTorque(transform.TransformDirection(Vector3.right) * 500);
            yield return null;
        }

        yield return new WaitForSeconds(2);
    }
}
