/*
 * A pool of short string ids built from character-class patterns. Initialize appends every
 * combination of each pattern in a fixed order. GetId takes from the front and ReturnId appends to
 * the back, so returned ids are reused last.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIDPool
{
    private List<string> ids = new();

    private int allIdsCount;

    /// <summary>
    /// Inclusive character codes for '0'-'9', 'A'-'Z' and 'a'-'z'. Each pattern letter chooses one
    /// of them.
    /// </summary>
    private RangeInt rangeNumber  = new(48, 57);
    private RangeInt rangeLetterU = new(65, 90);
    private RangeInt rangeLetterL = new(97, 122);

    public void Initialize()
    {
        // Produces 260 ids for each two-character pattern, then 6760, 2600, 1000 and 17576 for the
        // three-character ones, 28976 in total, with no overlaps. Items are appended without
        // clearing, so only Reset should call this again.
        GenerateIds("NL");
        GenerateIds("Nl");
        GenerateIds("lN");
        GenerateIds("LN");
        GenerateIds("Nll");
        GenerateIds("NNl");
        GenerateIds("NNN");
        GenerateIds("lll");

        allIdsCount = ids.Count;
    }

    private void GenerateIds(string format)
    {
        if (string.IsNullOrEmpty(format))
            return;

        int depth = format.Length;
        // At most three positions are filled from the format.
        RangeInt range0 = format.Length >= 1 ? GetRange(format[0]) : null;
        RangeInt range1 = format.Length >= 2 ? GetRange(format[1]) : null;
        RangeInt range2 = format.Length >= 3 ? GetRange(format[2]) : null;

        char[] buffer = new char[depth];

        for (int char0 = range0.min; char0 <= range0.max; char0++)
        {
            buffer[0] = (char)char0;

            if (depth >= 2)
            {
                for (int char1 = range1.min; char1 <= range1.max; char1++)
                {
                    buffer[1] = (char)char1;

                    if (depth >= 3)
                    {
                        for (int char2 = range2.min; char2 <= range2.max; char2++)
                        {
                            buffer[2] = (char)char2;
                            ids.Add(new string(buffer));
                        }
                    }
                    else
                        ids.Add(new string(buffer));
                }
            }
            else
                ids.Add(new string(buffer));
        }
    }

    private RangeInt GetRange(char format)
    {
        if (format == 'N')
            return rangeNumber;

        if (format == 'L')
            return rangeLetterU;

        if (format == 'l')
            return rangeLetterL;

        // Any other letter logs an error and falls back to digits.
        Debug.LogError($"Invalid Range Format, must be 'N', 'L' or 'l'");
        return rangeNumber;
    }

    public void Reset()
    {
        ids.Clear();
        Initialize();
    }

    internal string GetId()
    {
        // There is no empty check, so on an empty pool the list indexer throws.
        string id = ids[0];
        ids.RemoveAt(0);
        return id;
    }

    internal void ReturnId(string id)
    {
        ids.Add(id);
    }

    internal void RemoveId(string id)
    {
        ids.Remove(id);
    }
}
