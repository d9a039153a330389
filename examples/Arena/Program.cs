using System;
using UnityEngine;

// Plays the scene as Unity would: an AI car patrols a ring of waypoints past a wall, the player drives into its sensor.
var gameController = new GameObject("GameController").AddComponent<GameController>();
Arena.Wall(new Vector3(44, 0, 0), new Vector3(2, 2, 10));
var ai = Arena.AiCar("Enemy", new Vector3(0, 0, -40), 90f,
    Arena.Waypoint(new Vector3(40, 0, -40)), Arena.Waypoint(new Vector3(40, 0, 40)),
    Arena.Waypoint(new Vector3(-40, 0, 40)), Arena.Waypoint(new Vector3(-40, 0, -40)));
ai.IsDebug = true;
var player = Arena.PlayerCar("Player", new Vector3(-20, 0, 60), 180f);
ai.CarDriver.GetComponent<CarHealth>().IsDebug = player.GetComponent<CarHealth>().IsDebug = true;
var playerDriver = player.GetComponent<CarDriver>();

for (var second = 0; second < 60; second++)
{
    for (var step = 0; step < 50; step++)
    {
        // the player drives south for two seconds, then brakes until the car stands
        playerDriver.ThrottleInput = second == 20 || second == 21 ? 0.5f : 0f;
        playerDriver.BrakesInput = second >= 22 && playerDriver.GetCurrentSpeedKMH() > 0.1f ? 1f : 0f;
        Host.Step();
    }
    Console.WriteLine("{0,3}s  Enemy {1,-12} at {2} {3,3:0} km/h  {4}  Player {5} at {6}  destroyed {7}",
        second + 1, ai.GetComponent<Animator>().state, ai.transform.position, ai.CarDriver.GetCurrentSpeedKMH(),
        ai.CarDriver.GetComponentInChildren<InfoLabel>().Text.text, player.GetComponentInChildren<InfoLabel>().Text.text, player.transform.position,
        gameController.EnemiesDestroyed);
}
