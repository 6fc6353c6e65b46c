/*
 * Loads a scene by name through SceneManager, either in one call or asynchronously and in single
 * or additive mode, then runs the success callback and optionally destroys its GameObject.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaBuildInSceneLoader : BelviniaBundleBaseLoader
    {
        [Header("Scene")]
        [SerializeField] string levelName;
        [SerializeField] bool isAsync;
        [SerializeField] bool isAdditive;

        public string SceneName { 
            get {
                return levelName;
            } 
        }

        /// <summary>
        /// Calls RunLoadingProcess directly, so this loader skips the base check for a loaded
        /// platform manifest and keeps whatever success callback was set before.
        /// </summary>
        public override void StartLoading()
        {
            RunLoadingProcess();
        }

        protected override IEnumerator LoadingCoroutine()
        {
            if(isAsync)
            {
                AsyncOperation request = SceneManager.LoadSceneAsync(SceneName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                // A null operation ends the coroutine with no callback and no self-destroy.
                if (request == null)
                    yield break;
                yield return request;
            }
            else
            {
                SceneManager.LoadScene(SceneName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
            }

            onLoadingSuccess?.Invoke();

            if (autoDestroy)
                Destroy(gameObject);
        }
    }
}
