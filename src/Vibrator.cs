/*
 * Gives a single persistent component that drives Android's vibrator system service. Start gets
 * the service from the current Unity activity through Java interop, and vibrate passes a duration
 * in milliseconds to it.
 */
using UnityEngine;
using UnityEngine.Android;

public class Vibrator : MonoBehaviour
{

    private static Vibrator _instance;
    public static Vibrator instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(Vibrator)) as Vibrator;
                if (_instance == null)
                {
                    GameObject container = new GameObject();
                    _instance = container.AddComponent<Vibrator>();
                    container.name = "Vibrator (Singleton)";
                    DontDestroyOnLoad(container);
                }
            }
            return _instance;
        }
    }

    private AndroidJavaObject vibrator;
    void Start()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        vibrator = activity.Call<AndroidJavaObject>("getSystemService", "vibrator");
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void vibrate(int time)
    {
        // Calls before Start has found the service, or with zero or negative time, do nothing.
        if (vibrator != null && time > 0)
        {
            // Cast to long to match the Java method's long parameter.
            vibrator.Call("vibrate", (long) time);
        }
    }

    public void preload()
    {
        
    }
}
