/*
 * Drives one player's car in a two-player car fight. Each frame the joystick axes are read and
 * turned into drive torque, steering and hand brake on the sibling WheelDrive, and each physics
 * step the car is pushed upright when it rolls too far. Collisions, rocket hits and a death
 * trigger cut health and refresh the healthbar, and at zero GameManager is told who won. Bonuses
 * taken through GetABonus repair the car, attach a timed boxing glove that knocks other cars away,
 * or arm a rocket that fires when the stick is released. Once health is zero or less, Update stops
 * reading input and every damage handler returns at once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using CnControls;
using DG.Tweening;

public class CarWarsModePlayerControllerScript : MonoBehaviour
{
    /// <summary>
    /// Starting health, also taken as the maximum in Start; with the default 50, two rocket hits of
    /// 25 destroy the car.
    /// </summary>
    public float _health = 50;

    /// <summary>
    /// Overwritten in Start from the object's name, so only an object named exactly "Player 2" is
    /// the second player.
    /// </summary>
    [HideInInspector]
    public bool _isSecondPlayer;

    /// <summary>
    /// Indexed directly: 0 impact, 1 splash, 2 explosion, 3 bonus pickup, 4 rocket launch, so at
    /// least five clips are needed.
    /// </summary>
    public AudioClip[] _clips;

    private float _maxHealth;
    private Rigidbody _playerRigidBody;
    private GameManager _gameManager;
    private WheelDrive _wheelDrive;
    private ParticleSystem _sparkleFX;
    private ParticleSystem _smokeFX;
    private ParticleSystem _waterFX;
    private ParticleSystem _explosionFX;
    private Material _carMaterial;
    private Image _playerHealthbar;
    private AudioSource _audioSource;
    /// <summary>
    /// Set while the righting torque is applied, so that the first physics step back under the
    /// limit damps the roll spin once.
    /// </summary>
    private bool _isTorqued;
    /// <summary>
    /// Last stick reading, written by Input and read by CarJoystickController in the same Update.
    /// </summary>
    private float _horizontalInput;
    private float _verticalInput;
    private string _secondPlayerPostfix;
    private GameObject _repairEffect;
    private GameObject _boxGloveSphere;
    private GameObject _weapon;
    private ParticleSystem _rocketEffect;
    /// <summary>
    /// At most one of the glove and rocket bonuses is held at once, because GetABonus refuses any
    /// new bonus while either flag is set.
    /// </summary>
    private bool _isBoxingGloveBonus;
    private bool _isRocketReady;
    /// <summary>
    /// Healthbar flash tween, kept so that a new hit does not start a second flash while one still
    /// plays.
    /// </summary>
    private Tweener _tweener;
    void Start()
    {
        _maxHealth = _health;

        _isSecondPlayer = name == "Player 2" ? true : false;
        // The suffix selects the second player's input axes, e.g. "Horizontal_2".
        _secondPlayerPostfix = _isSecondPlayer ? "_2" : string.Empty;

        // GameObject.Find skips inactive objects, so the healthbar, GameManager, RepairEffect,
        // BoxGloveBonus and RocketTrailEffect must be active when Start runs.
        _playerHealthbar = GameObject.Find("Player_" + (_isSecondPlayer ? "2" : "1") + " Healthbar").GetComponent<Image>();
        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        _audioSource = GetComponent<AudioSource>();
        _wheelDrive = GetComponent<WheelDrive>();
        _sparkleFX = transform.Find("SparkleFX").GetComponent<ParticleSystem>();
        _smokeFX = transform.Find("FX_Smoke").GetComponent<ParticleSystem>();
        _waterFX = transform.Find("WaterFX").GetComponent<ParticleSystem>();
        _explosionFX = transform.Find("ExplosionFX").GetComponent<ParticleSystem>();
        _carMaterial = transform.Find("CarChasse").GetComponent<MeshRenderer>().material;
        // The repair, glove and rocket effects are single scene objects shared by name; a bonus
        // reparents them onto whichever car takes it.
        _repairEffect = GameObject.Find("RepairEffect");
        _boxGloveSphere = GameObject.Find("BoxGloveBonus");
        _rocketEffect = GameObject.Find("RocketTrailEffect").GetComponent<ParticleSystem>();
        _weapon = transform.Find("Weapon").gameObject;
        _weapon.SetActive(false);
        _playerRigidBody = GetComponent<Rigidbody>();
    }
    
    void Update()
    {
        // A destroyed car no longer reads input or updates its wheel settings.
        if (_health <= 0)
            return;

        Input();
        CarJoystickController();
    }

    private void FixedUpdate()
    {
        PhysicsProcess();
    }

    private void PhysicsProcess()
    {
        // Roll is mapped from 0..360 into -180..180, e.g. 300 becomes -60; beyond 85 degrees
        // either way, a torque about the car's right axis is added every physics step.
        if (Mathf.Abs(transform.eulerAngles.z > 180 ? transform.eulerAngles.z - 360 : transform.eulerAngles.z) > 85)
        {
            _playerRigidBody.AddTorque(transform.TransformDirection(Vector3.right) * 100);
            _isTorqued = true;
        }
        else if (_isTorqued)
        {
            // On the first step back under the limit, spin about z is cut to a quarter, e.g. 2
            // rad/s becomes 0.5, while x and y spin are kept.
            _playerRigidBody.angularVelocity = new Vector3(_playerRigidBody.angularVelocity.x, _playerRigidBody.angularVelocity.y, _playerRigidBody.angularVelocity.z / 4);
            _isTorqued = false;
        }
    }

    private void Input()
    {
        _horizontalInput = CnInputManager.GetAxis("Horizontal" + _secondPlayerPostfix);
        _verticalInput = CnInputManager.GetAxis("Vertical" + _secondPlayerPostfix);
    }

    private void CarJoystickController()
    {
        // Released stick: no drive or steering and full hand brake; this is also the moment an
        // armed rocket is fired.
        if (_horizontalInput == 0 && _verticalInput == 0)
        {
            _wheelDrive.torque = 0;
            _wheelDrive.angle = 0;
            _wheelDrive.handBrake = _wheelDrive.brakeTorque;

            if(_isRocketReady)
            {
                _audioSource.PlayOneShot(_clips[4]);
                _rocketEffect.transform.parent = transform;
                // The trail starts 3.5 units ahead of and 1 unit above the car's origin, in the
                // car's own space, and with identity local rotation it points along the car's
                // forward axis.
                _rocketEffect.transform.position = transform.TransformPoint(Vector3.forward * 3.5f + Vector3.up * 1);
                _rocketEffect.transform.localRotation = Quaternion.identity;
                _rocketEffect.Play(true);
                _weapon.SetActive(false);
                // Clearing the flag makes the next release do nothing and lets GetABonus accept
                // bonuses again.
                _isRocketReady = false;
            }

            return;
        }

        _wheelDrive.handBrake = 0f;

        // Torque is how far the stick points along the car's heading, with stick x as world x and
        // stick y as world z. At yaw 90 the heading is (1,0), so stick right gives 1, stick left
        // gives -1 (reverse) and stick up gives 0.
        _wheelDrive.torque = Vector3.Dot(DegreeToVector2(transform.eulerAngles.y), new Vector3(_horizontalInput, _verticalInput));

        // Stick direction as a yaw in degrees, e.g. stick right (1,0) gives 90 and stick down
        // gives 180; the car's yaw is brought into the same -180..180 range on the next line.
        float zAngle = Mathf.Atan2(_horizontalInput, _verticalInput) * Mathf.Rad2Deg;
        float carAngle = transform.eulerAngles.y > 180 ? transform.eulerAngles.y - 360 : transform.eulerAngles.y;

        // Handles the ±180 seam. With the car at 30, a stick yaw of -170 is 160 degrees clockwise
        // but compares as less than 30, so it is replaced by 31 to steer the clockwise way; the
        // second clause mirrors this for a negative car yaw.
        if ((carAngle > 0 && zAngle > -180 && zAngle < -180 + carAngle) || (carAngle < 0 && zAngle < 180 && zAngle > 180 + carAngle))
            zAngle = carAngle > 0 ? carAngle + 1 : carAngle - 1;

        // Steering shrinks as drive grows: stick along the heading (torque ±1) gives no steering,
        // and stick across it (torque 0) gives full maxAngle, signed by which side of the car's
        // yaw the stick yaw lies on.
        _wheelDrive.angle = (1 - Mathf.Abs(_wheelDrive.torque)) * _wheelDrive.maxAngle * (zAngle < carAngle ? -1 : 1);
    }

    /// <summary>
    /// Unit vector for an angle measured from +y towards +x, the same way Unity measures yaw from
    /// +z towards +x.
    /// </summary>
    public static Vector2 RadianToVector2(float radian)
    {
        return new Vector2(Mathf.Sin(radian), Mathf.Cos(radian));
    }

    public static Vector2 DegreeToVector2(float degree)
    {
        return RadianToVector2(degree * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Only active objects are found, so once the first death deactivates GameCamera, later calls
    /// return early and just one winner is declared.
    /// </summary>
    public void Death()
    {
        if (GameObject.Find("GameCamera") == null)
            return;

        GameObject.Find("GameCamera").SetActive(false);

        if (_isSecondPlayer)
            _gameManager.FirstPlayerWin();
        else
            _gameManager.SecondPlayerWin();
    }

    /// <summary>
    /// Returns true without applying anything while a glove or armed rocket is held. Otherwise it
    /// plays the pickup sound, applies bonus 0 (repair), 1 (glove) or 2 (rocket) and returns false;
    /// any other ID only plays the sound.
    /// </summary>
    public bool GetABonus(int bonusID)
    {
        if(_isBoxingGloveBonus || _isRocketReady)
            return true;

        _audioSource.PlayOneShot(_clips[3]);

        switch(bonusID)
        {
            case 0:
                _health = _maxHealth;
                // Fill is health over max, e.g. 100 / (50 / 25) / 100 = 0.5 at half health; here
                // health equals max, so the fill is 1.
                _playerHealthbar.fillAmount = (100 / (_maxHealth / _health)) / 100;

                _repairEffect.GetComponent<ParticleSystem>().Play(true);
                _repairEffect.transform.parent = transform;
                _repairEffect.transform.position = transform.position;

                // Smoke that started at low health is stopped by the repair.
                if (_smokeFX.isPlaying)
                    _smokeFX.Stop(true);

                break;
            case 1:
                // Needed on later pickups, since WaitForBonusEnd deactivates the sphere.
                if(!_boxGloveSphere.activeInHierarchy) {
                    _boxGloveSphere.SetActive(true);
                }
                _isBoxingGloveBonus = true;

                _boxGloveSphere.transform.parent = transform;
                _boxGloveSphere.transform.position = transform.position;

                // Ends the glove after 10 seconds, during which GetABonus refuses further bonuses.
                StartCoroutine(WaitForBonusEnd());
                break;
            case 2:
                // Only armed here; CarJoystickController fires it on the next stick release.
                _isRocketReady = true;
                _weapon.SetActive(true);
                break;
        }

        return false;
    }

    public void GetRocketDamage(Vector3 rocketVelocity, Vector3 rocketPosition)
    {
        if (_health <= 0)
            return;

        // Impulse of 1000 along the rocket's direction, applied at the hit point, so off-centre
        // hits also spin the car.
        _playerRigidBody.AddForceAtPosition(rocketVelocity.normalized * 1000, rocketPosition, ForceMode.Impulse);

        _health -= 25;

        _playerHealthbar.fillAmount = (100 / (_maxHealth / _health)) / 100;

        // Death declares the winner first; the explosion, black paint, zero torque and sound
        // follow.
        if (_health <= 0)
        {
            Death();

            _explosionFX.Play(true);
            _carMaterial.color = Color.black;
            _wheelDrive.torque = 0;
            _audioSource.PlayOneShot(_clips[2]);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_health <= 0)
            return;

        if (other.tag == "DeathTrigger")
        {
            Death();

            // The splash is placed at y -4 under the car and detached, so it no longer follows the
            // car.
            _waterFX.transform.position = new Vector3(transform.position.x, -4, transform.position.z);
            _waterFX.transform.parent = null;
            _waterFX.Play();
            _audioSource.PlayOneShot(_clips[1]);
            // Zero health stops input and makes later hits and triggers return early.
            _health = 0;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (_health <= 0)
            return;

        // Only bodies with a Rigidbody count as car hits; static bumps go to the speed check in
        // the last branch.
        if (collision.gameObject.GetComponent<Rigidbody>() != null)
        {
            // With the glove, a hit on another car's chassis collider blasts that car away (force
            // 1500, radius 50, upward modifier 2) and costs this car nothing.
            if(_isBoxingGloveBonus && collision.collider.name == "CarChasse")
            {
                // Sparks and the impact sound start only when the sparks are not already playing,
                // with the pitch varied between 0.8 and 1.2.
                if (!_sparkleFX.isPlaying)
                {
                    _sparkleFX.transform.position = collision.contacts[0].point;
                    _sparkleFX.Play();

                    _audioSource.pitch = Random.Range(0.8f, 1.2f);
                    _audioSource.PlayOneShot(_clips[0]);
                }

                collision.gameObject.GetComponent<Rigidbody>().AddExplosionForce(1500f, transform.position, 50f, 2f, ForceMode.Impulse);
            }
            else if(collision.collider.name == "CarChasse" && collision.gameObject.GetComponent<Rigidbody>().velocity.magnitude > _playerRigidBody.velocity.magnitude)
            {
                if (!_sparkleFX.isPlaying)
                {
                    _sparkleFX.transform.position = collision.contacts[0].point;
                    _sparkleFX.Play();

                    _audioSource.pitch = Random.Range(0.8f, 1.2f);
                    _audioSource.PlayOneShot(_clips[0]);
                }

                // Only the faster car in a chassis-to-chassis hit takes damage, and none below
                // speed 5, though sparks still play. Damage is the other car's speed capped at 50,
                // e.g. speed 12 takes health from 50 to 38 and the bar to 0.76.
                if (collision.gameObject.GetComponent<Rigidbody>().velocity.magnitude < 5)
                    return;

                _health -= Mathf.Clamp(collision.gameObject.GetComponent<Rigidbody>().velocity.magnitude, 0, 50);
                _playerHealthbar.fillAmount = (100 / (_maxHealth / _health)) / 100;

                if (_health <= 0)
                {
                    Death();

                    _explosionFX.Play(true);
                    _carMaterial.color = Color.black;
                    _wheelDrive.torque = 0;
                    _audioSource.PlayOneShot(_clips[2]);
                }
                else if(_health <= _maxHealth / 3)
                {
                    // Smoke starts at a third of max health or less, about 16.7 with the default
                    // 50.
                    _smokeFX.Play();
                }

                if (_tweener != null && _tweener.IsPlaying())
                    return;

                // The bar turns red over 0.3 s and back once (two yoyo loops).
                _tweener = _playerHealthbar.DOColor(Color.red, 0.3f).SetLoops(2, LoopType.Yoyo);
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

                // A slower car, or a non-chassis collider, only causes sparks; with the glove, the
                // other body still gets a weaker push of 100.
                if(_isBoxingGloveBonus)
                    collision.gameObject.GetComponent<Rigidbody>().AddExplosionForce(100f, transform.position, 20f, 2f, ForceMode.Impulse);
            }
        }
        else if(_playerRigidBody.velocity.magnitude > 10 && collision.collider.name != "WallCollider")
        {
            // Hitting something with no Rigidbody above speed 10, except a collider named
            // WallCollider, costs half this car's speed capped at 50, e.g. speed 20 costs 10.
            _health -= Mathf.Clamp(_playerRigidBody.velocity.magnitude / 2, 0, 50);

            _playerHealthbar.fillAmount = (100 / (_maxHealth / _health)) / 100;

            if (!_sparkleFX.isPlaying)
            {
                _sparkleFX.transform.position = collision.contacts[0].point;
                _sparkleFX.Play();
                _audioSource.pitch = Random.Range(0.8f, 1.2f);
                _audioSource.PlayOneShot(_clips[0]);
            }

            if (_health <= 0)
            {
                Death();

                _explosionFX.Play(true);
                _carMaterial.color = Color.black;
                _wheelDrive.torque = 0;
                _audioSource.PlayOneShot(_clips[2]);
            }
            else if (_health <= _maxHealth / 3)
            {
                _smokeFX.Play();
            }

            if (_tweener != null && _tweener.IsPlaying())
                return;

            _tweener = _playerHealthbar.DOColor(Color.red, 0.3f).SetLoops(2, LoopType.Yoyo);
        }
    }

    private IEnumerator WaitForBonusEnd()
    {
        // The glove stays solid for 9 seconds, and then its material alpha blinks towards 0 and
        // back in yoyo loops of 0.3 s.
        yield return new WaitForSeconds(9f);
        _boxGloveSphere.GetComponent<MeshRenderer>().material.DOFade(0, 0.3f).SetLoops(4, LoopType.Yoyo);
        yield return new WaitForSeconds(1f);
        // The sphere is hidden and the flag cleared together, which reopens GetABonus.
        _boxGloveSphere.SetActive(false);
        _isBoxingGloveBonus = false;
    }
}
