// Stand-in for the engine's platform services: Application, Screen, SystemInfo, Handheld, Debug,
// Input (set by the host), LayerMask, TextAsset and JsonUtility (backed by Newtonsoft.Json).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer, XboxOne }

    public static class Application
    {
        public static string persistentDataPath = "";
        public static string temporaryCachePath = "";
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate = -1;
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            Debug.Log("Screen resolution " + w + "x" + h);
        }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
    }

    public static class Handheld
    {
        public static void Vibrate() { Debug.Log("Handheld vibrates"); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("ERROR: " + message); }
        public static void LogException(Exception e) { Console.WriteLine("EXCEPTION: " + e); }
    }

    public enum KeyCode { None, Escape }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>Input as the host sets it before a frame.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseHeld;
        public static readonly List<Touch> touches = new List<Touch>();
        public static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string>();
        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        /// <summary>Each new name gets the next free layer from 8.</summary>
        public static int NameToLayer(string name)
        {
            if (!names.Contains(name)) names.Add(name);
            return 8 + names.IndexOf(name);
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string text) { this.text = text; }
    }

    /// <summary>Public and [SerializeField] fields of [Serializable] types, no properties. Lists and
    /// serializable class fields are never left null, and a type without a parameterless
    /// constructor is made uninitialized.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }

        public static T FromJson<T>(string json)
        {
            var result = JsonConvert.DeserializeObject<T>(json, settings);
            fill(result, 0);
            return result;
        }

        static IEnumerable<FieldInfo> serializedFields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)));
        }

        static object create(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : FormatterServices.GetUninitializedObject(type);
        }

        static bool isSerializableClass(Type type)
        {
            return type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type);
        }

        static void fill(object obj, int depth)
        {
            if (obj == null || depth > 7) return;
            if (obj is IList)
            {
                foreach (var item in (IList)obj) fill(item, depth + 1);
                return;
            }
            if (!isSerializableClass(obj.GetType())) return;
            foreach (var field in serializedFields(obj.GetType()))
            {
                var type = field.FieldType;
                if (field.GetValue(obj) == null && (isSerializableClass(type) || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))))
                {
                    field.SetValue(obj, create(type));
                }
                fill(field.GetValue(obj), depth + 1);
            }
        }

        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return serializedFields(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                contract.OverrideCreator = null;
                contract.CreatorParameters.Clear();
                contract.DefaultCreator = () => create(objectType);
                contract.DefaultCreatorNonPublic = false;
                return contract;
            }
        }
    }
}
