/*
 * Drives a computer opponent that follows the object tagged "Character 1" along the X axis and
 * fights it with kicks, an optional club and a PuppetMaster ragdoll. Update points the child
 * NavMeshAgent at the player and copies its X velocity into _horizontalWalk. FixedUpdate moves the
 * CharacterController by that value and raycasts ahead to set _isEnemyNear. LateUpdate then either
 * turns the body toward the walking direction or, once stopped, fires a single push trigger. The
 * public methods react to outside events: DoKick passes a hit to the player's GetKick, and
 * OnFalling, GetKick and Death drop the club and hand the body to the ragdoll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using RootMotion.Dynamics;

public class TrapModeAIControllerScript : MonoBehaviour
{
    //CoreComponents

    private Animator _animator;
    /// <summary>
    /// Moves the body each physics step; its velocity also decides whether a footstep sound plays.
    /// </summary>
    private CharacterController _characterControllerCollider;
    /// <summary>
    /// The only target: its position is the path destination, its GetKick receives our hits, and
    /// its X position sets the knock-back direction.
    /// </summary>
    private TrapModePlayerControllerScript _enemyPlayerControllerScript; //Get Script From Another Enemy Object 
    /// <summary>
    /// Lives on a child object and only plans the path and supplies a velocity; the body itself is
    /// moved by the CharacterController.
    /// </summary>
    private NavMeshAgent _agent;
    private AudioSource _audioSource;
    private GameManager _gameManager;
    /// <summary>
    /// Hidden at Start, shown by bonus 0, and hidden again 2 s after the club is lost.
    /// </summary>
    private GameObject _weapon; //напрдевнная палка

    //Public Values

    public AudioClip[] _clips;
    public PuppetMaster _puppetMaster;
    /// <summary>
    /// Passed to PuppetMaster.Kill when this character dies.
    /// </summary>
    public PuppetMaster.StateSettings _stateSettings;
    /// <summary>
    /// Scales the agent's X velocity into a displacement for one FixedUpdate, so it is per step,
    /// not per second: a velocity of 3 with 0.05 moves 0.15 units per step.
    /// </summary>
    public float _walkSpeed;

    //Private Values

    private bool _isFalling;
    private string _secondPlayerPostfix;
    /// <summary>
    /// Zero means standing, which is what lets TransformProcess fire a push.
    /// </summary>
    private float _horizontalWalk;
    private RaycastHit _hit;
    private bool _isEnemyNear;
    private float angleVel; //Плавный поворот
    /// <summary>
    /// Makes each stop fire at most one push trigger; it is cleared whenever the character walks
    /// again.
    /// </summary>
    private bool _isPushed;
    private bool _isHaveClub;
    /// <summary>
    /// Stays true until the first frame with movement, so no push fires at spawn.
    /// </summary>
    private bool _isFirstTime = true;

    private void Start()
    {
        //Получить доступ к основным компонентам
        Physics.IgnoreLayerCollision(8, 8); //IgnoreRagdollArms

        _agent = transform.Find("NavMeshAgent").GetComponent<NavMeshAgent>();
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        // Needs an object tagged "Character 1" that carries the player script when Start runs.
        _enemyPlayerControllerScript = GameObject
            .FindGameObjectWithTag("Character 1").GetComponent<TrapModePlayerControllerScript>();
        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        _characterControllerCollider = GetComponent<CharacterController>();
        _weapon = transform.Find("Club").gameObject;
        _weapon.SetActive(false);
    }

    private void Update()
    {
        MakeWaypoint();
    }

    private void FixedUpdate()
    {
        PhysicsProcess();
    }

    private void LateUpdate()
    {
        TransformProcess();
    }

    private void MakeWaypoint()
    {
        // Pins the child agent back onto the body every frame, so each path is planned from where
        // the body actually is.
        _agent.transform.localPosition = Vector3.zero;
        _agent.transform.eulerAngles = Vector3.zero;

        _agent.SetDestination(_enemyPlayerControllerScript.transform.position);

        //Получить Кофиссенты для анимации
        _horizontalWalk = _agent.velocity.x;
        // Only the X part is used, and the magnitude makes both directions positive: a velocity of
        // -2.4 gives a speed of 2.4.
        _animator.SetFloat("speed", new Vector3(_horizontalWalk, 0f, 0f).magnitude);
    }

    private void PhysicsProcess()
    {
        // Multiplying Z by 0 puts the body back on the z = 0 plane before it moves.
        transform.position = Vector3.Scale(transform.position, new Vector3(1f, 1f, 0f));

        //2d Физика

        if (_horizontalWalk == 0)
        {
            // The constant -0.2 downward step acts as gravity and keeps the controller pressed to
            // the ground.
            _characterControllerCollider.Move(new Vector3(0f, -0.2f, 0f));
        }
        else
        {
            _characterControllerCollider.Move(new Vector3(_horizontalWalk * _walkSpeed, -0.2f, 0f));
        }

        //Raycast Block

        Physics.Raycast(transform.TransformPoint(0f, 1f, 0.3f), transform.TransformVector(0f, 0f, 1f), out _hit, 1f);
        {
            // The ray starts 1 unit up and 0.3 ahead and reaches 1 unit along the facing. A miss
            // leaves _hit empty, so _isEnemyNear turns false.
            if (_hit.collider == null)
            {
                _isEnemyNear = false;
                return;
            }

            // Only the player's tag enables DoKick.
            if (_hit.collider.tag == "Character 1")
            {
                _isEnemyNear = true;
            }
            else if (_hit.collider.name == "ThornsStatic")
            {
                // Thorns ahead clear the walk value for this step and leave _isEnemyNear
                // unchanged.
                _horizontalWalk = 0f;
            }
            else
            {
                _isEnemyNear = false;
            }
        }
    }

    private void TransformProcess()
    {
        if (_horizontalWalk == 0)
        {
            // The layer 1 state check keeps a running push animation from being triggered again;
            // which trigger fires depends on whether the club is held.
            if (!_animator.GetCurrentAnimatorStateInfo(1).IsName("Kick With Weapon")
                && !_isFirstTime
                && !_isPushed
                && _isHaveClub)
            {
                _animator.SetTrigger("push weapon");
                _isPushed = true;
            }
            else if (!_animator.GetCurrentAnimatorStateInfo(1).IsName("Push")
                     && !_isFirstTime
                     && !_isPushed
                     && !_isHaveClub)
            {
                _animator.SetTrigger("push");
                _isPushed = true;
            }
        }
        else
        {
            _isPushed = false;
            _isFirstTime = false;
            //Плавный повору
            Vector3 moveVector = Camera.main.transform.rotation * new Vector3(_horizontalWalk, 0, 0);
            var angle = Mathf
                .Atan2(transform.forward.x, transform.forward.z) * Mathf.Rad2Deg;
            var targetAngle = Mathf
                .Atan2(moveVector.x, moveVector.z) * Mathf.Rad2Deg;

            // angleVel carries the damping speed between frames, so the turn takes about 0.1 s and
            // does not snap.
            var smoothAngle = Mathf
                .SmoothDampAngle(angle, targetAngle, ref angleVel, 0.1f);

            transform.rotation = Quaternion.AngleAxis(smoothAngle, Vector3.up);
        }
    }

    /// <summary>
    /// Returns true when the bonus is refused because a club is already held, and false otherwise,
    /// including unknown IDs, which still play _clips[2].
    /// </summary>
    public bool GetABonus(int bonusID)
    {
        if (_isHaveClub) //Если уже есть палка пропустить бонус
        {
            return true;
        }

        _audioSource.PlayOneShot(_clips[2]);
        switch (bonusID)
        {
            case 0:
                _weapon.SetActive(true);
                // Makes the club a ragdoll prop, so it moves with the puppet's hand.
                GetComponentInChildren<PropRoot>().currentProp = _weapon.GetComponentInChildren<PropTemplate>(); //Атач палку к RagDoll
                _isHaveClub = true;
                break;
        }

        return false;
    }

    public void Death()
    {
        // Unity's Find does not return inactive objects, and this method deactivates GameCamera,
        // so only the first death declares a winner.
        if (GameObject.Find("GameCamera") == null)
        {
            return;
        }

        _isFalling = true;
        GameObject.Find("GameCamera").SetActive(false);
        // This character dying always means the first player wins.
        _gameManager.FirstPlayerWin();

        //Передать прераграду Ragdoll-у
        GetComponentInChildren<PropRoot>().currentProp = null;
        // The ragdoll is killed with the configured settings before the damper is raised and the
        // death animation is triggered.
        _puppetMaster.Kill(_stateSettings);
        _puppetMaster.muscleDamper = 50f;
        _animator.SetTrigger("dead");
    }

    public void OnFalling()
    {
        _isFalling = true;
        // A random pitch from 0.8 to 1.2 makes repeated falls sound different.
        _audioSource.pitch = Random.Range(0.8f, 1.2f);
        _audioSource.PlayOneShot(_clips[1]);
        GetComponentInChildren<PropRoot>().currentProp = null;
        _isHaveClub = false;
        StartCoroutine(WaitForWeaponDissapear());
    }

    public void OnGetUp()
    {
        _isEnemyNear = false;
        // Resets the body to the z = 0 plane after standing up.
        transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
        _isFalling = false;
    }

    /// <summary>
    /// Footsteps with moveType 0 are skipped above a controller speed of 2.5; other move types
    /// always play unless the character is falling.
    /// </summary>
    public void FootStepSound(int moveType)
    {
        if (_isFalling)
        {
            return;
        }

        if (moveType == 0)
        {
            if (_characterControllerCollider.velocity.magnitude > 2.5f)
            {
                return;
            }
        }
        _audioSource.pitch = Random.Range(0.9f, 1.1f);
        _audioSource.PlayOneShot(_clips[0]);
    }

    public void DoKick()
    {
        if (!_isEnemyNear || _isFalling)
        {
            return;
        }

        // Passes whether the club is held, which picks the stronger knock-back on the receiving
        // side.
        _enemyPlayerControllerScript.GetKick(_isHaveClub);
    }

    public void GetKick(bool isHaveWeapon)
    {
        if (_isFalling)
        {
            return;
        }
        // Unpinning the puppet lets the impulse below throw the ragdoll instead of the animated
        // pose.
        _puppetMaster.transform.parent.Find("Behaviours/Puppet").GetComponent<
            BehaviourPuppet>().SetState(BehaviourPuppet.State.Unpinned);

        GetComponentInChildren<PropRoot>().currentProp = null;
        _isHaveClub = false;
        StartCoroutine(WaitForWeaponDissapear());
        // The spine is pushed away from the attacker: if the player's X is greater, the force is
        // -X. With a club it is 1000 plus 200 upward, without a club 500 flat.
        if (isHaveWeapon)
        {
            _puppetMaster.transform.Find("Hips/Spine_01").GetComponent<Rigidbody>().AddForce(_enemyPlayerControllerScript.transform.position.x
                > transform.position.x ? new Vector3(-1000f, 200f, 0f)
                : new Vector3(1000f, 200f, 0f), ForceMode.Impulse);
        }
        else
        {
            _puppetMaster.transform.Find("Hips/Spine_01").GetComponent<Rigidbody>().AddForce(_enemyPlayerControllerScript.transform.position.x
                > transform.position.x ? new Vector3(-500f, 0f, 0f)
                : new Vector3(500f, 0f, 0f), ForceMode.Impulse);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "DeathTrigger")
        {
            Death();
        }
        else if (other.tag == "MovingPlatform")
        {
            // Parenting to the platform carries the character along while it stays inside the
            // trigger.
            transform.parent = other.transform;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "MovingPlatform")
        {
            transform.parent = null;
        }
    }
    IEnumerator WaitForWeaponDissapear()
    {
        // The club is hidden 2 s after being dropped, unless a new one was picked up meanwhile.
        yield return new WaitForSeconds(2f); //Ждем 2 секунды и убираем палку с экрана
        if (!_isHaveClub)
        {
            _weapon.SetActive(false);
        }
    }
}
