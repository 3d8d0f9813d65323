/*
 * Opens the URL set in the Inspector with Application.OpenURL, for example from a button event.
 */
using UnityEngine;

namespace SYNEDOR.Dorvarel.UI
{
    public class OpenURLHelper : MonoBehaviour
    {
        [SerializeField]
        private string _url;

        public void OpenURL()
        {
            Application.OpenURL(_url);
        }
    }
}
