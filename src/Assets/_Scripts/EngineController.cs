/*
 * Engine condition that CarDriver multiplies into acceleration; 1 means full pull.
 */
using UnityEngine;

public class EngineController : MonoBehaviour
{
    [Tooltip("Состояние двигателя: 1 - целый, 0 - сломан")]
    public float EngineHealth = 1f;
}
