using Core.Input;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Core
{
    public class ApplicationManager : Singleton<ApplicationManager>
    {
        //Serialized fields that aren't really intended for an end user
        [SerializeField]
        private PlatformManager platformManagerRef;
        [SerializeField]
        private InputManager inputManagerRef;

        [Tooltip("Override the default scene to load on play (Typically set from GARTEZA Editor Menu).")]
        [SerializeField]
        private bool OverrideDefaultScene;
        [Tooltip("Enter a default scene here to override the currently set default scene to load on play.")]
        [SerializeField]
        private string DefaultSceneOverride;

        /// <summary>
        /// Get access to the SceneToLoadOnPlay property. Useful for reloading the scene in the future.
        /// </summary>
        [field: SerializeField]
        public string SceneToLoadOnPlay { get; private set; }

        /// <summary>
        /// Provide access to the PlatformManager to the public. This allows us to call the internal properties the PlatformManager carries.
        /// </summary>
        public PlatformManager PlatformManager { get { return platformManagerRef; } }

        /// <summary>
        /// Provide access to the InputManager to the public. This allows us to call the internal properties the InputManager carries.
        /// </summary>
        public InputManager InputManager { get { return inputManagerRef; } }

        private void OnEnable()
        {
            DontDestroyOnLoad(transform);

            if (OverrideDefaultScene)
                SceneToLoadOnPlay = DefaultSceneOverride;
            else
            {
                GameData loadedGameData = GameDataManager.LoadGameData();
                SceneToLoadOnPlay = loadedGameData.SceneToLoadOnPlay;
            }

            SceneManager.LoadSceneAsync(SceneToLoadOnPlay, LoadSceneMode.Additive);
        }
    }
}
