// Stand-in for the engine's logging, application and JSON helpers (UnityEngine): Debug raises
// Application.logMessageReceived, Application keeps the data folder and a quit request, JsonUtility reads and
// writes the public and [SerializeField] fields of [Serializable] classes.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) { Send(message, LogType.Log); }
        public static void LogError(object message) { Send(message, LogType.Error); }

        private static void Send(object message, LogType type)
        {
            Application.RaiseLog(message == null ? "Null" : message.ToString(), Environment.StackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // The output folder (where StreamingAssets is copied); the host or tests may point it elsewhere.
        public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd('/', '\\');

        // Observable: Quit was asked for.
        public static bool QuitRequested { get; set; }

        public static void Quit() { QuitRequested = true; }

        internal static void ResetState()
        {
            QuitRequested = false;
            dataPath = AppContext.BaseDirectory.TrimEnd('/', '\\');
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class JsonUtility
    {
        // Fields only: public ones and [SerializeField] private ones, as the engine's serializer sees them.
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
        };

        private static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
                return;
            info.Properties.Clear();
            for (Type t = info.Type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        continue;
                    JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = f.GetValue;
                    p.Set = f.SetValue;
                    info.Properties.Add(p);
                }
        }

        public static string ToJson(object obj) { return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options); }

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
    }
}
