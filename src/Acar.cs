/*
 * Drives a wheeled car with WheelCollider physics from two inputs, torqueInput and steerInput,
 * which other code sets. Awake freezes the Rigidbody as kinematic, and FixedUpdate does nothing
 * until something clears that flag. Each active step reads the car's local velocity and
 * first-wheel rpm, sets motor torque, brakes and friction in ApplyTorque, and then steers and
 * syncs wheel visuals in WheelAlign. Setting slowDown turns each step into a countdown on
 * torqueInput that ends by freezing the car again. Reset levels the car and recentres it between
 * walls found by raycasts.
 */
using System.Collections.Generic;
using UnityEngine;
public class Acar : MonoBehaviour
{
    public List<Wheel> wheels;
    public Transform centerOfMass;
    /// <summary>
    /// Layers that the Reset raycasts and AiCar's wall sensors test against.
    /// </summary>
    public LayerMask wallsLayerMaks;
    /// <summary>
    /// Sideways and brake friction stiffness used once GetCurrentMPH reports 1 or more.
    /// </summary>
    public float slipFactor;
    /// <summary>
    /// Compared with velocityMagnitude, not with the MPH value: at or above it motor torque drops
    /// to zero, and at half of it steering reaches minimumTurn.
    /// </summary>
    public float topSpeed;
    public float maxTorque;
    /// <summary>
    /// Wheel brake torque when full reverse opposes forward motion; AiCar also uses it as the size
    /// of its slowing impulse.
    /// </summary>
    public float brakeTorque;
    public float coefEngineBraking;
    /// <summary>
    /// Steer angles in degrees that steerInput scales; EvaluateSpeedToTurn picks between them by
    /// speed.
    /// </summary>
    public float maximumTurn;
    public float minimumTurn;
    /// <summary>
    /// While set, FixedUpdate only counts torqueInput down through SlowDown.
    /// </summary>
    public bool slowDown;

    /// <summary>
    /// AiCar sets this to 1 or -1; only exactly -1 enters the reverse braking branch, and its sign
    /// picks the forward or brake friction curve.
    /// </summary>
    [HideInInspector]
    public float torqueInput;

    /// <summary>
    /// Multiplies the speed-dependent turn angle; magnitudes under 0.01 are snapped to 0.
    /// </summary>
    [HideInInspector]
    public float steerInput;

    private WheelFrictionCurve _sidewayFrictionCurve;
    private WheelFrictionCurve _handbrakeFrictionCurveR;
    private WheelFrictionCurve _handbrakeFrictionCurveF;
    private WheelFrictionCurve _forwardFrictionCurve;
    private WheelFrictionCurve _brakeFrictionCurve;
    private bool _canDrive;
    /// <summary>
    /// WheelAlign receives the old value before rewriting it, so steering in one step follows the
    /// grounded state found in the previous step.
    /// </summary>
    private bool _canSteer;
    /// <summary>
    /// One spin-angle accumulator shared by every wheel's visual.
    /// </summary>
    private float _rotationValue;
    protected Rigidbody carRigidbody;
    /// <summary>
    /// Speed from the last active step, read by GetCurrentMPH, steering and AiCar.
    /// </summary>
    protected float velocityMagnitude;
    protected float rpm;

    protected virtual void Awake()
    {
        SetupWheelFrictionCurves();

        // Needs centerOfMass assigned; its local position becomes the body's centre of mass.
        rigidbody.centerOfMass = centerOfMass.localPosition;
        // Caps spin at 2 radians per second.
        rigidbody.maxAngularVelocity = 2;

        carRigidbody = rigidbody;
        // Starts frozen; FixedUpdate skips all physics work while kinematic.
        carRigidbody.isKinematic = true;
    }
    protected virtual void Start()
    {
        RaycastHit hit = new RaycastHit();
        // Drops the car onto the surface straight below; with no hit it stays put.
        if (Physics.Raycast(transform.position, -transform.up, out hit))
        {
            this.transform.position = hit.point;
        }
    }

    protected virtual void FixedUpdate()
    {
        if (carRigidbody.isKinematic)
            return;

        if (slowDown)
        {
            SlowDown();
            return;
        }

        // In local space z is forward speed, so its sign tells ApplyTorque and WheelAlign whether
        // the car rolls forward or backward.
        Vector3 relativeVelocity = transform.InverseTransformDirection(carRigidbody.velocity);

        velocityMagnitude = relativeVelocity.magnitude;
        // Needs at least one wheel; the first wheel's rpm drives engine braking.
        rpm = wheels[0].collider.rpm;

        // Torque before steering; WheelAlign uses the velocityMagnitude set just above.
        ApplyTorque(relativeVelocity);

        WheelAlign(_canSteer, relativeVelocity);
    }

    public void Reset()
    {
        carRigidbody.velocity = Vector3.zero;
        // Linear motion stops and only yaw is kept, so the car sits level.
        transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);

        RaycastHit hit;

        float x = 0;
        float x2 = 0;
        float z = 0;
        float z2 = 0;

        // Rays start 0.25 above the pivot and reach 15; a distance of 0 counts as no hit.
        if (Physics.Raycast( transform.position + Vector3.up * 0.25f, transform.right, out hit, 15, wallsLayerMaks))
        {
            x = hit.distance;
        }
        if (Physics.Raycast(transform.position + Vector3.up * 0.25f, -transform.right, out hit, 15, wallsLayerMaks))
        {
            x2 = hit.distance;
        }

        float delX = 0f;

        // Right wall at 6 and left at 2 give delX 2, leaving 4 on each side; a wall on one side
        // only moves the car 1.5 away from it, and no walls leave it in place.
        if(x == 0 && x2 ==0)
        {
            delX = 0;
        }
        else if(x == 0 || x2 == 0)
        {
            if (x == 0)
            {
                delX = 1.5f;
            }
            else if(x2 == 0)
            {
                delX = -1.5f;
            }
        }
        else
        {
            delX = (x - x2) * 0.5f;
        }

        // Same centring along the forward axis.
        if (Physics.Raycast(transform.position + Vector3.up * 0.25f, transform.forward, out hit, 15, wallsLayerMaks))
        {
            z = hit.distance;
        }
        if (Physics.Raycast(transform.position + Vector3.up * 0.25f, -transform.forward, out hit, 15, wallsLayerMaks))
        {
            z2 = hit.distance;
        }

        float delZ = 0f;

        if (z == 0 && z2 == 0)
        {
            delZ = 0;
        }
        else if (z == 0 || z2 == 0)
        {
            if (z == 0)
            {
                delZ = 1.5f;
            }
            else if (z2 == 0)
            {
                delZ = -1.5f;
            }
        }
        else
        {
            delZ = (z - z2) * 0.5f;
        }

        // Both offsets use the car's own axes after the yaw-only rotation above.
        transform.position += transform.right * delX + transform.forward * delZ;
    }

    private void WheelAlign(bool canSteer, Vector3 relativeVelocity)
    {
        int groundedWheels = 0;

        // Angular drag grows with forward speed, e.g. 10 gives 2, and drops to 0 when the throttle
        // sign opposes the direction of travel.
        carRigidbody.angularDrag = Mathf.Abs(relativeVelocity.z) / 5.0f;
        if (Mathf.Sign(torqueInput) != Mathf.Sign(relativeVelocity.z))
            carRigidbody.angularDrag = 0.0f;

        _canDrive = false;
        _canSteer = false;

        for (int i = 0; i < wheels.Count; i++)
        {
            // TrafficCars instances skip wheel visuals and grounded checks, and from the first
            // wheel on canSteer stays true, so every wheel is steered.
            if (!(this is TrafficCars))
            {
                // The visual wheel follows its collider; the shared spin angle adds rpm × 0.25 ×
                // deltaTime per wheel per step.
                wheels[i].transform.position = wheels[i].collider.transform.position;
                _rotationValue += wheels[i].collider.rpm * 0.25f * Time.deltaTime;

                wheels[i].transform.rotation = wheels[i].collider.transform.rotation *
                                            Quaternion.Euler(_rotationValue, 0, wheels[i].collider.transform.rotation.z);

                WheelHit hit;
                if (!wheels[i].collider.GetGroundHit(out hit))
                    groundedWheels++;

                // Any grounded wheel enables driving, and a grounded Steer wheel enables steering
                // for the next step.
                if (wheels[i].collider.isGrounded)
                {
                    _canDrive = true;

                    if (wheels[i].type == WheelType.Steer)
                        _canSteer = true;
                }
            }
            else
            {
                canSteer = true;
            }
            if (canSteer)
            {
                float speedTurnFactor = EvaluateSpeedToTurn(velocityMagnitude);

                if (Mathf.Abs(steerInput) < 0.01f)
                    steerInput = 0.0f;

                // With the EvaluateSpeedToTurn example, factor 20 and steerInput 0.5 give a 10
                // degree angle; other wheels are held straight.
                if (wheels[i].type == WheelType.Steer)
                    wheels[i].collider.steerAngle = (speedTurnFactor) * steerInput;
                else
                    wheels[i].collider.steerAngle = 0;
            }
        }
    }

    protected void ApplyTorque(Vector3 relativeVelocity)
    {
        // Below 1 MPH sideways grip jumps to stiffness 10, while the brake curve keeps its last
        // stiffness.
        if (Mathf.Abs(GetCurrentMPH()) < 1)
        {
            _sidewayFrictionCurve.stiffness = 10;
        }
        else
        {
            _sidewayFrictionCurve.stiffness = slipFactor;
            _brakeFrictionCurve.stiffness = slipFactor;
        }

        // Indexes wheels 0 to 3 directly, so the list needs at least four wheels.
        for (int i = 0; i < 4; i++)
        {
            // Any nonzero input releases the brakes first; only the reverse-while-rolling-forward
            // case sets them again.
            if (torqueInput != 0)
            {
                wheels[i].collider.brakeTorque = 0;
                if (torqueInput == -1 && relativeVelocity.z > 0)
                {
                    // Full reverse (-1) brakes while the car still rolls forward, and drives
                    // backward once it has stopped. Engine braking is coefEngineBraking × rpm / 60,
                    // so a coefficient of 10 at 600 rpm gives 100.
                    wheels[i].collider.brakeTorque = brakeTorque + coefEngineBraking * rpm * 0.016666f;
                }

                // At or above topSpeed motor torque is cut, but brakes stay as set.
                if (velocityMagnitude < topSpeed)
                {
                    wheels[i].collider.motorTorque = maxTorque * torqueInput;
                }
                else
                {
                    wheels[i].collider.motorTorque = 0;
                }
            }
            else
            {
                // With no input the brake term multiplies by zero, so only engine braking slows
                // the car.
                wheels[i].collider.brakeTorque = brakeTorque * Mathf.Abs(torqueInput) + coefEngineBraking * rpm * 0.016666f;
                
                wheels[i].collider.motorTorque = 0;
            }

            wheels[i].collider.sidewaysFriction = _sidewayFrictionCurve;
            // Mathf.Sign returns 1 for 0, so zero input while rolling forward or stopped counts as
            // matching and keeps the forward curve; opposing signs use the brake curve.
            wheels[i].collider.forwardFriction = Mathf.Sign(torqueInput) == Mathf.Sign(relativeVelocity.z) ? _forwardFrictionCurve : _brakeFrictionCurve;
        }
    }

    /// <summary>
    /// Falls linearly from maximumTurn at rest to minimumTurn at half top speed, then stays at
    /// minimumTurn. With topSpeed 40, min 10 and max 30: speed 10 gives 20, and speed 20 or more
    /// gives 10.
    /// </summary>
    private float EvaluateSpeedToTurn(float speed)
    {
        if (speed > topSpeed * 0.5f)
        {
            return minimumTurn;
        }
        
        float x = 1 - (speed / (topSpeed * 0.5f));

        return minimumTurn + x * (maximumTurn - minimumTurn);
    }

    private void ApplySteering(bool canSteer, Vector3 relativeVelocity)
    {
        // Same drag and steering rules as WheelAlign, applied to all wheels at once without
        // grounded checks or wheel visuals.
        carRigidbody.angularDrag = Mathf.Abs(relativeVelocity.z) / 5.0f;
        if (Mathf.Sign(torqueInput) != Mathf.Sign(relativeVelocity.z))
            carRigidbody.angularDrag = 0.0f;

        if (canSteer)
        {
            float speedTurnFactor = EvaluateSpeedToTurn(velocityMagnitude);

            if (Mathf.Abs(steerInput) < 0.01f)
                steerInput = 0.0f;

            foreach (var wheel in wheels)
            {
                if (wheel.type == WheelType.Steer)
                    wheel.collider.steerAngle = (speedTurnFactor) * steerInput;
                else
                    wheel.collider.steerAngle = 0;
            }
        }
    }

    public float GetCurrentMPH()
    {
        // Scales speed by 2.6, e.g. 10 gives 26.
        return velocityMagnitude * 2.6f;
    }

    /// <summary>
    /// The sideways and brake curves start identical. ApplyTorque overwrites their stiffness every
    /// step.
    /// </summary>
    private void SetupWheelFrictionCurves()
    {
        _sidewayFrictionCurve.extremumSlip = 1;
        _sidewayFrictionCurve.extremumValue = 500;
        _sidewayFrictionCurve.asymptoteSlip = 2;
        _sidewayFrictionCurve.asymptoteValue = 250;
        _sidewayFrictionCurve.stiffness = 1;

        _handbrakeFrictionCurveR.extremumSlip = 1;
        _handbrakeFrictionCurveR.extremumValue = 300;
        _handbrakeFrictionCurveR.asymptoteSlip = 2;
        _handbrakeFrictionCurveR.asymptoteValue = 150;
        _handbrakeFrictionCurveR.stiffness = 0;

        _handbrakeFrictionCurveF.extremumSlip = 1;
        _handbrakeFrictionCurveF.extremumValue = 300;
        _handbrakeFrictionCurveF.asymptoteSlip = 2;
        _handbrakeFrictionCurveF.asymptoteValue = 150;
        _handbrakeFrictionCurveF.stiffness = 2.0f;

        // Extremum value 12000 against the brake curve's 500, so switching to the brake curve cuts
        // forward grip sharply.
        _forwardFrictionCurve.extremumSlip = 1;
        _forwardFrictionCurve.extremumValue = 12000;
        _forwardFrictionCurve.asymptoteSlip = 2;
        _forwardFrictionCurve.asymptoteValue = 9000;
        _forwardFrictionCurve.stiffness = 1;

        _brakeFrictionCurve.extremumSlip = 1;
        _brakeFrictionCurve.extremumValue = 500;
        _brakeFrictionCurve.asymptoteSlip = 2;
        _brakeFrictionCurve.asymptoteValue = 250;
        _brakeFrictionCurve.stiffness = 1;
    }

    public void SlowDown()
    {
        // Runs from FixedUpdate, so each call subtracts one physics step: from 1 at a 0.02 s step
        // the car freezes after 50 steps. ApplyTorque does not run meanwhile, so the falling value
        // acts only as a countdown.
        torqueInput -= Time.deltaTime;

        if(torqueInput <= 0)
        {
            // Once frozen, FixedUpdate returns early and the car stays still until isKinematic is
            // cleared.
            carRigidbody.isKinematic = true;
        }
    }
}
