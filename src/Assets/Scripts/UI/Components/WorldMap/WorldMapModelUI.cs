/*
 * Places a small widget over a world-map location and shows scavenging progress once a mission
 * there has started. UpdateUI first hides the bar, turns the widget to face the map camera, and
 * applies the offset and scale from the world-map settings. It shows the bar again only for a
 * non-negative progress value, and only while the UI is not hidden. Reset clears the location so
 * that later updates return early.
 */
using I2.Loc;

using UnityEngine;

namespace Assets.Scripts.UI.Components.WorldMap
{
    public class WorldMapModelUI : MonoBehaviour
    {
        public ProgressBar MissionProgress;
        private WorldMapModel _location;

        public void Init(WorldMapModel model)
        {
            _location = model;
        }

        public void UpdateUI(World world)
        {
            if (_location == null)
            {
                return;
            }

            MissionProgress.gameObject.SetActive(false);
            transform.rotation = Game.SceneReferences.WorldMapCamera.transform.rotation;
            transform.localPosition = Game.Settings.WorldMapSettings.LocationUiOffset; 
            transform.localScale = Game.Settings.WorldMapSettings.LocationUiScale;
            transform.rotation = Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, 0); //little hack to let the progress bar always rotated towards the camera, no matter the rotation of the camera

            if (_location.Tile.MissionStarted)
            {
                FieldOccupantID id = _location.Tile.ScavengingBuilding;
                float progress = FieldOccupantSystem.GetScavengingProgress(world, id);

                // A negative progress keeps the bar hidden. Exactly 0 shows the forming-party
                // text, 1 or more shows awaiting-decision, and anything in between shows the
                // scavenging label. For example, 0.456 is drawn as 45 out of 100.
                if (progress >= 0f)
                {
                    string progressText = LocalizationManager.GetTermTranslation("Enums/WorkType/Scavenging");
                    if (progress <= 0f)
                    {
                        progressText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/FormingParty");
                    }
                    if (progress >= 1f)
                    {
                        progressText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/AwaitingDecision");
                    }

                    MissionProgress.gameObject.SetActive(!Game.SceneReferences.UIRoot.UIHidden);
                    MissionProgress.UpdateUi(progressText, 100, (int)(progress * 100));
                }
            }
        }

        public void Reset()
        {
            MissionProgress.gameObject.SetActive(false);
            _location = null;
        }
    }
}
