// Stand-in for an Android device reached through the engine's Java bridge: the player class gives
// an activity whose "vibrator" service logs each vibrate(ms) call.
using System;

namespace UnityEngine.Android
{
    public class AndroidJavaObject
    {
        protected readonly string className;
        public AndroidJavaObject(string className) { this.className = className; }

        public T Call<T>(string method, params object[] args)
        {
            // Only getSystemService("vibrator") is answered and any other method throws, and
            // vibrate only logs the length; in Unity these calls reach the real Java objects on
            // the device.
            if (method == "getSystemService" && args.Length == 1 && (string)args[0] == "vibrator")
            {
                return (T)(object)new AndroidJavaObject("android.os.Vibrator");
            }
            throw new Exception("java.lang.NoSuchMethodError: " + className + "." + method);
        }

        public void Call(string method, params object[] args)
        {
            if (className == "android.os.Vibrator" && method == "vibrate" && args.Length == 1)
            {
                Debug.Log("Device vibrates " + Convert.ToInt64(args[0]) + " ms");
                return;
            }
            throw new Exception("java.lang.NoSuchMethodError: " + className + "." + method);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string field)
        {
            if (className == "com.unity3d.player.UnityPlayer" && field == "currentActivity")
            {
                return (T)(object)new AndroidJavaObject("android.app.Activity");
            }
            throw new Exception("java.lang.NoSuchFieldError: " + className + "." + field);
        }
    }
}
