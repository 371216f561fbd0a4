// Stand-in of the Unity engine for this build (not Unity's code): 2D colliders, Rigidbody2D and Physics2D (values only, no simulation).
using System;

namespace UnityEngine
{
    public enum SimulationMode2D { FixedUpdate = 0, Update = 1, Script = 2 }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4,
        FreezePosition = FreezePositionX | FreezePositionY, FreezeAll = FreezePosition | FreezeRotation,
    }

    public static class Physics2D
    {
        public static SimulationMode2D simulationMode { get; set; } = SimulationMode2D.FixedUpdate;
        // Contacts are not simulated in this build.
        public static bool Simulate(float deltaTime) => true;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(0.5f, 1f);
    }

    public class Rigidbody2D : Component
    {
        public float mass { get; set; } = 1f;
        public RigidbodyConstraints2D constraints { get; set; }
    }
}
