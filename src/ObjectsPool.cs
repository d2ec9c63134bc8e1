/*
 * Keeps reusable GameObjects so gameplay can switch instances on and off instead of creating them
 * again and again. Start fills a fixed buffer of small particles and a list of per-prefab pools.
 * The static accessors all go through the single instance set in Awake, so they must not be called
 * before that Awake has run. An object counts as free when it is inactive: handing one out
 * activates it, and giving it back only reparents and deactivates it. A prefab with no configured
 * pool gets an expandable pool on its first request.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectsPool : MonoBehaviour
{
	private static ObjectsPool instance;

	[System.Serializable]
	public class ObjectPoolItem
	{
		public GameObject objectToPool;
        public int amountToPool = 10;
		public bool shouldExpand;
        public Transform container;
        public List<GameObject> objects = new List<GameObject>();
		
		/// <summary>
		/// Scans in list order and hands out the first inactive object, activating it before
		/// returning it. If every object is busy and expansion is allowed, it instantiates one more
		/// under the container. Otherwise it returns null, so a fixed pool of 10 gives null on the
		/// eleventh request made while all ten are active.
		/// </summary>
		public GameObject GetFreeObject()
		{
			for ( int i = 0; i < objects.Count; i ++ )
			{
				if (!objects[i].activeSelf)
				{
					objects[i].SetActive( true );
					return objects[i];
				}
			}

			if ( shouldExpand )
			{
                GameObject obj = Instantiate(objectToPool, container);
                objects.Add( obj );
                obj.SetActive( true );
                return obj;
			}

			return null;
		}
	}

	public List<ObjectPoolItem> pooledItems = new List<ObjectPoolItem>();

	
	public GameObject prefabParticleSmall;

    [Header("Small Particles")]
    public int particlesSmallBufferSize = 64;
    public Transform containerSmallParticles;
    public Transform containers;

    GameParticle[] gameParticles;

	void Awake()
	{
        instance = this;
	}
	
	void Start()
	{
        // The particle buffer never grows, so its size at Start caps how many small particles can
        // be live at once.
        gameParticles = new GameParticle[particlesSmallBufferSize];
        for (int i = 0; i < particlesSmallBufferSize; i++)
        {
            GameObject particleGo = Instantiate(prefabParticleSmall, containerSmallParticles);
            gameParticles[i] = particleGo.GetComponent<GameParticle>();
            particleGo.SetActive(false);
        }
        //Create Object Pool Items

        for(int i=0;i<instance.pooledItems.Count;i++)
        {
            ObjectPoolItem item = instance.pooledItems[i];

            // A pool without an assigned container gets a new empty parent, named after the
            // prefab, under the shared containers transform.
            if (item.container == null)
            {
                GameObject itemContainer = new GameObject("[ " + item.objectToPool.name + " ]");
                itemContainer.transform.SetParent(containers);
                item.container = itemContainer.transform;
            }

            for (int j = 0; j < item.amountToPool; j++)
            {
                GameObject obj = Instantiate(item.objectToPool, item.container);
                item.objects.Add(obj);
                obj.SetActive(false);
            }
        }

        
	}

    /// <summary>
    /// Returns the first inactive particle but does not activate it, so two calls with no
    /// activation in between return the same particle.
    /// </summary>
    public static GameParticle GetSmallParticle()
    {
        for (int i = 0; i < instance.particlesSmallBufferSize; i++)
        {
            if (!instance.gameParticles[i].gameObject.activeSelf)
            {
                return instance.gameParticles[i];
            }
        }
        Debug.Log("Object Pool ran out of <Small Particle> objects amount (" + instance.particlesSmallBufferSize + ")");
        return null;
    }
    public static GameParticle Spawn_ParticleSmall(ParticleInfo info, Vector3 position)
    {
        GameParticle gp=GetSmallParticle();
        if (gp == null)
            return null;

        gp.Setup(info);
        gp.transform.position = position;
        return gp;
    }
    public static GameObject GetPooledObject(GameObject prefab, Vector3 position)
    {
        GameObject go = GetPooledObject(prefab);
        if(go)
            go.transform.position = position;

        return go;
    }
    /// <summary>
    /// Pools are matched by prefab reference. A prefab not yet pooled gets a new expandable pool
    /// with an empty list. Its amount of 10 is not instantiated up front here, so the first request
    /// creates exactly one object.
    /// </summary>
    public static GameObject GetPooledObject(GameObject prefab)
    {
        for (int i = 0; i < instance.pooledItems.Count; i++)
        {
            if (instance.pooledItems[i].objectToPool == prefab)
            {
                return instance.pooledItems[i].GetFreeObject();
            }
        }
        ObjectPoolItem newItem = new ObjectPoolItem();
        GameObject itemContainer = new GameObject("[ " + prefab.name + " ]");
        itemContainer.transform.SetParent(instance.containers);
        newItem.objectToPool = prefab;
        newItem.amountToPool = 10;
        newItem.shouldExpand = true;
        newItem.container = itemContainer.transform;
        newItem.objects = new List<GameObject>();
        instance.pooledItems.Add(newItem);

        return newItem.GetFreeObject();
    }

    /// <summary>
    /// Only reparents and deactivates the object. If no pool matches the prefab, the object is left
    /// untouched and stays active.
    /// </summary>
    internal static void ReturnPooledObject(GameObject originalPrefab, GameObject obj)
    {
        for (int i = 0; i < instance.pooledItems.Count; i++)
        {
            if (instance.pooledItems[i].objectToPool == originalPrefab)
            {
                obj.transform.parent = instance.pooledItems[i].container;
                obj.gameObject.SetActive(false);
                break;
            }
        }

    }
}
