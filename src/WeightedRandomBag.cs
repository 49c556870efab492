using System;
using System.Collections.Generic;

class WeightedRandomBag<T>
{
    private struct Entry
    {
        public double weight;
        public T item;
    }

    private List<Entry> entries = new List<Entry>();
    private double accumulatedWeight;
    private System.Random rand = new System.Random();

    public void AddEntry(T item, double weight)
    {
        accumulatedWeight += weight;
        entries.Add(new Entry { item = item, weight = weight });
    }

    /// <summary>
    /// r is uniform in [0, total). Weights are subtracted in insertion order until r reaches 0 or
    /// less. For example, with weights 3 and 1 and r = 3.2, the second item is picked. Zero-weight
    /// entries are never picked: a bag with no weight left returns default(T).
    /// </summary>
    public T GetRandom(bool removeFromBag = false)
    {
        double r = rand.NextDouble() * accumulatedWeight;

        foreach (Entry entry in entries)
        {
            r -= entry.weight;
            if (r <= 0 && entry.weight > 0)
            {
                if (removeFromBag == true)
                {
                    accumulatedWeight -= entry.weight;
                    // Returning straight after Remove stops the enumeration, so the changed list
                    // is never enumerated again.
                    entries.Remove(entry);
                }
                return entry.item;
            }
        }
        return default(T);
    }
}
