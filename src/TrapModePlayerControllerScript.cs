/*
 * Controls a human-driven fighter for either player slot, facing either another player or the AI
 * opponent. Start works out the slot from the object's name, which picks the input axis suffix and
 * the enemy tag, and checks whether the "Character 2" object is named "AI", keeping only the
 * matching enemy script. Each Update reads the horizontal axis and then turns the body or triggers
 * one push; each FixedUpdate moves the CharacterController in the X–Y plane and raycasts for the
 * enemy. Kicks, bonuses, falls and death drop or attach the club and hand the body to the
 * PuppetMaster ragdoll, with hits routed to whichever enemy script was found.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RootMotion.Dynamics;

public class TrapModePlayerControllerScript : MonoBehaviour
{
    //CoreComponents

    private Animator _animator;
    private CharacterController _characterControllerCollider;
    /// <summary>
    /// Only one of these two references is set, according to _playWithAI; every use checks that
    /// flag first.
    /// </summary>
    private TrapModePlayerControllerScript _enemyPlayerControllerScript; //Get Script From Another Enemy Object 
    private TrapModeAIControllerScript _enemyAIControllerScript; //Get AI Script 
    private AudioSource _audioSource;
    private GameManager _gameManager;
    private GameObject _weapon; //напрдевнная палка

    //Public Values

    public AudioClip[] _clips;
    public PuppetMaster _puppetMaster;
    public PuppetMaster.StateSettings _stateSettings;
    public float _walkSpeed;

    //Private Values

    private bool _isSecondPlayer;
    private bool _isFalling;
    /// <summary>
    /// Fixed at Start; decides which enemy script receives kicks and supplies the knock-back
    /// position.
    /// </summary>
    private bool _playWithAI;
    /// <summary>
    /// "_2" for the second slot and empty for the first, so the two players read "Horizontal_2" and
    /// "Horizontal".
    /// </summary>
    private string _secondPlayerPostfix;
    /// <summary>
    /// Raw input value for this frame; zero means standing, which lets a push fire.
    /// </summary>
    private float _horizontalWalk;
    private RaycastHit _hit;
    private bool _isEnemyNear;
    private float angleVel; //Плавный поворот
    /// <summary>
    /// Makes each stop fire at most one push trigger; it is cleared when the player moves again.
    /// </summary>
    private bool _isPushed;
    private bool _isHaveClub;
    /// <summary>
    /// Blocks a push until the first input, so standing still at spawn triggers nothing.
    /// </summary>
    private bool _isFirstTime = true;

    private void Start()
    {
        //Получить доступ к основным компонентам
        Physics.IgnoreLayerCollision(8, 8); //IgnoreRagdollArms
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _isSecondPlayer = name == "Player 2" ? true : false;
        _secondPlayerPostfix = _isSecondPlayer ? "_2" : string.Empty;
        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        _characterControllerCollider = GetComponent<CharacterController>();
        _weapon = transform.Find("Club").gameObject;
        // The club stays hidden until bonus 0 is collected.
        _weapon.SetActive(false);

        //Проверить напротив какого типа игрока мы стоим: Ai Or Player
        if (GameObject.FindGameObjectWithTag("Character 2").name == "AI")
        {
            // Requires an object tagged "Character 2" to exist at Start, whether it is a human or
            // the AI.
            _playWithAI = true;
        }

        if (_playWithAI) //Получить доступ к AI_Script(если играем с AI)
        {
            _enemyAIControllerScript = GameObject.FindGameObjectWithTag("Character 2").GetComponent<TrapModeAIControllerScript>();
        }
        else //Получить доступ к Player_Script (если играем с 2-мя игроками)
        {
            // With two humans, the second slot targets "Character 1" and the first targets
            // "Character 2".
            _enemyPlayerControllerScript = GameObject
                .FindGameObjectWithTag("Character " + (_isSecondPlayer ? "1" : "2")).GetComponent<TrapModePlayerControllerScript>();
        }
    }

    private void Update()
    {
        CharacterInput();
        // Turning runs in Update, straight after input, so facing and push triggers use this
        // frame's axis value.
        TransfromProcess();
    }

    private void FixedUpdate()
    {
        PhysicsProcess();
    }

    //Прослушка Нажатий
    private void CharacterInput()
    {
        // Reads the on-screen or keyboard axis for this slot; the same value feeds the animator
        // and the physics move.
        _horizontalWalk = CnControls.CnInputManager.GetAxis("Horizontal" + _secondPlayerPostfix);

        //Получить Кофиссенты для анимации
        _animator.SetFloat("speed", new Vector3(_horizontalWalk, 0f, 0f).magnitude);
    }

    private void PhysicsProcess()
    {
        // Multiplying Z by 0 pins the body to the z = 0 plane before it moves.
        transform.position = Vector3.Scale(transform.position, new Vector3(1f, 1f, 0f));

        //2d Физика
        if (_horizontalWalk == 0f)
        {
            // The constant -0.2 downward step acts as gravity and keeps the controller grounded.
            _characterControllerCollider.Move(new Vector3(0f, -0.2f, 0f));
        }
        else
        {
            // _walkSpeed scales a per-step displacement: an axis value of 1 with 0.1 moves 0.1
            // units per FixedUpdate.
            _characterControllerCollider.Move(new Vector3(_horizontalWalk * _walkSpeed, -0.2f, 0f));
        }

        //Raycast Block
        Physics.Raycast(transform.TransformPoint(0f, 1f, 0.3f), transform.TransformVector(0f, 0f, 1f),
            out _hit, 1f);
        {
            // The ray starts 1 unit up and 0.3 ahead and reaches 1 unit along the facing. A miss
            // leaves _hit empty, so _isEnemyNear turns false.
            if (_hit.collider == null)
            {
                _isEnemyNear = false;
                return;
            }

            // The opposing tag is derived from the slot, so the first slot looks for "Character
            // 2", which is the AI's tag in AI mode.
            if (_hit.collider.tag == "Character "+ (_isSecondPlayer ? "1" : "2"))
            {
                _isEnemyNear = true;
            }
            else
            {
                _isEnemyNear = false;
            }
        }
    }

    private void TransfromProcess()
    {
        if(_horizontalWalk == 0)
        {
            //Используем флаги для выполнения всего лишь 1-анимации
            //(Поэтому проверяем стоит анимация или нет)
            if (!_animator.GetCurrentAnimatorStateInfo(1).IsName("Kick With Weapon")
                 && !_isFirstTime
                 && !_isPushed
                 && _isHaveClub)
            {
                // _isPushed stays true until the next movement, so holding still produces one
                // push, not one per frame.
                _animator.SetTrigger("push weapon");
                _isPushed = true;
            } else if(!_animator.GetCurrentAnimatorStateInfo(1).IsName("Push")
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

            // angleVel keeps the damping speed between frames, giving a turn of about 0.1 s.
            var smoothAngle = Mathf
                .SmoothDampAngle(angle, targetAngle, ref angleVel, 0.1f);

            transform.rotation = Quaternion.AngleAxis(smoothAngle, Vector3.up);
        }
    }

    public bool GetABonus(int bonusID) //Управление бонусами 
    {
        if (_isHaveClub) //Если уже есть палка пропустить бонус
        {
            // True tells the caller the bonus was refused because a club is already held.
            return true;
        }

        // The sound plays for any bonus ID that is accepted, even one that matches no case.
        _audioSource.PlayOneShot(_clips[2]);
        switch (bonusID)
        {
            case 0:
                _weapon.SetActive(true);
                // Makes the club a ragdoll prop, so it follows the puppet's hand.
                GetComponentInChildren<PropRoot>().currentProp = _weapon.GetComponentInChildren<PropTemplate>(); //Атач палку к RagDoll
                _isHaveClub = true;
                break;
        }

        return false;
    }

    public void Death() //Смерить
    {
        // Unity's Find skips inactive objects and GameCamera is deactivated here, so only the
        // first death settles the match.
        if (GameObject.Find("GameCamera") == null)
        {
            return;
        }
        _isFalling = true;
        GameObject.Find("GameCamera").SetActive(false);
        // When the second player dies the first one wins, and the reverse.
        if (_isSecondPlayer)
        {
            _gameManager.FirstPlayerWin();
        }
        else
        {
            _gameManager.SecondPlayerWin();
        }

        //Передать прераграду Ragdoll-у
        GetComponentInChildren<PropRoot>().currentProp = null;
        // The ragdoll is killed with the configured settings, and the damper is raised afterwards.
        _puppetMaster.Kill(_stateSettings);
        _puppetMaster.muscleDamper = 50f;
        _animator.SetTrigger("dead");
    }

    public void OnFalling() //Событие которое вызывается в момент падения RagDoll
    {
        _isFalling = true;
        // A random pitch from 0.8 to 1.2 varies the fall sound.
        _audioSource.pitch = Random.Range(0.8f, 1.2f);
        _audioSource.PlayOneShot(_clips[1]);
        GetComponentInChildren<PropRoot>().currentProp = null;
        _isHaveClub = false;
        // The club is hidden after 2 s unless a new one is picked up before then.
        StartCoroutine(WaitForWeaponDissapear());
    }

    public void OnGetUp() //Если Мы упали в лужу, тогда после того как мы встанем выстовим свою позицию по z напрвление
    {
        // Unlike GetKick, this leaves _isEnemyNear alone; the next raycast sets it again.
        transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
        _isFalling = false;
    }

    public void FootStepSound(int moveType)
    {
        if (_isFalling)
        {
            return;
        }

        // Footsteps with moveType 0 are skipped above a controller speed of 2.5, and other types
        // always play unless falling.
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

        // Routes the hit to whichever enemy script Start found, passing whether the club is held.
        if (_playWithAI)
        {
            _enemyAIControllerScript.GetKick(_isHaveClub);
        }
        else
        {
            _enemyPlayerControllerScript.GetKick(_isHaveClub);
        }
    }

    public void GetKick(bool isHaveWeapon) //Полуение удара со стороны другого объекта
    {
        if (_isFalling)
        {
            return;
        }

        // Cleared so that a DoKick before the next raycast cannot hit back while this character is
        // knocked over.
        _isEnemyNear = false;
        // Unpinning the puppet lets the impulse below throw the ragdoll.
        _puppetMaster.transform.parent.Find("Behaviours/Puppet").GetComponent<
            BehaviourPuppet>().SetState(BehaviourPuppet.State.Unpinned);

        GetComponentInChildren<PropRoot>().currentProp = null;
        _isHaveClub = false;
        StartCoroutine(WaitForWeaponDissapear());
        // Both branches push the spine away from the attacker: an attacker with a larger X gives
        // -X. A club hit is 1000 plus 200 upward, a bare hit 500 flat.
        if (_playWithAI)
        {
            if (isHaveWeapon)
            {
                _puppetMaster.transform.Find("Hips/Spine_01").GetComponent<Rigidbody>().AddForce(_enemyAIControllerScript.transform.position.x
                    > transform.position.x ? new Vector3(-1000f, 200f, 0f) : new Vector3(1000f, 200f, 0f), ForceMode.Impulse);
            }
            else
            {
                _puppetMaster.transform.Find("Hips/Spine_01").GetComponent<Rigidbody>().AddForce(_enemyAIControllerScript.transform.position.x
                    > transform.position.x ? new Vector3(-500f, 0f, 0f) : new Vector3(500f, 0f, 0f), ForceMode.Impulse);
            }
        } else
        {
            if (isHaveWeapon)
            {
                _puppetMaster.transform.Find("Hips/Spine_01").GetComponent<Rigidbody>().AddForce(_enemyPlayerControllerScript.transform.position.x
                    > transform.position.x ? new Vector3(-1000f, 200f, 0f) : new Vector3(1000f, 200f, 0f), ForceMode.Impulse);
            }
            else
            {
                _puppetMaster.transform.Find("Hips/Spine_01").GetComponent<Rigidbody>().AddForce(_enemyPlayerControllerScript.transform.position.x
                    > transform.position.x ? new Vector3(-500f, 0f, 0f) : new Vector3(500f, 0f, 0f), ForceMode.Impulse);
            }
        }
    }

    private void OnTriggerEnter(Collider other) //Механика смерит 
    {
        if (other.tag == "DeathTrigger")
        {
            Death();
        }else if(other.tag == "MovingPlatform")
        {
            // Parenting to the platform carries the player along while inside its trigger.
            transform.parent = other.transform;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if(other.tag == "MovingPlatform")
        {
            transform.parent = null;
        }
    }

    IEnumerator WaitForWeaponDissapear()
    {
        // The club is hidden 2 s after being dropped, unless a new one was picked up meanwhile.
        yield return new WaitForSeconds(2f); //Ждем 2 секунды и убираем палку с экрана
        // If a club was collected during the wait, it stays visible.
        if (!_isHaveClub)
        {
            _weapon.SetActive(false);
        }
    }
}
