/*
 * Builds one resource box per configured resource, in ascending SortOrder, after removing any
 * boxes already under this object, and refreshes every box each frame. The display is hidden in
 * the Animal camera mode or while the UI root is hidden, but UpdateUi keeps refreshing the boxes
 * in that case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ResourceDisplay : UIComponent
{
    public ResourceBox ResourceBoxPrefab;

    private List<ResourceBox> _resourceList;

    public override void Init(World world)
    {
        foreach (var item in this.transform.GetComponentsInChildren<ResourceBox>())
        {
            Destroy(item.gameObject);
        }

        _resourceList = new List<ResourceBox>();
        var resources = Game.Settings.Resources.ToArray();
        Array.Sort(resources, (i, o) => i.SortOrder.CompareTo(o.SortOrder));

        for (byte i = 0; i < resources.Length; i++)
        {
            ResourceBox resourceBox = Instantiate(ResourceBoxPrefab, this.transform);
            resourceBox.InitFromGlobalResource(world, resources[i].ResourceID);
            _resourceList.Add(resourceBox);
        }
    }

    public override void UpdateUi(World world)
    {
        gameObject.SetActive(world.CameraMovement.CameraMode != CameraMode.Animal && !Game.SceneReferences.UIRoot.UIHidden);

        foreach (var box in _resourceList)
        {
            box.UpdateUiGlobal(world);
        }
    }
}
