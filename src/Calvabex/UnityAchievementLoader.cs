/*
 * Component that owns an AchievementManager, created in the constructor, with manager errors
 * echoed as warnings. On Awake it links every listed loader and forwards each completion to a
 * UnityEvent. It then loads definitions from a text asset and warns about any problems reported.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Calvabex {
    public class UnityAchievementLoader : AchMgrMono {
        public TextAsset achievementDefinitions;
        public UnityAchLoader[] loaders;
        public bool verbose;
        public UnityEvent OnAchComplete;

        public UnityAchievementLoader() {
            achMgr = new AchievementManager();
            achMgr.OnError += EchoError;
        }

        void Awake () {
            // Loaders are linked before definitions load, so they are already registered when the
            // manager's definitions arrive.
            foreach (UnityAchLoader loader in loaders) {
                loader.LinkToAchievementManager(achMgr);
            }
            achMgr.OnAchievementCompleted += (ach) => OnAchComplete.Invoke();
            string badDefinitions = achMgr.LoadDefinitionsFromString(achievementDefinitions.text);
            if (badDefinitions.Length > 0) {
                Debug.LogWarning("Achievement Definition Issues: " + badDefinitions);
            }
            if (verbose) {
                Debug.Log($"Loaded {achMgr.Count} achievement definitions", gameObject);
            }
        }

        void EchoError(string err) {
            Debug.LogWarning("Achievement Manager Error: " + err);
        }
    }
}
