/*
 * Builds the scene's objects in code. Car gives every car the same core: a rigidbody, a box
 * collider, health, a driver, and a Label child whose InfoLabel writes into a Text beside it.
 * PlayerCar adds only a target marker. AiCar adds an engine, a crash clip and an Ai child that
 * carries the navigator, the animator and a forward trigger sensor, all linked to each other.
 * Child parents each sub-object so it follows its owner's position and yaw.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>Builds the scene that Unity would load: cars as the scripts expect them, walls and waypoints.</summary>
public static class Arena
{
    public static GameObject Car(string name, Vector3 position, float yaw)
    {
        var car = new GameObject(name);
        car.layer = LayerMask.NameToLayer("ActiveCar");
        car.transform.position = position;
        car.transform.rotation = Quaternion.AngleAxis(yaw, Vector3.up);
        car.AddComponent<Rigidbody>();
        car.AddComponent<BoxCollider>().size = new Vector3(2, 1.5f, 4);
        car.AddComponent<CarHealth>();
        car.AddComponent<CarDriver>();
        var label = Child(car, "Label", Vector3.zero);
        label.AddComponent<InfoLabel>().Text = label.AddComponent<Text>();
        return car;
    }

    public static GameObject PlayerCar(string name, Vector3 position, float yaw)
    {
        var car = Car(name, position, yaw);
        car.AddComponent<AiTarget>();
        return car;
    }

    public static CarAi AiCar(string name, Vector3 position, float yaw, params Transform[] waypoints)
    {
        var car = Car(name, position, yaw);
        car.AddComponent<EngineController>();
        car.GetComponent<CarHealth>().CollisionAudioClips = new[] { new AudioClip { name = "crash" } };

        var ai = Child(car, "Ai", Vector3.zero).AddComponent<CarAi>();
        ai.CarDriver = car.GetComponent<CarDriver>();
        ai.Waypoints.AddRange(waypoints);
        // << binds tighter than |, so this sets one bit per layer; layers 0 and 8, for example,
        // would give 1 | 256 = 257.
        ai.RaycastLayers = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("ActiveCar");
        ai.CrusingSpeed = 45f;
        ai.NavMeshAgent = Child(ai.gameObject, "Navigator", Vector3.zero).AddComponent<NavMeshAgent>();

        var animator = ai.gameObject.AddComponent<Animator>();
        animator.layerName = "AiBehaviorGeneral";
        animator.state = "WaypointTour";
        // Transitions are tried in the order they were added, and the first match wins. So
        // IsStacked true sends the car to Stack from any state before PlayerIsNear is checked.
        animator.AddTransition(null, "Stack", "IsStacked", true);
        animator.AddTransition("Stack", "WaypointTour", "IsStacked", false);
        animator.AddTransition("WaypointTour", "PlayerSmash", "PlayerIsNear", true);
        animator.AddTransition("PlayerSmash", "WaypointTour", "PlayerIsNear", false);

        var sensor = Child(ai.gameObject, "Sensor", new Vector3(0, 0, 12));
        var sensorBox = sensor.AddComponent<BoxCollider>();
        sensorBox.isTrigger = true;
        // The box is centred 12 ahead and is 20 deep, so the trigger covers 2 to 22 units in front
        // of the car and 8 to each side.
        sensorBox.size = new Vector3(16, 2, 20);
        sensor.AddComponent<AiSensor>().CarAi = ai;
        return ai;
    }

    public static GameObject Wall(Vector3 position, Vector3 size)
    {
        var wall = new GameObject("Wall");
        wall.transform.position = position;
        wall.AddComponent<BoxCollider>().size = size;
        return wall;
    }

    public static Transform Waypoint(Vector3 position)
    {
        var waypoint = new GameObject("Waypoint");
        waypoint.transform.position = position;
        return waypoint.transform;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var child = new GameObject(name);
        // The parent is set before the local values because the parent setter keeps the world
        // position. Setting them first would put the child at that offset in world space.
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPosition;
        child.transform.localRotation = Quaternion.identity;
        return child;
    }
}
