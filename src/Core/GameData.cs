/*
 * Stores one setting, the name of the scene to load on play, as JSON in a file under
 * Application.dataPath. Loading and saving both go through the static gameData field, which holds
 * whichever instance was last read or written.
 */
using System.IO;
using UnityEngine;

namespace Core
{
    [System.Serializable]
    public class GameData
    {
        public string SceneToLoadOnPlay = "Default";
    }

    public class GameDataManager
    {
        static string gameDataFilePath = "/StreamingAssets/data.json";

        public static GameData gameData;

        public static GameData LoadGameData()
        {
            string filePath = Application.dataPath + gameDataFilePath;

            if (File.Exists(filePath))
            {
                string dataAsJson = File.ReadAllText(filePath);
                gameData = JsonUtility.FromJson<GameData>(dataAsJson);
                return gameData;
            }
            else
            {
                Debug.LogError("No Save Data Exists.");
                // The fallback instance is not assigned to gameData, so the cached field keeps its
                // earlier value, or null if nothing was loaded or saved yet.
                return (new GameData());
            }
        }

        public static void SaveGameData(string newScene)
        {
            gameData = new GameData() { SceneToLoadOnPlay = newScene };
            string dataAsJson = JsonUtility.ToJson(gameData);
            string filePath = Application.dataPath + gameDataFilePath;
            File.WriteAllText(filePath, dataAsJson);
        }
    }
}
