/*
 * Counts destroyed enemies and logs the new total on each EnemyDied call.
 */
using UnityEngine;

public class GameController : MonoBehaviour
{
    public int EnemiesDestroyed;

    public void EnemyDied()
    {
        EnemiesDestroyed++;
        Debug.Log("Enemies destroyed: " + EnemiesDestroyed);
    }
}
