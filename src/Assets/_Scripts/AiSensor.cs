using UnityEngine;

public class AiSensor : MonoBehaviour
{
    public CarAi CarAi;

    private void OnTriggerEnter(Collider other)
    {
        var target = other.transform.ParentWithRigid().GetComponent<AiTarget>();
        if (target != null)
        {
            CarAi.TargetInSensor(target);
        }
    }
}
