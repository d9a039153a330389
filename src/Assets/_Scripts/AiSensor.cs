/*
 * Forwards each collider entering this trigger to CarAi.TargetInSensor when its ParentWithRigid
 * result carries an AiTarget; everything else is ignored.
 */
using UnityEngine;

public class AiSensor : MonoBehaviour
{
    public CarAi CarAi;

    private void OnTriggerEnter(Collider other)
    {
        var hitTransform = other.transform.ParentWithRigid();
        var target = hitTransform != null ? hitTransform.GetComponent<AiTarget>() : null;
        if (target != null)
        {
            CarAi.TargetInSensor(target);
        }
    }
}
