/*
 * Drives an ambient car round a list of waypoint transforms in order, steering with a NavMeshAgent
 * on the child "AI" whose desired velocity, in the car's own space, sets WheelDrive steering and
 * torque. When the current waypoint lies behind the car, it reverses at full lock until the point
 * is ahead again, then brakes to below speed 5 before driving forward. Reaching a waypoint moves
 * on to the next, and after the last the car either wraps round to the first or teleports to it,
 * depending on _teleportToStart.
 */
using UnityEngine;
using UnityEngine.AI;

public class EnvironmentCarAI : MonoBehaviour
{
    public Transform[] _paths;
    /// <summary>
    /// When true, the car is put back at _paths[0] after the last waypoint instead of driving
    /// there.
    /// </summary>
    public bool _teleportToStart;

    private NavMeshAgent _agent;
    private WheelDrive _wheelDrive;
    private Rigidbody _rb;
    private int _currentPath;
    /// <summary>
    /// Set while reversing towards a waypoint behind the car; forward steering is skipped until the
    /// flag clears.
    /// </summary>
    private bool _isReverse;

    void Start()
    {
        _agent = transform.Find("AI").GetComponent<NavMeshAgent>();
        _wheelDrive = GetComponent<WheelDrive>();
        _rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        GenerateWayPoint();
    }

    private void FixedUpdate()
    {
        PhysicsProcess();
    }

    private void PhysicsProcess()
    {
        // When tipped beyond 90 degrees, torque about the car's right axis is applied every
        // physics step to right the car.
        if (Mathf.Abs(transform.eulerAngles.z > 180 ? transform.eulerAngles.z - 360 : transform.eulerAngles.z) > 90)
        {
            _rb.AddTorque(transform.TransformDirection(Vector3.right) * 800);
        }
    }

    private void GenerateWayPoint()
    {
        _agent.transform.localPosition = Vector3.zero;
        _agent.transform.eulerAngles = Vector3.zero;

        _agent.SetDestination(_paths[_currentPath].position);

        Vector3 desiredValue = transform.InverseTransformDirection(_agent.desiredVelocity);

        if (!_isReverse)
        {
            _wheelDrive.angle = Mathf.Lerp(_wheelDrive.angle, desiredValue.x * _wheelDrive.maxAngle, Time.deltaTime * 10f);
            _wheelDrive.torque = desiredValue.z * _wheelDrive.maxTorque * Mathf.Clamp(Mathf.Abs(desiredValue.x) * _wheelDrive.maxTorque, 1, 5);
        }

        // Target behind (local z < 0): full lock towards it with the sign flipped for reversing,
        // e.g. a target on the left (x < 0) gives +maxAngle.
        if(transform.InverseTransformPoint(_paths[_currentPath].position).z < 0)
        {
            _wheelDrive.angle = Mathf.Lerp(_wheelDrive.angle, transform.InverseTransformPoint(_paths[_currentPath].position).x < 0 ? _wheelDrive.maxAngle : -_wheelDrive.maxAngle, Time.deltaTime * 10f);
            _wheelDrive.torque = desiredValue.z * _wheelDrive.maxTorque * _wheelDrive.maxTorque;
            _isReverse = true;
        }

        if(_isReverse)
        {
            // Once the target is ahead again, the car brakes with no torque and leaves reverse
            // only after slowing below 5.
            if (transform.InverseTransformPoint(_paths[_currentPath].position).z > 0)
            {
                _wheelDrive.handBrake = _wheelDrive.brakeTorque;
                _wheelDrive.torque = 0;

                if (_rb.velocity.magnitude < 5)
                    _isReverse = false;
            }
        }

        // Arriving within the agent's stopping distance advances the index. After the last point
        // it wraps to 0, or with _teleportToStart it jumps to _paths[0] and heads for _paths[1].
        if (Vector3.Distance(transform.position, _paths[_currentPath].position) < _agent.stoppingDistance)
        {
            _wheelDrive.handBrake = _wheelDrive.brakeTorque;
            _currentPath++;

            if (_currentPath == _paths.Length && !_teleportToStart)
            {
                _currentPath = 0;
            }
            else if(_currentPath == _paths.Length && _teleportToStart)
            {
                transform.position = _paths[0].position;
                transform.rotation = _paths[0].rotation;
                _rb.velocity = Vector3.zero;
                _wheelDrive.torque = 0;
                _currentPath = 1;
            }
        }
        else if (!_isReverse || transform.InverseTransformPoint(_paths[_currentPath].position).z <= 0)
        {
            // Released, unless a reversing car is braking for a target that is ahead again.
            _wheelDrive.handBrake = 0f;
        }

        // Falling below y -5 always resets the car to _paths[0] and aims it at _paths[1], whatever
        // _teleportToStart says.
        if (transform.position.y < -5f)
        {
            transform.position = _paths[0].position;
            transform.rotation = _paths[0].rotation;
            _rb.velocity = Vector3.zero;
            _wheelDrive.torque = 0;
            _currentPath = 1;
        }
    }
}
