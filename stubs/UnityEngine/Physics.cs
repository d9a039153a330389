// A stand-in for the Unity engine's physics, not a rebuild of it: bodies move by their velocity on a flat world,
// boxes stay square to the world's axes, and a body that runs into a box is put back and stopped.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }

        internal Rigidbody Body
        {
            get
            {
                for (var t = transform; t != null; t = t.parent) if (t.rigidbody != null) return t.rigidbody;
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = new Vector3(1, 1, 1);
        internal Vector3 Min { get { return transform.position - size / 2; } }
        internal Vector3 Max { get { return transform.position + size / 2; } }
        /// <summary>
        /// Overlap here tests only x and z, so boxes at different heights still touch, unlike
        /// Unity, which tests all three axes.
        /// </summary>
        internal bool Overlaps(BoxCollider other) { return Min.x < other.Max.x && other.Min.x < Max.x && Min.z < other.Max.z && other.Min.z < Max.z; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public GameObject gameObject;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts;
    }

    public struct LayerMask
    {
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "ActiveCar" };
        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
        public static int NameToLayer(string layerName) { return Array.IndexOf(Names, layerName); }
    }

    public static class Physics
    {
        internal static readonly HashSet<Tuple<Collider, Collider>> Triggered = new HashSet<Tuple<Collider, Collider>>();

        private static List<BoxCollider> Solids { get { return Host.Active<BoxCollider>().Where(c => !c.isTrigger).ToList(); } }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            direction = direction.normalized;
            // Only non-trigger boxes are tested, and only in x and z, whereas Unity's
            // Physics.Raycast works in three dimensions and by default also hits trigger
            // colliders.
            foreach (var box in Solids.Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                float exit = float.MaxValue, enter = Math.Max(Enter(origin.x, direction.x, box.Min.x, box.Max.x, ref exit), Enter(origin.z, direction.z, box.Min.z, box.Max.z, ref exit));
                if (enter > 0 && enter <= exit && enter <= maxDistance && enter < hitInfo.distance)
                {
                    hitInfo = new RaycastHit { collider = box, distance = enter };
                }
            }
            return hitInfo.collider != null;
        }

        private static float Enter(float origin, float direction, float min, float max, ref float exit)
        {
            float a = (min - origin) / direction, b = (max - origin) / direction;
            exit = Math.Min(exit, Math.Max(a, b));
            return Math.Min(a, b);
        }

        internal static void Step()
        {
            foreach (var body in Host.Active<Rigidbody>())
            {
                var from = body.transform.position;
                body.transform.position = from + body.velocity * Time.deltaTime;
                var solids = Solids;
                var contacts = solids.Where(c => c.Body == body).SelectMany(mine => solids.Where(c => c.Body != body && c.Overlaps(mine)).Select(other => Tuple.Create(mine, other))).ToList();
                foreach (var contact in contacts)
                {
                    var other = contact.Item2.Body;
                    var point = (Vector3.Max(contact.Item1.Min, contact.Item2.Min) + Vector3.Min(contact.Item1.Max, contact.Item2.Max)) / 2;
                    var relative = body.velocity - (other != null ? other.velocity : Vector3.zero);
                    var otherObject = other != null ? other.gameObject : contact.Item2.gameObject;
                    body.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = otherObject, relativeVelocity = relative, contacts = new[] { new ContactPoint { point = point } } });
                    otherObject.SendMessage("OnCollisionEnter", new Collision { gameObject = body.gameObject, relativeVelocity = relative * -1, contacts = new[] { new ContactPoint { point = point } } });
                }
                if (contacts.Count > 0)
                {
                    body.transform.position = from;
                    body.velocity = Vector3.zero;
                }
            }
            foreach (var trigger in Host.Active<BoxCollider>().Where(c => c.isTrigger))
            {
                foreach (var other in Solids.Where(c => c.Body != trigger.Body))
                {
                    var pair = Tuple.Create<Collider, Collider>(trigger, other);
                    // Only the trigger's own object gets OnTriggerEnter, and nothing is sent when
                    // the pair parts; Unity also sends the message to the other collider's object
                    // and calls OnTriggerExit.
                    if (!trigger.Overlaps(other)) Triggered.Remove(pair);
                    else if (Triggered.Add(pair)) trigger.gameObject.SendMessage("OnTriggerEnter", other);
                }
            }
        }
    }
}
