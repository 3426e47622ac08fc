using UnityEngine;

/// <summary>
/// The player's police car: steered by touch or tilt, it loses the chase when the thief gets
/// farther than maxDistance and wins it when ramming has emptied the thief's life.
/// </summary>
public class PlayerCar : Acar
{
    public static PlayerCar Instance;
    public Transform insideCamera;
    public float maxDistance;
    public float hitDamage;

    [HideInInspector]
    public float steerDelta;

    float _thiefLife = 1;

    protected override void Awake()
    {
        base.Awake();

        Instance = this;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (carRigidbody.isKinematic || slowDown)
            return;

        if (GameData.Control == 1)
        {
            steerInput = Mathf.Clamp(steerInput + steerDelta * Time.deltaTime, -1, 1);
        }
        else
        {
            steerInput = Mathf.Clamp(Input.acceleration.x, -1, 1);
        }

        float distance = Vector3.Distance(transform.position, AiCar.Instance.transform.position);
        GamePlayButtons.Instance.distanceFill.fillAmount = distance / maxDistance;

        if (distance > maxDistance)
        {
            RaceManager.Instance.EndRace(false);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.GetComponent<AiCar>() == null)
            return;

        _thiefLife -= hitDamage;
        GamePlayButtons.Instance.FillLife(_thiefLife);

        if (_thiefLife <= 0)
        {
            RaceManager.Instance.EndRace(true);
        }
    }
}
