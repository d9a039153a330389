/*
 * Marks an object as a target carrying an integer Priority.
 */
using UnityEngine;

public class AiTarget : MonoBehaviour
{
    [Tooltip("Чем меньше, тем важнее цель")]
    public int Priority;
}
