/*
 * Writes hit points into its Text as whole numbers, like HP 73/100.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoLabel : MonoBehaviour
{
    public Text Text;

    public void UpdateHpStatus(MInfo.HPStatus status)
    {
        Text.text = string.Format("HP {0:0}/{1:0}", status.CurrentHp, status.MaxHP);
    }
}
