/*
 * Drives an AI car through a CarDriver, choosing its behaviour from the Animator state on layer 0:
 * patrolling waypoints, ramming a target, or freeing itself when stuck. Each FixedUpdate levels
 * the rotation, drops the target when the rules say so, and runs the handler for the current
 * state. The Animator only reads the bool and int parameters this script sets. The waypoint and
 * ram handlers share one pipeline: RouteByNavigator turns the NavMeshAgent's desired velocity into
 * inputs, SteerRayCast corrects them for obstacles, and ApplyInput writes only the fields that are
 * set. StackChecker and TargetNearChecker run as Invoke timers that reschedule themselves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CarAi : MonoBehaviour
{
    private const string PlayerIsNearParam = "PlayerIsNear";
    private const string IsStackedParam = "IsStacked";
    private const string TargetIsCloseParam = "TargetIsClose";

    /// <summary>
    /// Hashes of full state paths on the AiBehaviorGeneral layer; IsInState compares them with the
    /// current state on layer 0.
    /// </summary>
    private static int _playerSmashState = Animator.StringToHash("AiBehaviorGeneral.PlayerSmash");
    private static int _waypointTourState = Animator.StringToHash("AiBehaviorGeneral.WaypointTour");
    private static int _stackState = Animator.StringToHash("AiBehaviorGeneral.Stack");
    private static int _lapForSmashState = Animator.StringToHash("AiBehaviorGeneral.LapForSmash");

    public CarDriver CarDriver;
    public float CrusingSpeed = 10f;
    public NavMeshAgent NavMeshAgent;

    public List<Transform> Waypoints;
    /// <summary>
    /// Radius within which the current waypoint counts as reached, so the index advances to the
    /// next one.
    /// </summary>
    [Range(1, 1000)]
    public float ToWayPointDist = 5f;
    

    [Tooltip("Поведение при потере игрока")]
    private float _targetLooseDistance = 200f;
    [Tooltip("Дистанция для перехода в состояние \"вьехать в игрока\"")]
    private float _lapForSmashDistance = 50f;
    [Tooltip("Дистанция для перехода в состояние \"таранить игрока\"")]
    private float _smashDistance = 10f;
    [Tooltip("Интервал проверки не застрянет ли машина на ровной дороге")]
    private float _stackCheckTime = 1f;
    [Tooltip("Время разгона впеод, назад, дергание рулием в состоянии \"таранить игрока\"")]
    public float StackThrottleTime = 0.7f;
    [Tooltip("Простое поведение для полигона: патрулирование по вейпоинтам при выполнении условия IsOnPlainDriving")]
    public bool IsOnPlainDriving = true;

    public bool IsDebug;
    public LayerMask RaycastLayers;

    private int _currWaypointIndex;
    private Animator _stateController;
    private AiTarget _target;
    private CarHealth _targetHealth;
    private Transform _targetTransform;
    /// <summary>
    /// Count of consecutive stuck samples; three in a row switch the car to the Stack state.
    /// </summary>
    private int _successfulStackChecks;
    private int _stackCount;
    private float _stackedTime;
    private float _stackSteer;
    /// <summary>
    /// Steer sign used while stuck: reversed during the braking phase and kept during the throttle
    /// phase.
    /// </summary>
    private CarHealth _carHealth;

    /// <summary>
    /// A null field means ApplyInput leaves the CarDriver's current value alone; the f properties
    /// read null as 0 for arithmetic.
    /// </summary>
    private class ControlInput
    {
        public float? Steer;
        public float? Brake;
        public float? Throttle;

        public float Steerf
        {
            get { return Steer ?? 0; }
        }

        public float Brakef
        {
            get { return Brake ?? 0; }
        }

        public float Throttlef
        {
            get { return Throttle ?? 0; }
        }
    }

    private void Awake()
    {
    }

    private void Start()
    {
        _stateController = GetComponent<Animator>();
        _carHealth = transform.ParentWithRigid().GetComponent<CarHealth>();

        // Starts the stuck-detection timer; StackChecker stops rescheduling once it flags the car
        // as stuck, and Stacked restarts it.
        Invoke("StackChecker", _stackCheckTime);
        _currWaypointIndex = GetNearesWaypoint();
    }

    private int GetNearesWaypoint()
    {
        // Falls back to index 0 when there is no usable list.
        if (Waypoints == null || Waypoints.Count == 0 || Waypoints[0] == null)
        {
            return 0;
        }
        var minDist = Vector3.Distance(Waypoints[0].position, transform.position);
        var index = 0;
        for (int i = 1; i < Waypoints.Count; i++)
        {
            var dist = Vector3.Distance(Waypoints[i].position, transform.position);
            if (minDist > dist)
            {
                index = i;
                minDist = dist;
            }
        }

        return index;
    }

    private void Update()
    {
        // Keeps the agent pinned to the car each frame, so the agent only supplies desiredVelocity
        // and the car's physics does the moving.
        AllocateNavigator();
    }

    private void FixedUpdate()
    {
        OnPlainDriving();

        CheckTargetDistance();

        // Only one handler runs per step; in any other state the CarDriver keeps its last inputs.
        if (IsInState(_waypointTourState))
        {
            WaypointTour();
        }
        else if (IsInState(_playerSmashState))
        {
            PlayerSmash();
        }
        else if (IsInState(_stackState))
        {
            Stacked();
        }
    }

    private void OnPlainDriving()
    {
        if (IsOnPlainDriving)
        {
            // Faces the parent's forward flattened to the horizontal plane, so the rays and local
            // directions ignore pitch and roll.
            var direction = transform.parent.forward;
            direction = new Vector3(direction.x, 0, direction.z);
            transform.rotation = Quaternion.LookRotation(direction);
        }
    }

    private void Stacked()
    {
        // With StackThrottleTime 0.7, the car brakes with the steer reversed from 0 to 0.7 s and
        // throttles with the steer kept from 0.7 to 1.4 s. After 1.4 s it clears the flag, zeroes
        // the inputs and restarts the timer.
        _stackedTime += Time.deltaTime;
        if (_stackedTime < StackThrottleTime)
        {
            CarDriver.BrakesInput = 1f;
            CarDriver.ThrottleInput = 0f;
            CarDriver.SteerInput = -_stackSteer;
        }
        else if (_stackedTime >
                 StackThrottleTime && _stackedTime < 2*StackThrottleTime)
        {
            CarDriver.BrakesInput = 0f;
            CarDriver.ThrottleInput = 1f;
            CarDriver.SteerInput = _stackSteer;
        }
        else if (_stackedTime > 2*StackThrottleTime)
        {
            SetParam(IsStackedParam, false);
            _stackedTime = 0f;
            CarDriver.BrakesInput = 0f;
            CarDriver.ThrottleInput = 0f;
            CarDriver.SteerInput = 0f;
            Invoke("StackChecker", _stackCheckTime);
        }
        
    }

    private void WaypointTour()
    {
        if (Waypoints.Count == 0 || Waypoints[_currWaypointIndex] == null)
        {
            return;
        }

        var distance = Vector3.Distance(transform.position, Waypoints[_currWaypointIndex].position);
        if (distance < ToWayPointDist)
        {
            _currWaypointIndex++;
        }
        // Wraps the index around the list: with 4 waypoints, reaching index 3 gives 4 % 4 = 0.
        _currWaypointIndex = _currWaypointIndex % Waypoints.Count; 
        NavMeshAgent.SetDestination(Waypoints[_currWaypointIndex].position);

        //becouse of bug in auto-solving problem
        var routedInput = RouteByNavigator();
        // The factor 3.6 converts m/s to km/h. At near-full lock above 50 km/h, the routed
        // throttle is replaced by full brake before the obstacle checks.
        if (Mathf.Abs(routedInput.Steerf) > 0.9f && GetCarVelocity()*3.6f > 50f)
        {
            routedInput.Throttle = 0f;
            routedInput.Brake = 1f;
        }

        var nextInput = SteerRayCast(routedInput);
        ApplyInput(nextInput);
    }

    private void PlayerSmash()
    {
        if (_targetTransform != null)
        {
            // Without a target the agent keeps its last destination.
            NavMeshAgent.SetDestination(_targetTransform.position);
        }

        //becouse of bug in auto-solving problem
        var routedInput = RouteByNavigator();
        if (Mathf.Abs(routedInput.Steerf) > 0.9f && GetCarVelocity()*3.6f > 50f)
        {
            routedInput.Throttle = 0f;
            routedInput.Brake = 1f;
        }

        var nextInput = SteerRayCast(routedInput);
        ApplyInput(nextInput);
    }

    private ControlInput SteerRayCast(ControlInput prevInput)
    {
                                                                                 // main shoot
        var forward = transform.TransformDirection(Vector3.forward);    //     v
        const float offset = 0.7f; // полоса препядствий                           |90|
        const float sideCheckOffset = 2;                                //     -----0-----
                                                                        //   90|  ||||| | 90
        //make bigger for more speed                                    //      --++--
        var velocity = transform.ParentWithRigid().rigidbody.velocity.magnitude; //      --++--
        // Speed is floored at 5 m/s so the rays keep a minimum reach and the divisions below never
        // divide by zero.
        if (velocity < 5)                                               //        ||
            velocity = 5;                                               //        ||
        var sideShootWidth = velocity*offset*2;                         //        ||

        // The rays at ±r60Angle and ±r30Angle end 0.7·v ahead and 2.1 m or 4.2 m to the side,
        // because v/cos(atan(k/v)) is the hypotenuse. For v=5 this gives about 31° at 4.1 m and
        // 50° at 5.5 m, and the angles narrow as speed rises.
        var r60Angle = Mathf.Rad2Deg * Mathf.Atan(3/velocity); // c учетом поворота вправо на полосу движения 30градусов в сторону без толчья!!!!!!!!!!!!!!!!!!!!!!!!!! 
        var r30Angle = Mathf.Rad2Deg * Mathf.Atan(6/velocity);

        var r60Distanse = velocity / Mathf.Cos(Mathf.Deg2Rad*r60Angle) * offset;
        var r30Distanse = velocity / Mathf.Cos(Mathf.Deg2Rad*r30Angle) * offset;
        if (IsDebug)
        {
            Debug.DrawRay(transform.position, Quaternion.AngleAxis(r30Angle, transform.up) * forward * r30Distanse, Color.white);
            Debug.DrawRay(transform.position, Quaternion.AngleAxis(-r30Angle, transform.up) * forward * r30Distanse, Color.white);
            Debug.DrawRay(transform.position, Quaternion.AngleAxis(r60Angle, transform.up) * forward * r60Distanse, Color.white);
            Debug.DrawRay(transform.position, Quaternion.AngleAxis(-r60Angle, transform.up) * forward * r60Distanse, Color.white);
            Debug.DrawRay(transform.position, Quaternion.AngleAxis(0, transform.up) * forward * sideShootWidth, Color.white);
            Debug.DrawRay(transform.position, Quaternion.AngleAxis(90, transform.up) * forward * sideCheckOffset, Color.white);
            Debug.DrawRay(transform.position, Quaternion.AngleAxis(-90, transform.up) * forward * sideCheckOffset, Color.white);
        }

        RaycastHit hit;
        //35 grad
        var right30True = false;
        if (CarRaycast(out hit, r30Angle, r30Distanse))
        {
            DrawHitRay(r30Angle, r30Distanse);
            if (!CheckInteractive(hit))
            {
                right30True = true;
            }
        }
        if (CarRaycast(out hit, 90, sideCheckOffset))
        {
            DrawHitRay(90, sideCheckOffset);
            if (!CheckInteractive(hit))
            {
                right30True = true;
            }
        }

        var left30True = false;
        if (CarRaycast(out hit, -r30Angle, r30Distanse))
        {
            DrawHitRay(-r30Angle, r30Distanse);
            if (!CheckInteractive(hit))
            {
                left30True = true;
            }
        }
        if (CarRaycast(out hit, -90, sideCheckOffset))
        {
            DrawHitRay(-90, sideCheckOffset);
            if (!CheckInteractive(hit))
            {
                left30True = true;
            }
        }


        // A hit on the left narrow ray pushes the steering right, scaled from 1 at contact down to
        // 0 at the ray's end; steerLeft35 mirrors this for the right ray.
        var steerRight35 = 0f;
        if (CarRaycast(out hit, -r60Angle, r60Distanse))
        {
            DrawHitRay(-r60Angle, r60Distanse);
            if (!CheckInteractive(hit))
            {
                steerRight35 = Mathf.Lerp(1, 0, hit.distance / r60Distanse);
            }
        }
        var steerLeft35 = 0f;
        if (CarRaycast(out hit, r60Angle, r60Distanse))
        {
            DrawHitRay(r60Angle, r60Distanse);
            if (!CheckInteractive(hit))
            {
                steerLeft35 = Mathf.Lerp(1, 0, hit.distance / r60Distanse);
            }
        }

        var break00 = prevInput.Brakef;
        if (CarRaycast(out hit, 0, sideShootWidth))
        {
            DrawHitRay(0, sideShootWidth);
            if (!CheckInteractive(hit))
            {
                // Lerp clamps t, so hits within the first 10% of the ray give full brake. For a 7
                // m ray with a hit at 3.5 m, t=0.4 and the brake is 0.6.
                break00 = Mathf.Lerp(1, 0, hit.distance / sideShootWidth - 0.1f);
            }
        }
        float? steer = prevInput.Steer;
        // Right avoidance takes priority over left, and either one is skipped when that side is
        // already blocked.
        if (steerRight35 > 0 && !right30True)
        {
            steer = steerRight35;
        }
        else if (steerLeft35 > 0 && !left30True)
        {
            steer = -steerLeft35;
        }

        //check side shoot
        if (left30True && steer < 0 || right30True && steer > 0)
        {
            steer = 0;
        }

        // Any braking cuts the throttle, but below 5 km/h the routed throttle and brake are
        // restored so a nearly standing car can still move off.
        float? throttle = break00 > 0 ? 0f : prevInput.Throttle;
        if (CarDriver.GetCurrentSpeedKMH() < 5f)
        {
            throttle = prevInput.Throttle;
            break00 = prevInput.Brakef;
        }
        return new ControlInput(){Brake = break00, Steer = steer, Throttle = throttle};
    }

    private bool CheckInteractive(RaycastHit hit)
    {
        // Hits on the ActiveCar layer are not treated as obstacles, so the car does not steer or
        // brake away from such cars.
        return hit.collider.gameObject.layer == LayerMask.NameToLayer("ActiveCar");
    }

    private bool CarRaycast(out RaycastHit hit, float angle, float distance)
    {
        var forward = transform.TransformDirection(Vector3.forward);
        return Physics.Raycast(transform.position, Quaternion.AngleAxis(angle, transform.up)*forward, out hit, distance, RaycastLayers);
    }

    private void DrawHitRay(float angle, float distance)
    {
        if (IsDebug)
        {
            var forward = transform.TransformDirection(Vector3.forward);
            Debug.DrawRay(transform.position, Quaternion.AngleAxis(angle, transform.up)*forward * distance, Color.red);
        }
    }

    private ControlInput RouteByNavigator()
    {
        var result = new ControlInput();

        // The x of the normalized local desired velocity is the steer: 1 is fully right, -1 fully
        // left and 0 straight ahead.
        var steer = transform.InverseTransformDirection(NavMeshAgent.desiredVelocity).normalized.x;
        // When the path points almost straight behind, x is small, so full lock is forced in its
        // direction; Mathf.Sign(0) is 1, so a path dead behind turns right.
        if (transform.InverseTransformDirection(NavMeshAgent.desiredVelocity).normalized.z < -0.9f)
        {
            steer = Mathf.Sign(steer)*1f;
        }

        // Below 0.01 the steer stays null and the previous steer is kept.
        if (Mathf.Abs(steer) > 0.01f)
        {
            result.Steer = steer;
        }

        // CrusingSpeed is compared in km/h. With CrusingSpeed 10 and steer 0.5, the throttle is
        // 0.2 at 8 km/h; at 12 km/h it stays null, so the previous throttle remains.
        if (Mathf.Abs(steer) < 0.3f)
        {
            if (CarDriver.GetCurrentSpeedKMH() < CrusingSpeed)
            {
                result.Throttle = 1f;
            }
            else
            {
                result.Throttle = 0f;
            }
        }
        else
        {
            if (CarDriver.GetCurrentSpeedKMH() < CrusingSpeed)
            {
                result.Throttle = 0.2f;
            }
        }

        return result;
    }

    private void TargetNearChecker()
    {
        if (_targetTransform == null)
            return;

        // Counter held in the Animator: +1 each second within _smashDistance and -1 otherwise,
        // clamped to 0..5. Three close seconds followed by one far second leave 2.
        var th = _stateController.GetInteger(TargetIsCloseParam);
        if (Vector3.Distance(_targetTransform.position, transform.position) < _smashDistance)
        {
            th++;
        }
        else
        {
            th--;
        }

        th = Mathf.Clamp(th, 0, 5);
        _stateController.SetInteger(TargetIsCloseParam, th);
        Log("successfulTargetNearCheck = " + th);
        // Repeats every second until the target is cleared.
        Invoke("TargetNearChecker", 1f);
    }

    private void StackChecker()
    {
        var velocity =GetCarVelocity();
        // A sample counts as stuck when the car is under 2 m/s while throttle or brake is applied;
        // any other sample resets the count, so the three must be consecutive.
        if (velocity < 2f && (CarDriver.ThrottleInput > 0f || CarDriver.BrakesInput > 0f))
        {
            _successfulStackChecks++;
            Log("Stack warning, count = " + _successfulStackChecks);
        }
        else
        {
            _successfulStackChecks = 0;
        }

        if (_successfulStackChecks == 3)
        {
            SetParam(IsStackedParam, true);
            _stackedTime = 0f;
            _successfulStackChecks = 0;
            var routed = RouteByNavigator();
            // The recovery steer sign follows the navigator and defaults to 1 when it gives no
            // steer; there is no reschedule in this branch.
            _stackSteer = routed.Steer.HasValue ? Mathf.Sign(routed.Steer.Value)*1f : 1f;
        }
        else
        {
            Invoke("StackChecker", _stackCheckTime);    
        }
        
    }

    private float GetCarVelocity()
    {
        return transform.ParentWithRigid().rigidbody.velocity.magnitude;
    }

    private void AllocateNavigator()
    {
        NavMeshAgent.transform.localPosition = Vector3.zero;
    }

    private void CheckTargetDistance()
    {
        // Checked only while ramming. The target is dropped beyond _targetLooseDistance, when its
        // hp falls below 1, or when this car is under 20% hp and the target has more hp. Clearing
        // _targetTransform also stops TargetNearChecker.
        if (_targetTransform != null && IsInState(_playerSmashState))
        {
            if (Vector3.Distance(_targetTransform.position, transform.position) > _targetLooseDistance
                || (_targetHealth && _targetHealth.CurrentHp < 1f) // прибитый в ноль игрок теряется
                || (_carHealth && (_carHealth.CurrentHp/_carHealth.MaxHp < 0.2) && (_targetHealth.CurrentHp > _carHealth.CurrentHp))) //сдается при малых хп
            {
                Log("Target lost!");
                SetParam(PlayerIsNearParam, false);
                _targetTransform = null;
                _target = null;
                _targetHealth = null;
            }
        }
    }

    private bool IsInState(int stateToCheck)
    {
        return _stateController.GetCurrentAnimatorStateInfo(0).nameHash == stateToCheck;
    }
    #region Callbacks

    /// <summary>
    /// Sensor callback: a lower Priority value replaces the current target. Only targets with a
    /// CarHealth above 0 hp are taken, and none while this car is below 20% hp and the target has
    /// more hp.
    /// </summary>
    public void TargetInSensor(AiTarget target)
    {
        Log("Target found! Priority = " + target.Priority);
        if (_target == null || target.Priority < _target.Priority)
        {
            var th = target.GetComponent<CarHealth>();
            if (th && th.CurrentHp > 0f) //ignore destroyed cars
            {
                //Если есть хп, болше чем у игрока и хв критически малое - не лезть!
                if (_carHealth && (_carHealth.CurrentHp/_carHealth.MaxHp < 0.2) && (th.CurrentHp > _carHealth.CurrentHp))
                {
                    return;
                }

                _target = target;
                _targetTransform = target.transform;
                _targetHealth = th;
                SetParam(PlayerIsNearParam, true);
                // Starts the once-a-second closeness counter for the new target.
                TargetNearChecker();
                return;
            }
        }

        Log("Ignore target");
    }

    #endregion

    private void Log(string message)
    {
        if (IsDebug)
        {
            Debug.Log("AiCar: " + message);
        }
    }

    private void ApplyInput(ControlInput input)
    {
        // Unset fields leave the CarDriver's current value in place.
        if (input.Throttle.HasValue)
        {
            CarDriver.ThrottleInput = input.Throttle.Value;
        }
        if (input.Brake.HasValue)
        {
            CarDriver.BrakesInput = input.Brake.Value;
        }
        if (input.Steer.HasValue)
        {
            CarDriver.SteerInput = input.Steer.Value;
        }
    }

    private void SetParam(string param, bool value)
    {
        _stateController.SetBool(param, value);
    }
}
