// A dictionary kept as a serialized field of a settings asset (its entries come from the asset's data).
using System;
using System.Collections.Generic;

[Serializable]
public abstract class UnitySerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
}
