/*
 * Extends the wheeled car with a self-driving loop. Each physics step, after the base physics has
 * run, it applies full forward throttle, or full reverse while recovering from being stuck, and
 * sets steering from a set of raycast sensors that steer harder the nearer a wall is. A stuck
 * timer and a reverse counter share state across steps to switch reversing on and off. Triggers
 * tagged RotateRight can start a coroutine that turns the car by 90 degrees either way. Awake also
 * records the instance in a static field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AiCar : Acar
{ 
    /// <summary>
    /// Reach of the two offset forward rays; the centre ray reaches twice as far, and steering
    /// divides this by the hit distance.
    /// </summary>
    public float forwardSensorLength = 5f;
    /// <summary>
    /// Seconds spent reversing once stuck.
    /// </summary>
    public float reverseFor;
    public float avoidSenstivity;
    public float avoidSpeed;
    private int _flag;
    public float _reverseCounter;
    public bool _reversing;
    /// <summary>
    /// Each Awake overwrites this, so with several AI cars it holds the last one awakened.
    /// </summary>
    public static AiCar Instance;
    public float _stuckTimer;
    /// <summary>
    /// Sideways offset of the two forward rays from the centre line.
    /// </summary>
    public float sideSensorDelta;
    /// <summary>
    /// Raises every sensor ray origin above the pivot.
    /// </summary>
    public Vector3 originDelta = new Vector3(0, 0.16f, 0);

    protected override void Awake()
    {
        base.Awake();

        Instance = this;
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void FixedUpdate()
    {
        // The base step runs first with the inputs set in the previous step, so new torque and
        // steering act one physics step later.
        base.FixedUpdate();

        if (carRigidbody.isKinematic || slowDown)
            return;

        // Exactly -1 while reversing, which the base class turns into braking until the car rolls
        // backward.
        torqueInput = _reversing ? -1 : 1;

        // The fresh RaycastHit only serves as scratch output for the sensor casts.
        DrawSensors(new RaycastHit());

        GoBackIfStuck();
    }

    /// <summary>
    /// The timer grows only while slower than 2 and not reversing, and clears otherwise, so only
    /// an unbroken slow spell counts. Past 1 second the car reverses for reverseFor seconds.
    /// </summary>
    private void GoBackIfStuck()
    {
        if (velocityMagnitude < 2 && !_reversing)
        {
            _stuckTimer += Time.deltaTime;
        }
        else
        {
            _stuckTimer = 0;
        }

        if (_stuckTimer > 1)
        {
            _reversing = true;
            _stuckTimer = 0;
        }

        if (_reversing)
        {
            // With reverseFor 2 the car backs up for just over 2 seconds; the stuck timer then
            // needs another unbroken second below speed 2.
            _reverseCounter += Time.deltaTime;

            if (_reverseCounter > reverseFor)
            {
                _reversing = false;
                _reverseCounter = 0;
            }
        }
    }

    private float forwardLeftSensorLength;
    private float forwardRightSensorLength;
    private float leftSensorLength;
    private float rightSensorLength;
    
    private bool _hitForwardLeft = false;
    private bool _hitForwardRight = false;
    private bool _hitLeft = false;
    private bool _hitRight = false;
    public float avoidSteer;

    public float sideSensorsLength;

    /// <summary>
    /// Every length, flag and avoidSteer is cleared first, so the steering is recomputed from
    /// scratch each step.
    /// </summary>
    private void DrawSensors(RaycastHit hit)
    {
        forwardRightSensorLength = 0;
        forwardLeftSensorLength = 0;
        leftSensorLength = 0;
        rightSensorLength = 0;

        _hitForwardLeft = false;
        _hitForwardRight = false;
        _hitLeft = false;
        _hitRight = false;
        avoidSteer = 0;

        // The centre ray tests the default raycast layers rather than wallsLayerMaks; above speed
        // 5 any hit pushes the car back with an impulse of brakeTorque every step.
        if (Physics.Raycast(transform.position + originDelta, transform.forward, out hit, forwardSensorLength * 2))
        {
            GameTools.DrawLine(transform.position + originDelta, hit.point, Color.red);

            if (velocityMagnitude > 5)
            {
                carRigidbody.AddForce(-transform.forward * brakeTorque, ForceMode.Impulse);
            }
        }

        if (Physics.Raycast(transform.position + originDelta, transform.right, out hit, sideSensorsLength, wallsLayerMaks))
        {
            GameTools.DrawLine(transform.position + originDelta, hit.point, Color.red);

            _hitRight = true;
            rightSensorLength = hit.distance;
        }

        if (Physics.Raycast(transform.position + originDelta, -transform.right, out hit, sideSensorsLength, wallsLayerMaks))
        {
            GameTools.DrawLine(transform.position + originDelta, hit.point, Color.red);

            _hitLeft = true;
            leftSensorLength = hit.distance;
        }

        // The forward pair start sideSensorDelta to each side, though their debug lines are drawn
        // from the centre origin.
        if (Physics.Raycast(transform.position + originDelta + transform.right * sideSensorDelta, transform.forward, out hit, forwardSensorLength, wallsLayerMaks))
        {
            GameTools.DrawLine(transform.position + originDelta, hit.point, Color.red);

            forwardRightSensorLength = hit.distance;
            _hitForwardRight = true;
        }

        if (Physics.Raycast(transform.position + originDelta - transform.right * sideSensorDelta, transform.forward, out hit, forwardSensorLength, wallsLayerMaks))
        {
            GameTools.DrawLine(transform.position + originDelta, hit.point, Color.red);

            forwardLeftSensorLength = hit.distance;
            _hitForwardLeft = true;
        }
        // Forward hits steer by forwardSensorLength divided by the hit distance, so length 5 and a
        // hit at 2.5 give 2. avoidSteer is not clamped here, so steerInput can exceed 1 in
        // magnitude.
        if(_hitForwardLeft || _hitForwardRight)
        {
            // With both forward rays blocked, side hits choose the direction; with no side hits
            // the sign follows which forward ray saw farther.
            if(_hitForwardLeft && _hitForwardRight)
            {
                if(_hitLeft || _hitRight)
                {
                    if(_hitLeft && _hitRight)
                    {
                        if(leftSensorLength > rightSensorLength)
                        {
                            avoidSteer -= forwardSensorLength / forwardRightSensorLength;
                        }
                        else
                        {
                            avoidSteer += forwardSensorLength / forwardLeftSensorLength;
                        }
                    }
                    else if (_hitLeft)
                    {
                        avoidSteer += forwardSensorLength / forwardLeftSensorLength;
                    }
                    else if (_hitRight)
                    {
                        avoidSteer -= forwardSensorLength / forwardRightSensorLength;
                    }
                }
                else
                {
                    if (forwardRightSensorLength > forwardLeftSensorLength)
                    {
                        avoidSteer += forwardSensorLength / forwardRightSensorLength;
                    }
                    else
                    {
                        avoidSteer -= forwardSensorLength / forwardLeftSensorLength;
                    }
                }
            }
            else if (_hitForwardLeft)
            {
                avoidSteer += forwardSensorLength / forwardLeftSensorLength;
            }
            else
            {
                avoidSteer -= forwardSensorLength / forwardRightSensorLength;
            }
        }
        else
        {
            // Only side walls give a fixed nudge of 2 × deltaTime, e.g. 0.04 at a 0.02 s step; a
            // left wall gives plus, a right wall minus, and with both the sign matches the nearer
            // wall's case.
            if (_hitLeft || _hitRight)
            {
                if(_hitLeft && _hitRight)
                {
                        if (leftSensorLength > rightSensorLength)
                        {
                            avoidSteer -= Time.deltaTime * 2;
                        }
                        else
                        {
                            avoidSteer += Time.deltaTime * 2;
                        }
                }
                else if(_hitLeft)
                {
                    avoidSteer += Time.deltaTime * 2;
                }
                else
                {
                    avoidSteer -= Time.deltaTime * 2;
                }
            }
        }

        GameTools.Log("Avoid Steer: " + avoidSteer);
        steerInput = avoidSteer;
    }

    private float middleSensorLength;

    /// <summary>
    /// Variant of DrawSensors that also records the centre ray distance, scales its braking impulse
    /// by nearness, halves the side-only nudge to deltaTime and clamps the result.
    /// </summary>
    private void Sensors(RaycastHit hit)
    {
        forwardRightSensorLength = 0;
        forwardLeftSensorLength = 0;
        leftSensorLength = 0;
        rightSensorLength = 0;
        middleSensorLength = 0;

        _hitForwardLeft = false;
        _hitForwardRight = false;
        _hitLeft = false;
        _hitRight = false;
        avoidSteer = 0;

        if (Physics.Raycast(transform.position + originDelta, transform.forward, out hit, forwardSensorLength * 2))
        {
            GameTools.DrawLine(transform.position + originDelta, hit.point, Color.red);
            // Stays 0 when the centre ray misses, which the braking check below treats as no
            // obstacle.
            middleSensorLength = hit.distance;
        } 

        if (Physics.Raycast(transform.position + originDelta, transform.right, out hit, sideSensorsLength, wallsLayerMaks))
        {
            GameTools.DrawLine(transform.position + originDelta, hit.point, Color.red);

            _hitRight = true;
            rightSensorLength = hit.distance;
        }

        if (Physics.Raycast(transform.position + originDelta, -transform.right, out hit, sideSensorsLength, wallsLayerMaks))
        {
            GameTools.DrawLine(transform.position + originDelta, hit.point, Color.red);

            _hitLeft = true;
            leftSensorLength = hit.distance;
        }

        if (Physics.Raycast(transform.position + originDelta + transform.right * sideSensorDelta, transform.forward, out hit, forwardSensorLength, wallsLayerMaks))
        {
            GameTools.DrawLine(transform.position + originDelta, hit.point, Color.red);

            forwardRightSensorLength = hit.distance;
            _hitForwardRight = true;
        }

        if (Physics.Raycast(transform.position + originDelta - transform.right * sideSensorDelta, transform.forward, out hit, forwardSensorLength, wallsLayerMaks))
        {
            GameTools.DrawLine(transform.position + originDelta, hit.point, Color.red);

            forwardLeftSensorLength = hit.distance;
            _hitForwardLeft = true;
        }
        if (_hitForwardLeft || _hitForwardRight)
        {
            if (_hitForwardRight && _hitForwardRight)
            {
                if (_hitLeft && _hitRight)
                {
                    if (leftSensorLength + forwardLeftSensorLength > rightSensorLength + forwardRightSensorLength)
                    {
                        avoidSteer -= forwardSensorLength / forwardLeftSensorLength;
                    }
                    else
                    {
                        avoidSteer += forwardSensorLength / forwardRightSensorLength;
                    }
                }
                else if (_hitLeft)
                {
                    avoidSteer += forwardSensorLength / forwardRightSensorLength;
                }
                else if (_hitRight)
                {
                    avoidSteer -= forwardSensorLength / forwardRightSensorLength;
                }
                else
                {
                    if (forwardRightSensorLength > forwardLeftSensorLength)
                    {
                        avoidSteer += forwardSensorLength / forwardLeftSensorLength;
                    }
                    else
                    {
                        avoidSteer -= forwardSensorLength / forwardRightSensorLength;
                    }
                }
            }
            else if (_hitForwardLeft)
            {
                avoidSpeed += forwardSensorLength / forwardLeftSensorLength;
            }
            else
            {
                avoidSpeed -= forwardSensorLength / forwardRightSensorLength;
            }
        }
        else
        {
            if (_hitLeft && _hitRight)
            {
                if (leftSensorLength > rightSensorLength)
                {
                    avoidSteer -= Time.deltaTime;
                }
                else
                {
                    avoidSteer += Time.deltaTime;
                }
            }
            else if (_hitLeft)
            {
                avoidSteer += Time.deltaTime;
            }
            else if (_hitRight)
            {
                avoidSteer -= Time.deltaTime;
            }
        }

        if(!_reversing)
        {
            // The impulse grows as the obstacle nears: length 5 with a hit at 2.5 doubles
            // brakeTorque. It is skipped while reversing or at speed 5 or below.
            if(middleSensorLength != 0 && velocityMagnitude > 5)
            {
                rigidbody.AddForce(transform.forward * -brakeTorque * forwardSensorLength / middleSensorLength, ForceMode.Impulse);
            }
        }

        // Keeps steerInput within one times the turn factor either way.
        avoidSteer = Mathf.Clamp(avoidSteer, -1, 1);
        steerInput = avoidSteer;
    }

    void OnTriggerEnter(Collider _trigger)
    {
        // Only triggers tagged RotateRight react.
        switch (_trigger.tag)
        {
            case "RotateRight":
                // Float Random.Range includes both ends, so each test passes about 51 percent of
                // the time: roughly half the triggers start a turn, and its direction is -90 or 90
                // with near even odds.
                if (Random.Range(0, 1f) > 0.49f)
                {
                    // Stopping by name ends a turn still running, so only one Rotate drives the
                    // rotation.
                    StopCoroutine("Rotate");
                    StartCoroutine("Rotate", Random.Range(0, 1f) > 0.49 ? -90 : 90);
                }
                break;
        }
    }

    IEnumerator Rotate(float angle)
    {
        float t = Time.deltaTime * 3;
        // The target is fixed once, from the starting angles plus angle about the vertical.
        Quaternion rotation = Quaternion.Euler(transform.eulerAngles + Vector3.up * angle);
        // t rises by 3 × deltaTime per frame, so the loop runs about 20 frames at 60 frames per
        // second; each Lerp starts from the already turned rotation, so most of the turn happens
        // early.
        while (t <= 1)
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, rotation, t);
            t += Time.deltaTime * 3;
            yield return null;
        }
    }
}
