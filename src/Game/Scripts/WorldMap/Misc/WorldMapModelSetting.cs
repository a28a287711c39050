/*
 * Spawns a world-map model: Instantiate takes the prefab from LeanPool under the parent, adds a
 * WorldMapModel if none exists, sets the world map render layer, and then calls Init with this
 * setting.
 */
using Lean.Pool;
using UnityEngine;

[CreateAssetMenu(menuName = "Settings/WorldMap/WorldMapModelSetting")]
[System.Serializable]
public class WorldMapModelSetting : ScriptableObject {
    public GameObject Prefab;
    public Vector3    RotationOffset;
    public bool       Walkable;
    public bool       Selectable;
    public float      SelectionRadius = .2f;

    public WorldMapModel Instantiate(Transform parent) {
        GameObject gameObject = LeanPool.Spawn(Prefab, parent, false);

        WorldMapModel model = gameObject.GetComponent<WorldMapModel>();
        if (model == null) {
            model = gameObject.AddComponent<WorldMapModel>();
        }

        gameObject.layer = Game.Settings.WorldMapSettings.RenderLayer;
        model.Init(this, false);

        return model;
    }
}
