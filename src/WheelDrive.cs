using UnityEngine;

/// <summary>
/// Drives a car's wheel colliders. The car scripts set torque (-1..1), angle (degrees) and handBrake
/// each frame; every physics step they are handed to the wheels: the steer angle to the front wheels
/// (those ahead of the car's centre), torque times maxTorque and the hand brake to every wheel.
/// </summary>
public class WheelDrive : MonoBehaviour
{
    public float maxAngle = 30f;
    public float maxTorque = 300f;
    public float brakeTorque = 30000f;

    [HideInInspector] public float torque;
    [HideInInspector] public float angle;
    [HideInInspector] public float handBrake;

    WheelCollider[] _wheels;

    void Start()
    {
        _wheels = GetComponentsInChildren<WheelCollider>();
    }

    void FixedUpdate()
    {
        foreach (WheelCollider wheel in _wheels)
        {
            if (transform.InverseTransformPoint(wheel.transform.position).z > 0) { wheel.steerAngle = angle; }

            wheel.motorTorque = torque * maxTorque;
            wheel.brakeTorque = handBrake;
        }
    }
}
