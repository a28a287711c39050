// An int range set in the settings, both ends included. Global, so that it wins over UnityEngine.RangeInt.
using System;

[Serializable]
public struct RangeInt
{
    public int Min;
    public int Max;

    public int Random()
    {
        return UnityEngine.Random.Range(Min, Max + 1);
    }

    public int Random(System.Random random)
    {
        return random.Next(Min, Max + 1);
    }

    public int RandomFromSeed(int seed)
    {
        return Random(new System.Random(seed));
    }
}
