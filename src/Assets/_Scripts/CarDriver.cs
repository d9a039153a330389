/*
 * Each physics step turns the inputs into a speed along the car's facing and sets the rigidbody
 * velocity to it, dropping any sideways motion. An EngineController, if present, scales the
 * acceleration.
 */
using UnityEngine;

public class CarDriver : MonoBehaviour
{
    [Range(0, 1)]
    public float ThrottleInput;
    [Range(0, 1)]
    public float BrakesInput;
    [Range(-1, 1)]
    public float SteerInput;

    [Tooltip("Разгон на полном газу, м/с²")]
    public float Acceleration = 8f;
    [Tooltip("Торможение на полном тормозе, м/с²")]
    public float Deceleration = 15f;
    [Tooltip("Поворот на полном руле, градусов в секунду на каждый м/с скорости")]
    public float TurnRate = 6f;

    private EngineController _engine;

    private void Start()
    {
        _engine = GetComponent<EngineController>();
    }

    public float GetCurrentSpeedKMH()
    {
        return rigidbody.velocity.magnitude*3.6f;
    }

    private void FixedUpdate()
    {
        var speed = Vector3.Dot(rigidbody.velocity, transform.forward);
        if (speed > 0f && BrakesInput > 0f)
        {
            // At 10 m/s with full brake and 0.02 s steps, 10 − 15·0.02 gives 9.7. The floor at 0
            // stops the car but never reverses it.
            speed = Mathf.Max(speed - BrakesInput*Deceleration*Time.deltaTime, 0f);
        }
        else
        {
            //стоящая машина на тормозе едет назад
            var pull = _engine != null ? _engine.EngineHealth : 1f;
            speed += (ThrottleInput - BrakesInput)*pull*Acceleration*Time.deltaTime;
        }

        // The turn scales with speed: full steer at 10 m/s gives 1.2° a step, and a standing car
        // turns none.
        transform.rotation = Quaternion.AngleAxis(SteerInput*TurnRate*speed*Time.deltaTime, transform.up)*transform.rotation;
        rigidbody.velocity = transform.forward*speed;
    }
}
