using System;
using UnityEngine;

/// <summary>
/// Base class for settings assets that get a runtime ID
/// </summary>
public abstract class ScriptableObjectGUID : ScriptableObject
{
	public string PersistentGUID;

	/// <summary>
	/// Not serialized, so the ID lives only at runtime and must be assigned by Settings.SetIDs each
	/// session.
	/// </summary>
	[NonSerialized]
	public short ID;

	public bool IsIDValid()
	{
		// Zero counts as invalid, so the asset at index 0 of each settings array reports an
		// invalid ID.
		return ID > 0;
	}
}
