/*
 * Loads scenes through an additive loading scene with a progress bar, and resets shared quest
 * state whenever it is enabled. Each public load method starts the LoadScene coroutine with a name
 * from SYNEDOR_SceneNames. OnEnable clears waypoint triggers and returns every BasicCondition
 * asset to its initial state, because condition assets keep their values across scene loads during
 * play.
 */
using System.Collections;
using SYNEDOR.Dorvarel.Conditions;
using SYNEDOR.Dorvarel.Quest;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SYNEDOR.Dorvarel.Core
{

    public class SceneManager : MonoBehaviour
    {
        private void OnEnable()
        {
            OnSceneChange();
        }

        private void OnSceneChange()
        {
            WaypointTriggerManager.Instance.ClearAllTriggers();

            // FindObjectsOfTypeAll also returns loaded assets that no open scene references, so
            // every loaded condition is reset.
            var allConditions = Resources.FindObjectsOfTypeAll<BasicCondition>();
            foreach (var condition in allConditions)
            {
                condition.ResetState();
            }
        }


        public void LoadMainMenu()
        {
            StartCoroutine(LoadScene(nameof(SYNEDOR_SceneNames.MainMenu)));
        }

        public void LoadScenario1()
        {
            StartCoroutine(LoadScene(nameof(SYNEDOR_SceneNames.Scenario1_Scene)));
        }

        public void LoadScenario2()
        {
            StartCoroutine(LoadScene(nameof(SYNEDOR_SceneNames.HospitalStationTwin)));
        }

        private IEnumerator LoadScene(string sceneName)
        {
            // start loading loading scene
            UnityEngine.SceneManagement.SceneManager.LoadScene(nameof(SYNEDOR_SceneNames.LoadingScene), LoadSceneMode.Additive);
            // Waiting one frame lets the loading scene finish loading, so its Slider can be found
            // below.
            yield return null;

            // start loading target scene
            var loadingOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
            // While activation is held back, Unity stops progress at 0.9 until activation is
            // allowed, which is why the loop checks for 0.9 and not 1.
            loadingOperation.allowSceneActivation = false;
            yield return null;

            var progressSlider = FindAnyObjectByType<Slider>();

            while (!loadingOperation.isDone)
            {
                // update progress bar
                if (progressSlider != null)
                {
                    progressSlider.value = loadingOperation.progress;
                }

                // check if target scene loaded
                if (loadingOperation.progress >= 0.9f)
                {
                    loadingOperation.allowSceneActivation = true;
                }

                yield return null;
            }
        }



        public void CloseGame()
        {
            Application.Quit();
        }
    }
}
