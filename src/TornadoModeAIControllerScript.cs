/*
 * Chases the human fighter in tornado mode. Each Update asks the NavMeshAgent for a path to
 * "Character 1" and stores the agent's planar velocity. FixedUpdate writes that velocity to the
 * rigidbody, together with a constant yaw spin of _rotateSpeed. Start equips the child prop and
 * DropWeapon removes it. Death ragdolls the body, switches off both IK solvers, and gives the win
 * to the first player.
 */
using UnityEngine;
using RootMotion.FinalIK;
using RootMotion.Dynamics;
using UnityEngine.AI;

public class TornadoModeAIControllerScript : MonoBehaviour
{

    Rigidbody _AI_Rigidbody;
    TornadoModeAIWeaponScript _weaponScript;
    GameManager _gameManager;
    NavMeshAgent _agent;
    Transform _enemyTransfrom;

    [HideInInspector]
    public AudioSource _audioSource;

    public AudioClip[] _clips;
    public PuppetMaster _puppetMaster;
    public PuppetMaster.StateSettings _stateSettings;

    public float _walkSpeed;
    public float _rotateSpeed;
    float _horizontalWalk;
    float _verticalWalk;

    // Start is called before the first frame update
    void Start()
    {
        Physics.IgnoreLayerCollision(8, 8, true);
        _gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        _audioSource = GetComponent<AudioSource>();
        _agent = GetComponent<NavMeshAgent>();
        _agent.speed = _walkSpeed;

        _enemyTransfrom = GameObject.FindGameObjectWithTag("Character 1").transform;
        _AI_Rigidbody = GetComponent<Rigidbody>();

        _weaponScript = GetComponentInChildren<TornadoModeAIWeaponScript>();
        GetComponentInChildren<PropRoot>().currentProp = GetComponentInChildren<PropTemplate>();
    }

    void FixedUpdate()
    {
        PhysicsProcess();
    }

    void Update()
    {
        AI_MakeWaypoint();
    }

    void PhysicsProcess()
    {
        // The agent's velocity already runs at _walkSpeed, so it is copied as it is.
        _AI_Rigidbody.velocity = new Vector3(_horizontalWalk, _AI_Rigidbody.velocity.y, _verticalWalk);
        // Spins at a constant rate every physics step, whether or not the body moves.
        _AI_Rigidbody.angularVelocity = new Vector3(0f, _rotateSpeed, 0f);
    }

    void AI_MakeWaypoint()
    {
        _agent.SetDestination(_enemyTransfrom.position);

        // Only x and z are taken, so the rigidbody keeps its own y velocity and gravity still
        // acts.
        _horizontalWalk = _agent.velocity.x;
        _verticalWalk = _agent.velocity.z; 
    }

    public void DropWeapon()
    {
        GetComponentInChildren<PropRoot>().currentProp = null;
        _weaponScript.enabled = false;
    }

    public void Death()
    {
        // The ragdoll steps run before the camera check, so a death after the round is decided
        // still collapses the body.
        _puppetMaster.Kill(_stateSettings);
        _puppetMaster.muscleDamper = 10f;
        transform.Find("Character").GetComponent<FullBodyBipedIK>().enabled = false;
        transform.Find("Character").GetComponent<VRIK>().solver.IKPositionWeight = 0f;
        GetComponentInChildren<PropRoot>().currentProp = null;

        // Find ignores inactive objects, so once the camera is off FirstPlayerWin is not called
        // again.
        if (GameObject.Find("GameCamera") == null)
        {
            return;
        }

        GameObject.Find("GameCamera").SetActive(false);
        _gameManager.FirstPlayerWin();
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
