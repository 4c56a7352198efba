/*
 * Drives a computer-controlled car in the car wars mode and tracks its health, bonuses and
 * destruction. Each frame while it has health, it points a NavMesh agent child at the player and
 * turns the agent's desired velocity into steering, torque and handbrake on WheelDrive, while
 * FixedUpdate applies torque when the car rolls too far. Collisions, rockets and the death trigger
 * take health, update a healthbar image, and play effects and sounds. When health reaches zero,
 * Death hides the game camera and reports the first player's win to GameManager. Most handlers
 * return early once health is at or below zero, so a destroyed car takes no further damage or
 * bonuses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using DG.Tweening;

public class CarWarsModeAIControllerScript : MonoBehaviour {

    public float _health = 50.0f;
    /// <summary>
    /// Captured from the inspector value of _health in Start; every healthbar update fills it as
    /// _health / _maxHealth.
    /// </summary>
    private float _maxHealth;

    private Transform _playerTransform;
    private ParticleSystem _sparkleFX;
    private ParticleSystem _smokeFX;
    private ParticleSystem _waterFX;
    private ParticleSystem _explosionFX;
    private GameManager _gameManager;
    private Material _carMaterial;

    private NavMeshAgent _agent;
    private AudioSource _audioSource;
    /// <summary>
    /// Indexed by the code: 0 on impacts, 1 on hitting the death trigger, 2 on destruction, 3 on
    /// picking up a bonus.
    /// </summary>
    public AudioClip[] _clips;

    private Image _playerHealthbar;

    private WheelDrive _wheelDrive;
    private Rigidbody _rb;
    /// <summary>
    /// Set while roll correction torque is applied, so the angular velocity is damped once after
    /// the car comes back within range.
    /// </summary>
    private bool _isTorqued = false;

    #region BONUS VARIABLES
    private GameObject _repairEffect;
    private GameObject _boxGloveSphere;
    private GameObject _weapon;
    private bool _isBoxingGloveBonus = false;
    private bool _isRocketReady = false;
    #endregion

    private Tweener _tweener;

    void Start ()
    {
        _maxHealth = _health;
        _audioSource = GetComponent<AudioSource>();

        _playerTransform = GameObject.FindGameObjectWithTag("Character 1").transform;
        _playerHealthbar = GameObject.Find("Player_2 Healthbar").GetComponent<Image>();
        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        _agent = transform.Find("AI").GetComponent<NavMeshAgent>();
        _wheelDrive = GetComponent<WheelDrive>();
        _rb = GetComponent<Rigidbody>();

        _sparkleFX = transform.Find("SparkleFX").GetComponent<ParticleSystem>();
        _smokeFX = transform.Find("FX_Smoke").GetComponent<ParticleSystem>();
        _waterFX = transform.Find("WaterFX").GetComponent<ParticleSystem>();
        _explosionFX = transform.Find("ExplosionFX").GetComponent<ParticleSystem>();
        // Renderer.material returns an instance for this renderer, so blacking it on death colours
        // only this car.
        _carMaterial = transform.Find("CarChasse").GetComponent<MeshRenderer>().material;

        #region BONUS
        _repairEffect = GameObject.Find("RepairEffect");
        _boxGloveSphere = GameObject.Find("BoxGloveBonus");

        _weapon = transform.Find("Weapon").gameObject;
        // Hidden until a rocket bonus turns it on.
        _weapon.SetActive(false);

        #endregion
    }

    void Update ()
    {
        // Stops steering once destroyed; FixedUpdate still keeps running the roll check.
        if (_health <= 0.0f)
            return;

        GenerateWayPoint();
    }

    void FixedUpdate ()
    {
        PhysicsProcess();
    }

    void PhysicsProcess ()
    {
        #region Security For AI Rotation

        // Maps the z angle from 0..360 into -180..180, so 300 becomes -60 (no action) and 270
        // becomes -90, which passes 85 and adds torque around the car's local right axis on every
        // physics step while it stays past 85.
        if (Mathf.Abs(transform.eulerAngles.z > 180 ? transform.eulerAngles.z - 360 : transform.eulerAngles.z) > 85.0f)
        {
            _rb.AddTorque(transform.TransformDirection(Vector3.right) * 100.0f);
            _isTorqued = true;
        }
        else if (_isTorqued)
        {
            // Runs once after the roll comes back under 85, dividing only the z spin by four.
            _rb.angularVelocity = new Vector3(_rb.angularVelocity.x, _rb.angularVelocity.y, _rb.angularVelocity.z / 4.0f);
            _isTorqued = false;
        }

        #endregion
    }

    void GenerateWayPoint ()
    {
        #region AGENTS MOVEMENTS
        // Resets the agent child onto the car each frame, so its path starts from where the car
        // actually is.
        _agent.transform.localPosition = Vector3.zero;
        _agent.transform.eulerAngles = Vector3.zero;

        _agent.SetDestination(_playerTransform.position);

        // In car space, x is the sideways part of the wanted move, which steers, and z is the
        // forward part, which drives torque.
        var localDesiredVelocity = transform.InverseTransformDirection(_agent.desiredVelocity);
        // This runs in Update, so it eases by the frame time. At 50 frames a second, each call
        // moves the wheels a fifth of the way to the target angle.
        _wheelDrive.angle = Mathf.Lerp(_wheelDrive.angle, localDesiredVelocity.x * _wheelDrive.maxAngle, Time.deltaTime * 10.0f);
        // The multiplier is the sideways amount times maxTorque, clamped to 1..5; with maxTorque
        // 200, x = 0 gives 1 and x = 0.01 gives 2, so any real turn pushes the multiplier toward
        // 5.
        _wheelDrive.torque = localDesiredVelocity.z * _wheelDrive.maxTorque * Mathf.Clamp(Mathf.Abs(localDesiredVelocity.x) * _wheelDrive.maxTorque, 1.0f, 5.0f);

        // Inside the agent's stopping distance the full brake torque is applied as handbrake;
        // outside it is released.
        if (Vector3.Distance(transform.position, _playerTransform.position) < _agent.stoppingDistance)
            _wheelDrive.handBrake = _wheelDrive.brakeTorque;
        else
            _wheelDrive.handBrake = 0;

        #endregion
    }

    public void Death ()
    {
        // GameObject.Find does not return inactive objects, so once the camera is turned off
        // below, later calls return here and the win is reported once.
        if (GameObject.Find("GameCamera") == null)
            return;

            GameObject.Find("GameCamera").SetActive(false);
			_gameManager.FirstPlayerWin();

    }

    public bool GetABonus (int bonusID)
    {
        // Returns true and applies nothing while a glove or rocket bonus is held; returns false
        // after applying one.
        if (_isBoxingGloveBonus || _isRocketReady)
            return true;

        _audioSource.PlayOneShot(_clips[3]); //Bonus Sound

        switch (bonusID)
        {
            case 0: //Health Bonus
            {
                _health = _maxHealth;
                // Works out to _health / _maxHealth, which is 1 right after the refill.
                _playerHealthbar.fillAmount = 100.0f / (_maxHealth / _health) / 100.0f;

                _repairEffect.GetComponent<ParticleSystem>().Play(true);
                // Reparents the shared repair effect to this car so it follows it.
                _repairEffect.transform.parent = transform;
                _repairEffect.transform.position = transform.position;
                if (_smokeFX.isPlaying)
                    _smokeFX.Stop(true);
                
                break;
            }
            case 1: //Boxing Glove Attack Bonus
            {
                if (!_boxGloveSphere.activeInHierarchy)
                    _boxGloveSphere.SetActive(true);

                // DOKill(true) completes any fade still running on the glove material from an
                // earlier use before it is shown again.
                _boxGloveSphere.GetComponent<MeshRenderer>().material.DOKill(true);

                _isBoxingGloveBonus = true;

                _boxGloveSphere.transform.parent = transform; //SET BOX GLOBE AS CHILD OF HIS GOAL
                _boxGloveSphere.transform.position = transform.position;
                // The coroutine clears _isBoxingGloveBonus and hides the sphere after the bonus
                // time.
                StartCoroutine(WaitForBonusEnd());
                break;
            }
            case 2: //Rocket Attack
            {
                _isRocketReady = true;
                _weapon.SetActive(true);
                break;
            }
        }

        return false;
    }

    public void GetRocketDamage (Vector3 rocketVelocity, Vector3 rocketPosition)
    {
        if (_health <= 0.0f)
            return;

        // Impulse of 1000 along the rocket's direction, applied at the hit point so it can also
        // spin the car.
        _rb.AddForceAtPosition(rocketVelocity.normalized * 1000.0f, rocketPosition, ForceMode.Impulse);
				
		// Flat 25 per rocket; at the default 50 health, two rockets destroy the car.
		_health -= 25;
		_playerHealthbar.fillAmount = 100.0f / (_maxHealth / _health) / 100.0f;

		if (_health <= 0.0f)
		{
		    Death();

		    _explosionFX.Play(true);
		    _carMaterial.color = Color.black; //FOR NOW OR FOREVER, THIS APPLIES CAR TO BE BLACK WHEN DEAD
		    _wheelDrive.torque = 0.0f;
		    _audioSource.PlayOneShot(_clips[2]);
		}

		return;
    }

    void OnTriggerEnter (Collider other)
    {
        if (_health <= 0.0f)
            return;

        if (other.tag == "DeathTrigger")
        {
            Death();
 
            // Places the splash at a fixed height of -4 under the car and unparents it, so it
            // stays where the car went in.
            _waterFX.transform.position = new Vector3(transform.position.x, -4.0f, transform.position.z);
            _waterFX.transform.parent = null;
            _waterFX.Play();
            _audioSource.PlayOneShot(_clips[1]);
            // Set after Death so every later handler sees zero health and returns.
            _health = 0.0f;
        }
    }

    void OnCollisionEnter (Collision collision)
    {
        if (_health <= 0.0f)
            return;

        if (collision.gameObject.GetComponent<Rigidbody>() != null) //IF THE OBJECT BUMPED HAS A RIGIDBODY (CAR)
        {
            // With the glove, hitting another car's CarChasse collider pushes that car away with
            // an explosion force of 1500 (radius 50, upward modifier 2), and this car takes no
            // damage.
            if (_isBoxingGloveBonus && collision.collider.name == "CarChasse")
            {
                if (!_sparkleFX.isPlaying)
                {
                    _sparkleFX.transform.position = collision.contacts[0].point;
                    _sparkleFX.Play();
                    _audioSource.pitch = Random.Range(0.8f, 1.2f);
                    _audioSource.PlayOneShot(_clips[0]);
                }

                collision.gameObject.GetComponent<Rigidbody>().AddExplosionForce(1500.0f, transform.position, 50.0f, 2.0f, ForceMode.Impulse);

                return;
            }

            #region DAMAGE
            if (collision.collider.name == "CarChasse") //We don't want the ground to damage our car
            {
                // Only the faster car is hurt: if the other car moves at 30 and this one at 10,
                // health drops by 30, so 50 becomes 20.
                if (collision.gameObject.GetComponent<Rigidbody>().velocity.magnitude > _rb.velocity.magnitude)
                {
                    _health -= Mathf.Clamp(collision.gameObject.GetComponent<Rigidbody>().velocity.magnitude, 0, 50);

                    _playerHealthbar.fillAmount = 100.0f / (_maxHealth / _health) / 100.0f;

                    if (!_sparkleFX.isPlaying)
                    {
                        _sparkleFX.transform.position = collision.contacts[0].point;
                        _sparkleFX.Play();

                        _audioSource.pitch = Random.Range(0.8f, 1.2f);
                        _audioSource.PlayOneShot(_clips[0]);
                    }

                    if (_health <= 0.0f)
                    {
                        Death();

                        _explosionFX.Play(true);
                        _carMaterial.color = Color.black; //FOR NOW OR FOREVER, THIS APPLIES CAR TO BE BLACK WHEN DEAD
                        _wheelDrive.torque = 0.0f;
                        _audioSource.PlayOneShot(_clips[2]);
                    }
                    else if (_health <= _maxHealth / 3.0f)
                        _smokeFX.Play();

                    // Skips a new flash while one is playing; each flash goes red and back over
                    // 0.6 seconds.
                    if (_tweener != null && _tweener.IsPlaying())
                        return;

                    _tweener = _playerHealthbar.DOColor(Color.red, 0.3f).SetLoops(2, LoopType.Yoyo);
                    #endregion

                    return;
                }
            }

            // Reached when the other body isn't a CarChasse collider or this car was the faster
            // one, so only the spark and sound play.
            if (!_sparkleFX.isPlaying)
            {
                _sparkleFX.transform.position = collision.contacts[0].point;
                _sparkleFX.Play();

                _audioSource.pitch = Random.Range(0.8f, 1.2f);
                _audioSource.PlayOneShot(_clips[0]);
            }
        }
        else //IF THE COLLISION IS NOT WITH A CAR
        {
            // Static hits count only above speed 10 and not against WallCollider; damage is half
            // the speed, capped at 50, so a hit at 24 takes 12.
            if (_rb.velocity.magnitude > 10.0f && collision.collider.name != "WallCollider")
            {
                _health -= Mathf.Clamp(_rb.velocity.magnitude / 2.0f, 0, 50);

                _playerHealthbar.fillAmount = 100.0f / (_maxHealth / _health) / 100.0f;

                if (!_sparkleFX.isPlaying)
                {
                    _sparkleFX.transform.position = collision.contacts[0].point;
                    _sparkleFX.Play();

                    _audioSource.pitch = Random.Range(0.8f, 1.2f);
                    _audioSource.PlayOneShot(_clips[0]);
                }

                if (_health <= 0.0f)
                {
                    Death();

                    _explosionFX.Play(true);
                    _carMaterial.color = Color.black; //FOR NOW OR FOREVER, THIS APPLIES CAR TO BE BLACK WHEN DEAD
                    _wheelDrive.torque = 0.0f;
                    _audioSource.PlayOneShot(_clips[2]);
                }
                else if (_health <= _maxHealth / 3.0f)
                    _smokeFX.Play();

                if (_tweener != null && _tweener.IsPlaying())
                    return;

                _tweener = _playerHealthbar.DOColor(Color.red, 0.3f).SetLoops(2, LoopType.Yoyo);
            }
        }
    }

    IEnumerator WaitForBonusEnd ()
    {
        // The glove lasts 9 seconds at full strength, then blinks its material alpha before being
        // hidden a second later.
        yield return new WaitForSeconds(9.0f);

        _boxGloveSphere.GetComponent<MeshRenderer>().material.DOFade(0, 0.3f).SetLoops(4, LoopType.Yoyo);
        yield return new WaitForSeconds(1.0f);
        _boxGloveSphere.SetActive(false);

        _isBoxingGloveBonus = false;
    }

    IEnumerator AddForceWithinTime ()
    {
        // Counts down by the fixed step on each resume; with a 0.02 step the torque is added 25
        // times.
        float t = 0.5f;

        while (t > 0)
        {
            t -= Time.fixedDeltaTime;
            _rb.AddTorque(transform.TransformDirection(Vector3.right) * 500.0f);
            yield return null;
        }

        yield return new WaitForSeconds(2.0f);
    }
}
