/*
 * Runs one human fighter in knife mode, reading the "_2" axes when the object is named "Player 2".
 * Update reads the stick, FixedUpdate turns it into rigidbody velocity, and LateUpdate faces the
 * enemy while moving. LateUpdate also swings the hands into a strike when the stick is released
 * after movement. The strike tween completes into ResetToNormalState, whose own tween completes
 * into EndAttack. Between those two steps the weapon's _canKill is off, so the blade cannot kill
 * while the hands return. Weapon scripts call DropWeapon, Death and ResetToNormalState on this
 * fighter from outside.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CnControls;
using DG.Tweening;

public class KnifeModePlayerControllerScriptUpd : MonoBehaviour
{

    Rigidbody _playerRigidBody;
    public WeaponKnifeModeScriptUpd _weaponScript;
    GameManager _gameManager;
    Transform _enemyTransform;
    public RootMotion.Dynamics.PuppetMaster _puppetMaster;
    public RootMotion.Dynamics.PuppetMaster.StateSettings _stateSettings;

    [HideInInspector]
    public Transform _hands;
    [HideInInspector]
    public AudioSource _audioSource;
    public AudioClip[] _clips;


    [HideInInspector]
    public bool _isSecondPlayer;
    public float _walkSpeed;
    float _horizontalWalk;
    float _verticalWalk;
    string _secondPlayerPostfix;
    bool _isStopped;

    bool _isLayerChanged;
    [HideInInspector]
    public bool _isAttacked;

    Vector3 _handsPostionAttackState = new Vector3(0f, -0.6f, 0.2f);
    Vector3 _handsRotationAttackState = new Vector3(140f, 0f, 0f);

    bool _isFirstTime = true;
    bool _isMoved = true;

    Tweener _tweener;

    [HideInInspector]
    public bool _isSwordHit;

    // Start is called before the first frame update
    void Start()
    {
        // Turns collision among layer 8 objects back on; the teleport and tornado controllers
        // switch it off, and the setting is global.
        Physics.IgnoreLayerCollision(8, 8, false);

        _isSecondPlayer = name == "Player 2" ? true : false;
        _secondPlayerPostfix = _isSecondPlayer ? "_2" : string.Empty;

        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        _audioSource = GetComponent<AudioSource>();
        _playerRigidBody = GetComponent<Rigidbody>();
        _hands = transform.Find("CenterEyeAnchor/Hands");

        // Player 2 faces "Character 1", and any other name faces "Character 2".
        _enemyTransform = GameObject.FindGameObjectWithTag("Character " + (_isSecondPlayer ? "1" : "2")).transform;
    }

    private void FixedUpdate()
    {
        PhysicsProcess();
    }

    // Update is called once per frame
    void Update()
    {
        Input();
    }

    private void LateUpdate()
    {
        TransfromProcess();
    }

    void PhysicsProcess()
    {
        _playerRigidBody.velocity = new Vector3(_horizontalWalk * _walkSpeed, _playerRigidBody.velocity.y, _verticalWalk * _walkSpeed);
    }

    void Input()
    {
        // While the game is over or a strike holds the fighter, input is zeroed so FixedUpdate
        // stops horizontal motion but keeps falling speed.
        if (_gameManager._isGameEnd || _isStopped)
        {
            _horizontalWalk = 0f;
            _verticalWalk = 0f;
            return;
        }

        _horizontalWalk = CnInputManager.GetAxis("Horizontal" + _secondPlayerPostfix);
        _verticalWalk = CnInputManager.GetAxis("Vertical" + _secondPlayerPostfix);
    }

    void TransfromProcess()
    {
        if (_gameManager._isGameEnd)
        {
            return;
        }

        // Puts the weapon on layer 11 once; the weapon scripts test that layer to detect blade
        // clashes.
        if (!_isLayerChanged)
        {
            _weaponScript.gameObject.layer = 11;
            _isLayerChanged = true;
        }

        if (Mathf.Abs(_horizontalWalk) > 0f || Mathf.Abs(_verticalWalk) > 0f)
        {
            // Scaling the Euler angles by (0,1,0) keeps only yaw, so the body turns toward the
            // enemy without tilting.
            transform.LookAt(_enemyTransform);
            transform.eulerAngles = Vector3.Scale(transform.eulerAngles, Vector3.up);
            // Until the first move, no strike can start, so a fighter standing still at spawn
            // never attacks.
            _isFirstTime = false;

            // _isMoved re-arms only once the previous strike's tween has stopped, so moving
            // mid-return does not queue a second strike.
            if (_tweener != null)
            {
                if (!_tweener.IsPlaying())
                {
                    _isMoved = true;
                }
            }
        }

        if (_horizontalWalk == 0f && _verticalWalk == 0f && !_isFirstTime && !_isAttacked && _isMoved)
        {
            _isSwordHit = false;
            // The move takes 0.5 s and the rotation 0.3 s; only the move tween's completion starts
            // the return.
            _tweener = _hands.DOLocalMove(_handsPostionAttackState, .5f).OnComplete(ResetToNormalState);
            _hands.DOLocalRotate(_handsRotationAttackState, .3f);

            _isAttacked = true;
            _isMoved = false;

            StartCoroutine(WaitForSwordDown());
        }
    }

    public void ResetToNormalState()
    {
        // Returns while the strike tween still plays, so callers that interrupt a strike kill the
        // hand tweens first.
        if (_tweener != null)
        {
            if (_tweener.IsPlaying())
            {
                return;
            }
        }

        // After a clash the hands return quickly in 0.6 s; otherwise they bounce back over 1.5 s.
        // Either way the blade cannot kill until EndAttack.
        if (_isSwordHit)
        {
            _tweener = _hands.DOLocalMove(Vector3.zero, .6f).OnComplete(EndAttack);
            _hands.DOLocalRotate(Vector3.zero, .4f);
            _weaponScript._canKill = false;
        }
        else
        {
            _tweener = _hands.DOLocalMove(Vector3.zero, 1.5f).SetEase(Ease.OutBounce).OnComplete(EndAttack);
            _hands.DOLocalRotate(Vector3.zero, 1.3f).SetEase(Ease.OutBounce);
            _weaponScript._canKill = false;
        }
    }

    void EndAttack()
    {
        _isAttacked = false;
        _weaponScript._canKill = true;
    }

    public void DropWeapon()
    {
        _weaponScript.transform.parent = null;
        _weaponScript.GetComponent<Rigidbody>().isKinematic = false;
        _weaponScript.GetComponentInChildren<BoxCollider>().isTrigger = false;
        _weaponScript.transform.parent = null;
        _weaponScript.enabled = false;
    }

    public void Death()
    {
        // GameObject.Find only sees active objects and the camera is deactivated below, so the
        // winner is reported once and later calls stop here.
        if (GameObject.Find("GameCamera") == null)
        {
            return;
        }

        GameObject.Find("GameCamera").SetActive(false);

        if (_isSecondPlayer)
        {
            _gameManager.FirstPlayerWin();
        }
        else
        {
            _gameManager.SecondPlayerWin();
        }
        // Ragdolls the body with PuppetMaster's default state settings.
        _puppetMaster.Kill(RootMotion.Dynamics.PuppetMaster.StateSettings.Default);
    }

    public void FootStep()
    {
        _audioSource.pitch = Random.Range(0.9f, 1.1f);
        _audioSource.PlayOneShot(_clips[0]);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "DeathTrigger")
        {
            Death();
        }
    }

    IEnumerator WaitForSwordDown()
    {
        // Holds input at zero for 0.6 s, just past the 0.5 s strike move.
        _isStopped = true;

        yield return new WaitForSeconds(0.6f);
        _isStopped = false;
    }
}
