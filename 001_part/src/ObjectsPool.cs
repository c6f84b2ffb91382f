using System;
using UnityEngine;

/// <summary>
/// Named pools of reusable objects made from a prefab. Returned objects are kept inactive under the
/// pool and handed out again before new ones are made.
/// </summary>
public class ObjectsPool : Singleton<ObjectsPool>
{
    [Serializable]
    public class Pool
    {
        public string name;
        public GameObject prefab;
    }

    public Pool[] pools;

    public GameObject GetObjectFromPool(string poolName, Vector3 position, Quaternion rotation)
    {
        Pool pool = Array.Find(pools, p => p.name == poolName);
        GameObject go = null;
        foreach (Transform child in transform)
        {
            if (child.name == poolName && !child.gameObject.activeSelf)
            {
                go = child.gameObject;
                break;
            }
        }
        if (go == null)
        {
            go = Instantiate(pool.prefab);
            go.name = poolName;
        }
        go.transform.position = position;
        go.transform.rotation = rotation;
        go.SetActive(true);
        return go;
    }

    public void ReturnObjectToPool(GameObject go)
    {
        go.SetActive(false);
        go.transform.SetParent(transform);
    }
}
