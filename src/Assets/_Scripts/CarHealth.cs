/*
 * Tracks a car's hit points, turning collision impacts into damage and pushing the result to an
 * InfoLabel and the engine. OnCollisionEnter plays an impact sound and computes damage from
 * relative speed and masses. ApplyDamage clamps hp at zero and calls BreakTheCar only on the hit
 * that reaches zero; that zeroes the engine, disables the AI object and reports an enemy death.
 */
using UnityEngine;
using System;

public class CarHealth : MonoBehaviour
{
    public float MaxHp = 100f;
    public InfoLabel InfoLabel;
    public bool IsDebug;
    public float DamageFactor = 1f;

    private float _currentHp;
    private EngineController _engine;
    private CarAi _carAi;
    private GameController _gameController;

    public AudioClip[] CollisionAudioClips;

    public float CurrentHp
    {
        get { return _currentHp; }
    }

    private void Awake()
    {
    }

    private void Start()
    {
        _gameController = FindObjectOfType<GameController>();
        // Hp starts full here, so CurrentHp reads 0 before Start runs.
        _currentHp = MaxHp;
        _engine = GetComponentInChildren<EngineController>();
        _carAi = GetComponentInChildren<CarAi>();
        if (InfoLabel == null)
        {
            InfoLabel = GetComponentInChildren<InfoLabel>();
        }
        InvokeInfoListener();
    }

    private void BreakTheCar()
    {
        Debug.Log("Break the car");
        if (_engine != null)
        {
            _engine.EngineHealth = 0;
        }
        if (_carAi != null)
        {
            // Only cars with a CarAi child are disabled and counted as enemy deaths.
            _carAi.gameObject.SetActive(false);
            if (_gameController)
            {
                _gameController.EnemyDied();
            }
        }
    }

    private void InvokeInfoListener()
    {
        if (InfoLabel != null) InfoLabel.UpdateHpStatus(new MInfo.HPStatus{CurrentHp = _currentHp, MaxHP = MaxHp});
    }

    private T GetRandomElement<T>(T[] t)
    {
        return t[UnityEngine.Random.Range(0, t.Length)];
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Contacts with Citizen and Road objects never cause sound or damage.
        if (collision.gameObject.CompareTag("Citizen") || collision.gameObject.CompareTag("Road"))
        {
            return;
        }

        float damage = 0f;
        var velocity = collision.relativeVelocity.magnitude;
        // Sound plays above 3 m/s of relative speed, with speed/20 passed as the last argument.
        if (velocity > 3f && CollisionAudioClips.Length > 0)
        {
            SoundManager.PlaySoundAtPosition(GetRandomElement(CollisionAudioClips), collision.contacts[0].point, SoundManager.SoundType.GameSound, velocity/20f);      
        }

        if (velocity > 10f)
        {
            Rigidbody hitRigidbody = null;
            var hitTransform = collision.gameObject.transform.ParentWithRigid();
            if (hitTransform != null)
            {
                hitRigidbody = hitTransform.rigidbody;
            }

            var myMass = transform.ParentWithRigid().GetComponent<Rigidbody>().mass;
            // A collider without a rigidbody counts as an equal mass, so the mass factor is one
            // half.
            var hitMass = myMass;
            if (hitRigidbody != null)
            {
                hitMass = hitRigidbody.mass;
                Log("Damaged with mass = " + hitMass);
            }
            else
            {
                Log("Damaged with static collider: " + collision.gameObject);
            }

            // Damage grows with the square of the impact speed and the other body's share of the
            // total mass. At 12 m/s between equal masses it is 144·0.5 = 72 times DamageFactor.
            damage = Mathf.Pow(velocity, 2)*hitMass/(hitMass + myMass)*DamageFactor;
            if (damage > 1f)
            {
                ApplyDamage(damage);
            }
        }
    }

    public void ApplyDamage(float damage)
    {
        Log("Got damage = " + damage);
        var wasAlive = _currentHp > 0;
        _currentHp -= damage;
        _currentHp = Mathf.Max(_currentHp, 0);
        // Only the step from alive to 0 breaks the car, so later hits on a wreck report no further
        // death.
        if (wasAlive && _currentHp == 0)
        {
            BreakTheCar();
        }
        InvokeInfoListener();
        // Engine health follows the hp fraction while the car is alive; at 0, BreakTheCar has
        // already set it.
        if (_currentHp > 0 && _engine != null)
        {
            _engine.EngineHealth = _currentHp/MaxHp;
        }
    }

    private void Log(string message)
    {
        if (IsDebug)
        {
            Debug.Log(this.GetInstanceID() + ":CarHealth: " + message);
        }
    }
}
