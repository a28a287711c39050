// An item with a weight and its index in the source list, for choosing one at random in proportion to the weights.
using System.Collections.Generic;

public struct WeightedItem<T>
{
    public T Item;
    public float Weight;
    public int Index;

    public WeightedItem(T item, float weight, int index)
    {
        Item = item;
        Weight = weight;
        Index = index;
    }

    // The Index of an item chosen at random in proportion to its weight
    public static int ChooseIndex(List<WeightedItem<T>> items)
    {
        float total = 0;
        foreach (WeightedItem<T> item in items)
        {
            total += item.Weight;
        }

        float roll = UnityEngine.Random.value * total;
        foreach (WeightedItem<T> item in items)
        {
            if (roll < item.Weight)
            {
                return item.Index;
            }
            roll -= item.Weight;
        }
        return items[items.Count - 1].Index;
    }
}
