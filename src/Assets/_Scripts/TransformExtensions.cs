/*
 * Returns the transform or its nearest ancestor with a Rigidbody, else null.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static Transform ParentWithRigid(this Transform transform)
    {
        while (transform != null && transform.rigidbody == null)
        {
            transform = transform.parent;
        }

        return transform;
    }
}
