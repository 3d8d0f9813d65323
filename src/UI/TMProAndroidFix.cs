/*
 * An empty component whose only effect is to require a TextMeshProUGUI on its GameObject.
 */
using UnityEngine;
using TMPro;

namespace SYNEDOR.Dorvarel.UI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TMProAndroidFix : MonoBehaviour
    {

    }
}
