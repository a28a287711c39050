using System;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Settings;


/// <summary>
/// Small value handle that indexes Game.Settings.Resources. Equality and hashing use ID only.
/// </summary>
public struct ResourceID
{
	public short ID;
	/// <summary>
	/// Valid only for IDs from 0 up to Resources.Length - 1. A negative ID means no resource.
	/// </summary>
	public ResourceSetting Setting => Game.Settings.Resources[ID];


	public ResourceID(int i)
	{
		// The cast keeps the low 16 bits, so 70000 becomes 4464.
		ID = (short)i;
	}

	/// <summary>
	/// The implicit conversion lets a ResourceID index arrays directly.
	/// </summary>
	public static implicit operator int(ResourceID id)
	{
		return id.ID;
	}

	public static bool operator ==(ResourceID a, ResourceID b)
	{
		return a.ID == b.ID;
	}

	public static bool operator !=(ResourceID a, ResourceID b)
	{
		return !(a.ID == b.ID);
	}

	public bool Equals(ResourceID other)
	{
		return ID == other.ID;
	}

	public override bool Equals(object obj)
	{
		if (!(obj is ResourceID))
		{
			return false;
		}

		ResourceID other = (ResourceID)obj;
		return Equals(other);
	}

	public override int GetHashCode()
	{
		return ID.GetHashCode();
	}

	public override string ToString()
	{
		// A negative ID prints as None without reading the settings array.
		return ID < 0 ? $"ResourceID: None ({ID})" : $"ResourceID: {Game.Settings.Resources[ID].Name} ({ID})";
	}
}

/// <summary>
/// Scriptable Object for a Resource item
/// contains the Name, Group, Image, if it should be consumed ...
/// </summary>
[CreateAssetMenu(fileName = "Resource_X", menuName = "Resource", order = 8)]
public class ResourceSetting : ScriptableObjectGUID
{
	[Space]
	public ResourceGroupSetting Group;
	public ResourceFunction Function;

	public TranslationTerm Name;
	public TranslationTerm ToolTip;

	public SpriteData Image;

	public int SortOrder;
	public int CarryAmount;
	public int MaxStackSize;

	[Space]
	public OccupantSettings ResourceStackOccupant;

	/// <summary>
	/// Reuses the runtime ID that Settings.SetIDs assigns from this asset's position in Resources.
	/// </summary>
	public ResourceID ResourceID => new ResourceID { ID = ID };

	/// <summary>
	/// Check if the resource has all flags of the given function
	/// </summary>
	/// <returns>Returns true if the resource has the given function</returns>
	public bool HasFunction(ResourceFunction function)
	{
		// Every requested flag must be present: asking for A|B returns false when only A is set.
		// Passing no flags always returns true.
		return (Function & function) == function;
	}

	public bool ValidateResourceStack(OccupantSettings settings, ref string message)
	{
		if (settings != null && settings.Type != OccupantType.ResourceStack)
		{
			message = "ResourceStackOccupant has to be of Type ResourceStack";
			return false; 
		}
		return true;
	}

	/// <summary>
	/// A resource with no Group is in no group.
	/// </summary>
	public bool IsInGroup(short resourceGroupId)
	{
		if (Group == null)
			return false;
		return Group.ContainsGroupID(resourceGroupId);
	}
}

[Serializable]
[CreateAssetMenu(fileName = "ResourceGroup_X", menuName = "ResourceGroup", order = 8)]
public class ResourceGroupSetting : ScriptableObjectGUID
{
	[Space]
	public int SearchOrder;
	[TextArea(10, 50)]
	public string ToolTip;
	public SpriteData Image;
	public ResourceGroupSetting[] ChildGroups;

	/// <summary>
	/// True if resourceGroupId is this group, any descendant, or a group that lists this one as a
	/// direct child. ChildGroups must not form a cycle.
	/// </summary>
	public bool ContainsGroupID(short resourceGroupId)
    {
		//check group itself
		if(ID == resourceGroupId)
        {
			return true;
        }

		//check child groups
		if (ChildGroups != null)
		{
			foreach (var group in ChildGroups)
            {
				if (group.ContainsGroupID(resourceGroupId))
                {
					return true;
                }
            }
		}

		// check if one of the other resource groups has this group as child group
		foreach (var group in Game.Settings.ResourceGroups)
		{
			// Checks direct parents only, not grandparents.
			if (group.ChildGroups != null && group.ChildGroups.Contains(this) && group.ID == resourceGroupId)
			{
				return true;
			}
		}

		return false;
	}
}
