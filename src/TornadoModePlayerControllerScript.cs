/*
 * Controls one spinning player in tornado mode, using the object's name to tell "Player 2" from
 * player 1. Update reads the on-screen control axes, with "_2" added for the second player, and
 * FixedUpdate turns them into planar velocity plus a constant spin. Death kills the PuppetMaster
 * ragdoll, disables IK and the prop, and, if GameCamera can still be found, hides it and gives the
 * win to the other player through GameManager.
 */
using UnityEngine;
using CnControls;
using RootMotion.Dynamics;
using RootMotion.FinalIK;

public class TornadoModePlayerControllerScript : MonoBehaviour
{
    private Rigidbody _playerRigidBody;
    private WeaponTornadoModeScript _weaponScript;
    private GameManager _gameManager;

    [HideInInspector]
    public AudioSource _audioSource;
    public AudioClip[] _clips;

    [HideInInspector]
    public bool _isSecondPlayer;

    public float _rotateSpeed = 6;

    public PuppetMaster _puppetMaster;
    public PuppetMaster.StateSettings _stateSettings;

    public float _walkSpeed;
    private float _horizontalWalk;
    private float _verticalWalk;
    private string _secondPlayerPostfix;

    void Start()
    {
        Physics.IgnoreLayerCollision(8, 8, true);
        // Only the exact name "Player 2" counts; its axes then become "Horizontal_2" and
        // "Vertical_2".
        _isSecondPlayer = name == "Player 2" ? true : false;
        _secondPlayerPostfix = _isSecondPlayer ? "_2" : string.Empty;

        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        _audioSource = GetComponent<AudioSource>();
        _playerRigidBody = GetComponent<Rigidbody>();
        _weaponScript = GetComponentInChildren<WeaponTornadoModeScript>();
        GetComponentInChildren<PropRoot>().currentProp = GetComponentInChildren<PropTemplate>();
    }

    void FixedUpdate()
    {
        PhysicsProcess();
    }

    void Update()
    {
        Input();
    }

    void Input()
    {
        _horizontalWalk = CnInputManager.GetAxis("Horizontal" + _secondPlayerPostfix);
        _verticalWalk = CnInputManager.GetAxis("Vertical" + _secondPlayerPostfix);
    }

    void PhysicsProcess()
    {
        // Each axis is scaled by _walkSpeed, e.g. 0.5 * 4 gives 2 units per second; Y is kept so
        // gravity still applies.
        _playerRigidBody.velocity = new Vector3(_horizontalWalk * _walkSpeed, _playerRigidBody.velocity.y, _verticalWalk * _walkSpeed);
        // WeaponTornadoModeScript sets _rotateSpeed to 0 during clashes and back to 6 on exit, so
        // this line stops and restarts the spin.
        _playerRigidBody.angularVelocity = new Vector3(0, _rotateSpeed, 0);
    }

    public void DropWeapon()
    {
        GetComponentInChildren<PropRoot>().currentProp = null;
        // Disabling the weapon script stops it from reacting to further collisions.
        _weaponScript.enabled = false;
    }

    public void Death()
    {
        _puppetMaster.Kill(_stateSettings);
        _puppetMaster.muscleDamper = 10;

        transform.Find("Character").GetComponent<FullBodyBipedIK>().enabled = false;
        transform.Find("Character").GetComponent<VRIK>().solver.IKPositionWeight = 0;
        GetComponentInChildren<PropRoot>().currentProp = null;

        // GameObject.Find skips inactive objects, so once a death has hidden the camera, later
        // deaths return here and no second win is awarded.
        if (GameObject.Find("GameCamera") == null)
        {
            return;
        }

        GameObject.Find("GameCamera").SetActive(false);
        // The second player dying means the first player wins, and the reverse.
        if (_isSecondPlayer)
        {
            _gameManager.FirstPlayerWin();
            return;
        }
        else
        {
            _gameManager.SecondPlayerWin();
        }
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
}
