/*
 * Drives a wandering ragdoll character that spins in place while drifting toward random points.
 * Each Update copies the NavMeshAgent's horizontal velocity into fields and re-issues the
 * destination. Each FixedUpdate writes those fields onto the Rigidbody, so the agent plans the
 * path and the body does the moving. A coroutine holds _isWalking true for 4 to 7 seconds, and a
 * new random destination is picked only after it clears. Death hands the body to PuppetMaster's
 * kill state, turns off IK and the FSM, and drops the held prop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using RootMotion.Dynamics;
using RootMotion.FinalIK;

public class TornadoModeAIDrunkControllerScript : MonoBehaviour
{
    private Rigidbody _AI_Rigidbody;
    private NavMeshAgent _agent;
    private PlayMakerFSM _playmakerFSM;
    [HideInInspector]
    public AudioSource _audioSource;
    public AudioClip[] _clips;

    public float _rotateSpeed = 6;

    public PuppetMaster _puppetMaster;
    public PuppetMaster.StateSettings _stateSettings;

    public float _walkSpeed;
    private float _horizontalWalk;
    private float _verticalWalk;
    private bool _isWalking;
    private Vector3 _randomDestination;

    void Start()
    {
        // Turns off collisions between objects on layer 8 and each other; this is a global physics
        // setting, not a per-object one.
        Physics.IgnoreLayerCollision(8, 8, true);

        _audioSource = GetComponent<AudioSource>();
        _agent = GetComponent<NavMeshAgent>();
        // Speed is copied only once here, so later changes to _walkSpeed do not reach the agent.
        _agent.speed = _walkSpeed;
        _AI_Rigidbody = GetComponent<Rigidbody>();

        _playmakerFSM = GetComponentInChildren<PlayMakerFSM>();
        // Puts the child prop into the prop root so the character starts out holding it;
        // DropWeapon and Death release it by setting null.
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
        // Y velocity is kept from the body so gravity still acts; only X and Z come from the
        // agent, as stored in the last Update.
        _AI_Rigidbody.velocity = new Vector3(_horizontalWalk, _AI_Rigidbody.velocity.y, _verticalWalk);
        // Sets a constant spin about Y every physics step, which overrides any spin picked up from
        // collisions.
        _AI_Rigidbody.angularVelocity = new Vector3(0, _rotateSpeed, 0);
    }

    void AI_MakeWaypoint()
    {
        // Velocity is read before SetDestination, so it reflects the path already being followed.
        _horizontalWalk = _agent.velocity.x;
        _verticalWalk = _agent.velocity.z;

        // Called every frame, even while walking; before the first pick, _randomDestination is the
        // zero vector.
        _agent.SetDestination(_randomDestination);

        if (_isWalking)
        {
            return;
        }

        // Integer Range excludes its maximum, so X falls in 75..85 and Z in 91..95, at the current
        // height.
        _randomDestination = new Vector3(Random.Range(75, 86), transform.position.y, Random.Range(91, 96));
        // The integer overload gives a wait of 4..7 whole seconds, passed on as a float.
        StartCoroutine(WaitForWalking(Random.Range(4, 8)));
    }

    public void DropWeapon()
    {
        GetComponentInChildren<PropRoot>().currentProp = null;
    }

    public void Death()
    {
        // Kills through PuppetMaster using the inspector-set state settings, then sets IK on the
        // "Character" child to no effect, stops the FSM and releases the prop.
        _puppetMaster.Kill(_stateSettings);
        _puppetMaster.muscleDamper = 10;
        transform.Find("Character").GetComponent<FullBodyBipedIK>().enabled = false;
        transform.Find("Character").GetComponent<VRIK>().solver.IKPositionWeight = 0;
        _playmakerFSM.enabled = false;
        GetComponentInChildren<PropRoot>().currentProp = null;
    }

    public void FootStep()
    {
        // Pitch is drawn from 0.9 to 1.1 on each step; only the first clip is ever played here.
        _audioSource.pitch = Random.Range(0.9f, 1.1f);
        _audioSource.PlayOneShot(_clips[0]);
    }

    void OnTriggerEnter(Collider other)
    {
        // Any trigger tagged DeathTrigger calls Death, with nothing to stop it from running again
        // on a later entry.
        if (other.tag == "DeathTrigger")
        {            
            Death();
        }
    }

    IEnumerator WaitForWalking(float time)
    {
        // Set before the wait so that AI_MakeWaypoint keeps the current destination until the time
        // has passed.
        _isWalking = true;
        yield return new WaitForSeconds(time);
        _isWalking = false;
    }
}
