/*
 * Keeps a stack of inactive objects per prefab and a map from each object it made to its prefab.
 * Spawn pops a reusable object or clones the prefab, and Despawn deactivates mapped objects and
 * pushes them back. Entries whose prefab or object Unity has destroyed are cleared only when a
 * prefab is spawned for the first time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Reuses objects per prefab: Spawn takes an inactive one back or clones the prefab, Despawn
/// deactivates it for reuse. Objects destroyed by a scene change are dropped.
/// </summary>
public static class SimplePool
{
    private static Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
    private static Dictionary<GameObject, GameObject> prefabOfObject = new Dictionary<GameObject, GameObject>();

    public static void Preload(GameObject prefab, int count)
    {
        var objects = new List<GameObject>();
        // All objects are spawned before any is despawned, so each Spawn makes a new clone; count
        // 3 leaves 3 inactive objects on the stack.
        for (int i = 0; i < count; i++)
        {
            objects.Add(Spawn(prefab, Vector3.zero, Quaternion.identity));
        }
        foreach (GameObject obj in objects)
        {
            Despawn(obj);
        }
    }

    public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        Stack<GameObject> pool;
        if (!pools.TryGetValue(prefab, out pool))
        {
            dropDestroyed();
            pool = new Stack<GameObject>();
            pools[prefab] = pool;
        }
        GameObject obj = null;
        // Objects destroyed while on the stack compare equal to null and are popped and skipped.
        while (obj == null && pool.Count > 0)
        {
            obj = pool.Pop();
        }
        if (obj == null)
        {
            obj = Object.Instantiate(prefab, position, rotation);
            prefabOfObject[obj] = prefab;
            return obj;
        }
        obj.transform.position = position;
        obj.transform.rotation = rotation;
        obj.SetActive(true);
        return obj;
    }

    /// <summary>
    /// An object the pool did not make is destroyed instead.
    /// </summary>
    public static void Despawn(GameObject obj)
    {
        GameObject prefab;
        if (!prefabOfObject.TryGetValue(obj, out prefab))
        {
            Object.Destroy(obj);
            return;
        }
        // Despawning the same object twice pushes it only once, so two Spawn calls cannot both get
        // it.
        if (!pools[prefab].Contains(obj))
        {
            obj.SetActive(false);
            pools[prefab].Push(obj);
        }
    }

    private static void dropDestroyed()
    {
        // The keys are copied with ToList first because a dictionary cannot be changed while it is
        // enumerated.
        foreach (var prefab in pools.Keys.Where(prefab => prefab == null).ToList())
        {
            pools.Remove(prefab);
        }
        foreach (var obj in prefabOfObject.Keys.Where(obj => obj == null).ToList())
        {
            prefabOfObject.Remove(obj);
        }
    }
}
