/*
 * Builds small scenes with the Arena helpers, advances them through the static Host frame by
 * frame, and checks AI animator states, NavMeshAgent destinations, driver inputs, health and
 * labels. Every test resets and steps that one shared Host and clock, and HitWall redirects
 * Console output, so parallel runs are turned off to keep scenes from mixing.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CarTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a cleared Host.
    /// </summary>
    public CarTests()
    {
        Host.Clear();
    }

    [Fact]
    public void PatrolHeadsForTheNearestWaypointThenTheNextAndBackToTheFirst()
    {
        // From the origin the waypoints lie 100, 20 and 50 away, so the first pick is the second
        // one listed; after it comes the third, and then the tour wraps to the first.
        var first = Arena.Waypoint(new Vector3(0, 0, -100));
        var nearest = Arena.Waypoint(new Vector3(0, 0, 20));
        var last = Arena.Waypoint(new Vector3(0, 0, 50));
        var ai = Arena.AiCar("Enemy", Vector3.zero, 0f, first, nearest, last);
        Host.Step();
        Assert.Equal(nearest.position, ai.NavMeshAgent.destination);
        RunUntil(() => ai.NavMeshAgent.destination.Equals(last.position), 5f);
        // The switch to the next waypoint must happen only once the car is within ToWayPointDist
        // of the current one.
        Assert.True(Vector3.Distance(ai.transform.position, nearest.position) < ai.ToWayPointDist);
        RunUntil(() => ai.NavMeshAgent.destination.Equals(first.position), 5f);

        // An AI car given no waypoints has to stay at zero speed.
        Host.Clear();
        var idle = Arena.AiCar("Idle", Vector3.zero, 0f);
        Host.Run(3f);
        Assert.Equal(0f, idle.CarDriver.GetCurrentSpeedKMH());
    }

    [Fact]
    public void AvoidanceSteersAwayFromAWallAsideAndBrakesForOneAheadButNotForACar()
    {
        // The wall aside sits left of the car's path at x -1.5, the one ahead straight on its
        // path; the same spots with a car instead must change nothing.
        var aside = new Vector3(-1.5f, 0, 5);
        var ahead = new Vector3(0, 0, 8);
        Assert.True(Approach(aside, false).SteerInput > 0f);
        var braking = Approach(ahead, false);
        Assert.True(braking.BrakesInput > 0f && braking.ThrottleInput == 0f);
        Assert.Equal(0f, Approach(aside, true).SteerInput);
        Assert.Equal(0f, Approach(ahead, true).BrakesInput);
    }

    [Fact]
    public void ATargetInTheSensorIsChasedUnlessDestroyedOrStrongerWhileTheAiIsWeak()
    {
        GameObject player;
        // Spot damages the AI by aiDamage and the target by targetDamage before the target enters
        // the sensor.
        var ai = Spot(0f, 0f, out player);
        Assert.Equal("PlayerSmash", State(ai));
        player.transform.position = new Vector3(5, 0, 30);
        Host.Step();
        Assert.Equal(player.transform.position, ai.NavMeshAgent.destination);

        // A destroyed target is ignored; with 15 hp against 100 the AI keeps touring; with 15
        // against 10 it chases.
        Assert.Equal("WaypointTour", State(Spot(0f, 100f, out player)));
        Assert.Equal("WaypointTour", State(Spot(85f, 0f, out player)));
        Assert.Equal("PlayerSmash", State(Spot(85f, 90f, out player)));
    }

    [Fact]
    public void TheTargetIsLostFarAwayAtZeroHpOrWhenStrongerWhileTheAiIsWeak()
    {
        // The target is lost when it moves 250 away, when it drops to zero hp, or when the AI
        // drops to 15 against its 100.
        foreach (var lose in new Action<CarAi, GameObject>[]
        {
            (ai, player) => player.transform.position = new Vector3(0, 0, 250),
            (ai, player) => player.GetComponent<CarHealth>().ApplyDamage(100f),
            (ai, player) => ai.CarDriver.GetComponent<CarHealth>().ApplyDamage(85f)
        })
        {
            GameObject target;
            var chaser = Spot(0f, 0f, out target);
            lose(chaser, target);
            Host.Step();
            Assert.Equal("WaypointTour", State(chaser));
        }
    }

    [Fact]
    public void AStuckCarGoesToStackAfterThreeChecksBacksAwayAndReturnsToItsTour()
    {
        // The wall spans z 3 to 5 and x -5 to 5, squarely across the path to the waypoint at z 30.
        Arena.Wall(new Vector3(0, 0, 4), new Vector3(10, 2, 2));
        var ai = Arena.AiCar("Enemy", Vector3.zero, 0f, Arena.Waypoint(new Vector3(0, 0, 30)));
        RunUntil(() => State(ai) == "Stack", 5f);
        // Stack may only be reached after at least three seconds of game time.
        Assert.True(Time.time >= 3f);
        var stuckAt = ai.transform.position.z;
        RunUntil(() => State(ai) == "WaypointTour", 3f);
        // Backing away must carry the car more than one unit toward negative z before it resumes
        // the tour.
        Assert.True(ai.transform.position.z < stuckAt - 1f);
    }

    [Fact]
    public void CollisionDamageFollowsSpeedAndMassesExceptForCitizensAndRoads()
    {
        // At speed 12 with factor 0.5 the car loses 144 / 2 * 0.5 = 36 hp; at 9 it only plays the
        // crash sound; at 2, or against a Citizen or Road wall, nothing happens.
        Assert.Equal((100f - 144f / 2 * 0.5f, true), HitWall(12f, "Untagged", 0.5f));
        Assert.Equal((100f, true), HitWall(9f, "Untagged"));
        Assert.Equal((100f, false), HitWall(2f, "Untagged"));
        Assert.Equal((100f, false), HitWall(12f, "Citizen"));
        Assert.Equal((100f, false), HitWall(12f, "Road"));

        Host.Clear();
        var light = Arena.Car("Light", Vector3.zero, 0f);
        var heavy = Arena.Car("Heavy", new Vector3(0, 0, 8), 0f);
        heavy.GetComponent<Rigidbody>().mass = 3f;
        light.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 11);
        Host.Run(1f);
        // The light car at speed 11 takes three quarters of 121, the heavy one a quarter, so each
        // takes the other car's share of their total mass of 4.
        Assert.Equal(100f - 121f * 3 / 4, light.GetComponent<CarHealth>().CurrentHp, 3);
        Assert.Equal(100f - 121f * 1 / 4, heavy.GetComponent<CarHealth>().CurrentHp, 3);
    }

    [Fact]
    public void DamageShowsOnTheLabelAndZeroHpBreaksTheAiCarOnce()
    {
        var gameController = new GameObject("GameController").AddComponent<GameController>();
        var ai = Arena.AiCar("Enemy", Vector3.zero, 0f);
        var health = ai.CarDriver.GetComponent<CarHealth>();
        var label = ai.CarDriver.GetComponentInChildren<InfoLabel>().Text;
        // MaxHp is set before the first step so the label already reads 200/200.
        health.MaxHp = 200f;
        Host.Step();
        Assert.Equal("HP 200/200", label.text);
        health.ApplyDamage(30f);
        Assert.Equal("HP 170/200", label.text);
        // Damage past zero leaves the hp at 0, not at -30.
        health.ApplyDamage(200f);
        Assert.Equal("HP 0/200", label.text);
        Assert.Equal(0f, ai.CarDriver.GetComponent<EngineController>().EngineHealth);
        Assert.False(ai.gameObject.activeInHierarchy);
        // A hit on an already broken car must not count a second destruction.
        health.ApplyDamage(10f);
        Assert.Equal(1, gameController.EnemiesDestroyed);
        ai.CarDriver.ThrottleInput = 1f;
        Host.Run(1f);
        Assert.Equal(0f, ai.CarDriver.GetCurrentSpeedKMH());
    }

    private static string State(CarAi ai)
    {
        return ai.GetComponent<Animator>().state;
    }

    /// <summary>
    /// The deadline is measured from the current game time; if it passes first, the final assert
    /// fails the test.
    /// </summary>
    private static void RunUntil(Func<bool> condition, float seconds)
    {
        for (var end = Time.time + seconds; !condition() && Time.time < end;)
        {
            Host.Step();
        }
        Assert.True(condition());
    }

    /// <summary>
    /// The AI faces positive z with speed 10 toward a waypoint 100 ahead, and its inputs are read
    /// after a single step.
    /// </summary>
    private static CarDriver Approach(Vector3 obstacle, bool isCar)
    {
        Host.Clear();
        var ai = Arena.AiCar("Enemy", Vector3.zero, 0f, Arena.Waypoint(new Vector3(0, 0, 100)));
        ai.CarDriver.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 10);
        if (isCar) Arena.Car("Car", obstacle, 0f);
        else Arena.Wall(obstacle, new Vector3(2, 2, 4));
        Host.Step();
        return ai.CarDriver;
    }

    /// <summary>
    /// The target starts at z 60 and is moved to z 15 only after the damage, so in the second step
    /// the stub physics sees the overlap begin and fires the sensor with the lowered health already
    /// in place.
    /// </summary>
    private static CarAi Spot(float aiDamage, float targetDamage, out GameObject target)
    {
        Host.Clear();
        var ai = Arena.AiCar("Enemy", Vector3.zero, 0f, Arena.Waypoint(new Vector3(0, 0, 100)));
        target = Arena.PlayerCar("Player", new Vector3(0, 0, 60), 0f);
        Host.Step();
        ai.CarDriver.GetComponent<CarHealth>().ApplyDamage(aiDamage);
        target.GetComponent<CarHealth>().ApplyDamage(targetDamage);
        target.transform.position = new Vector3(0, 0, 15);
        Host.Step();
        return ai;
    }

    /// <summary>
    /// Returns the car's hp after one second and whether the console shows the crash clip as
    /// played; the wall's near face is at z 4.
    /// </summary>
    private static (float, bool) HitWall(float speed, string tag, float damageFactor = 1f)
    {
        Host.Clear();
        var output = new StringWriter();
        Console.SetOut(output);
        Arena.Wall(new Vector3(0, 0, 5), new Vector3(10, 2, 2)).tag = tag;
        var health = Arena.Car("Car", Vector3.zero, 0f).GetComponent<CarHealth>();
        health.DamageFactor = damageFactor;
        health.CollisionAudioClips = new[] { new AudioClip { name = "crash" } };
        health.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, speed);
        Host.Run(1f);
        return (health.CurrentHp, output.ToString().Contains("Sound crash"));
    }
}
