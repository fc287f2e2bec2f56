/*
 * Static factory helpers that every scene builder uses to create and wire objects. `obj` and `ui`
 * parent a new object, then set its local position. `text`, `button` and `slider` add their
 * components on top of `ui`. `prefab` puts templates under a single shared root that is created
 * lazily. `material`, `silence` and `curve` make plain colours, silent clips and keyframe curves.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Small helpers the scene builders make their objects with; art is blank placeholders.
/// </summary>
static class Build
{
    /// <summary>
    /// Shared by every call to `prefab`. It is created on first use and reused after that, so all
    /// templates sit under one inactive object.
    /// </summary>
    public static GameObject prefabRoot;

    /// <summary>Prefabs are kept under an inactive root: not found, not updated, cloned active.</summary>
    public static GameObject prefab(string name)
    {
        if (prefabRoot == null)
        {
            prefabRoot = new GameObject("Prefabs");
            prefabRoot.SetActive(false);
        }
        return obj(name, prefabRoot.transform);
    }

    public static GameObject obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        // Parenting happens before `localPosition` is assigned, so x, y and z are always relative
        // to the parent. A null parent leaves the object at the scene root.
        go.transform.setParentKeepLocal(parent);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    public static GameObject ui(string name, Transform parent, float x = 0, float y = 0, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.setParentKeepLocal(parent);
        go.transform.localPosition = new Vector3(x, y, 0);
        // Activation is set last. An object built with `active` false hides every child added
        // under it later, until something activates it.
        go.SetActive(active);
        return go;
    }

    public static TextMeshProUGUI text(string name, Transform parent, string value, float x = 0, float y = 0)
    {
        var label = ui(name, parent, x, y).AddComponent<TextMeshProUGUI>();
        label.text = value;
        return label;
    }

    public static Button button(string name, Transform parent, string label, UnityAction onClick, float x = 0, float y = 0)
    {
        var go = ui(name, parent, x, y);
        // The Image, the label and the Button all live on one object. Callers can therefore get
        // the button's label with `GetComponent<TextMeshProUGUI>()` on the button itself.
        go.AddComponent<Image>();
        go.AddComponent<TextMeshProUGUI>().text = label;
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    public static Slider slider(string name, Transform parent, float max, float x = 0, float y = 0)
    {
        var slider = ui(name, parent, x, y).AddComponent<Slider>();
        slider.maxValue = max;
        return slider;
    }

    public static Material material(string name, float r, float g, float b, float a = 1)
    {
        return new Material(name, new Color(r, g, b, a));
    }

    public static AudioClip silence(string name, float seconds)
    {
        // The sample count is seconds times the 44100 Hz rate, in mono. For example, 12 seconds
        // gives 529200 samples and 0.1 seconds gives 4410.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    public static AnimationCurve curve(params float[] timesAndValues)
    {
        // Arguments are read as time,value pairs. Integer division drops an odd trailing value.
        // For example, `curve(0, 1, 0.5f, 0.3f, 1, 1)` gives three keys: (0,1), (0.5,0.3) and
        // (1,1).
        var keys = new Keyframe[timesAndValues.Length / 2];
        for (int i = 0; i < keys.Length; i++) keys[i] = new Keyframe(timesAndValues[2 * i], timesAndValues[2 * i + 1]);
        return new AnimationCurve(keys);
    }

    static void setParentKeepLocal(this Transform transform, Transform parent)
    {
        if (parent != null) transform.SetParent(parent);
    }
}
