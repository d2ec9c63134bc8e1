/*
 * Hands out integer ids from 0 to size-1, lowest first after Reset. Returned ids go to the front
 * of the list and are handed out again next.
 */
using System.Collections.Generic;

public class IdPool
{
    int maxSize = 128;
    List<int> freeIds = new List<int>();

    public IdPool(int size)
    {
        maxSize = size;
        Reset();
    }

    public void Reset()
    {
        freeIds.Clear();
        for (int i = 0; i < maxSize; i++)
        {
            freeIds.Add(i);
        }
    }


    public int GetId()
    {
        if (freeIds.Count <= 0)
        {
            // Returns -1 when every id is in use.
            return -1;
        }
        int id = freeIds[0];
        freeIds.RemoveAt(0);
        return id;
    }


    public void ReturnId(int id)
    {
        freeIds.Insert(0, id);
    }

    public void RemoveId(int id)
    {
        // Takes a specific id out of the free list so GetId never returns it. ReturnId does not
        // check for duplicates.
        freeIds.Remove(id);
    }
}
