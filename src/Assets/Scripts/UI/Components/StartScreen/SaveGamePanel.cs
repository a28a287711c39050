/*
 * Lets the player save the running game, either to a new save or over an existing one, and delete
 * saves. Showing the panel rebuilds the list with a new-save entry at the top followed by every
 * non-autosave, preselecting the current save if present. Pressing save with an existing save
 * selected asks to overwrite; with none selected it asks for a name and creates a new save from
 * the world's difficulty settings. Each dialog makes the panel non-interactable until its callback
 * runs.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.HelperStructs;
using Assets.Scripts.UI.Components.StartScreen;

using I2.Loc;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Components.StartScreen
{
    public class SaveGamePanel : PanelBase, ISavefileList
    {
        public ScrollRect ScrollRect;
        public ConfirmationDialog ConfirmationDialog;
        public InputDialog InputDialog;
        public SavefileListItem SaveButtonPrefab;
        public NewSaveButton CreateNewSavePrefab;
        public ExposedButton BackButton;
        public ExposedButton DeleteButton;
        public ExposedButton SaveButton;
        public Transform SaveFileList;

        public SaveFileInformation SelectedSave { get; private set; }

        public void SetSelectedSave(RectTransform target, SaveFileInformation save, bool scroll)
        {
            SelectedSave = save;
            if(scroll)
            {
                // Forces layout so freshly built items have their positions before ScrollToCenter
                // uses them.
                Canvas.ForceUpdateCanvases();
                ScrollRect.ScrollToCenter(target);
            }
        }

        private bool _showDeleteButton;

        /// <summary>
        /// Unlike LoadGamePanel, the save button starts enabled, because having no selection means
        /// saving to a new file.
        /// </summary>
        public void Init(IParentUi startScreenUi, bool showDeleteButton)
        {
            base.Init(startScreenUi);
            _showDeleteButton = showDeleteButton;
            DeleteButton.interactable = false;
            SaveButton.interactable = true;
            DeleteButton.gameObject.SetActive(showDeleteButton);
        }

        public override void Init(World world)
        {
        }

        public override void UpdateUi(World world)
        {
            if (IsShown() && interactable)
            {
                if (BackButton.Pressed() && !ConfirmationDialog.IsShown())
                {
                    Show(false);
                }
                // Saving is blocked while the world map is rebuilding.
                SaveButton.interactable = !world.WorldMap.IsRebuilding;
                if (SaveButton.Pressed() && !ConfirmationDialog.IsShown())
                {
                    SetInteractable(false);
                    if (SelectedSave != null)
                    {
                        ConfirmationDialog.Show(I2.Loc.LocalizationManager.GetTermTranslation("StartScene/SaveGame/ReallyOverwrite"), SelectedSave.GetDisplayName(),
                            (yes) =>
                            {
                                SetInteractable(true);
                                // Declining an overwrite clears the selection, which marks the
                                // new-save entry as selected, then scrolls to FirstSelected and
                                // selects it.
                                if (!yes)
                                {
                                    RectTransform firstRect = FirstSelected.GetComponent<RectTransform>();
                                    SetSelectedSave(firstRect, null, true); // deselect
                                    SelectFirst();
                                    return;
                                }

                                // Overwrites the chosen save and makes it the current save file
                                // before closing.
                                SaveSystem.Save(SelectedSave);
                                Game.CurrentSaveFile = SelectedSave;
                                Show(false);
                            });
                    }
                    else
                    {
                        SetInteractable(false);
                        string defaultText = I2.Loc.LocalizationManager.GetTermTranslation("MainScene/SaveGamePanel/EnterName");
                        // With a current save, its name is offered as the default and selected on
                        // focus for quick editing; otherwise a localized prompt is shown.
                        bool selectOnFocus = false;
                        if(Game.CurrentSaveFile != null)
                        {
                            defaultText = Game.CurrentSaveFile.Name;
                            selectOnFocus = true;
                        }
                        InputDialog.Show(I2.Loc.LocalizationManager.GetTermTranslation("MainScene/SaveGamePanel/CreateNew"), defaultText, selectOnFocus, (yes, savename) =>
                        {
                            SetInteractable(true);
                            if (!yes) return;

                            // The new save takes the world's difficulty mode and difficulty and
                            // becomes the current save.
                            SaveFileInformation newSave = SaveFileInformation.GenerateNew(savename, false, world.DifficultyMode, world.Difficulty);
                            SaveSystem.Save(newSave);
                            Game.CurrentSaveFile = newSave;
                            Show(false);
                        });
                    }
                }
                if (DeleteButton.Pressed() && !ConfirmationDialog.IsShown())
                {
                    SetInteractable(false);
                    ConfirmationDialog.Show(I2.Loc.LocalizationManager.GetTermTranslation("StartScene/SaveGame/ReallyDelete"), SelectedSave.GetDisplayName(),
                        (yes) =>
                        {
                            SetInteractable(true);
                            if (!yes) return;

                            // After deleting, the parent refreshes and the list is rebuilt; the
                            // rebuild clears the selection unless the current save still has an
                            // entry.
                            SaveSystem.DeleteSave(SelectedSave);
                            _parentUi.RefreshUi();
                            UpdateSaveButtons();
                            SelectFirst();
                        });
                }
            }
            // Delete is enabled only with a save selected and when Init allowed a delete button.
            DeleteButton.interactable = SelectedSave != null && _showDeleteButton;
        }

        public override void Show(bool show)
        {
            // The list is rebuilt before the base Show so it is ready when the panel appears.
            if(show)
                UpdateSaveButtons();
            base.Show(show);
        }

        /// <summary>
        /// Builds the new-save entry first, so it is always index 0 and the fallback selection, and
        /// leaves autosaves out. A save whose name equals the current save's name is preselected
        /// (the last match wins); without one, the new-save entry gets focus, SelectedSave is null
        /// and delete is disabled. The focused item becomes FirstSelected.
        /// </summary>
        public void UpdateSaveButtons()
        {
            foreach (Transform transform in SaveFileList)
            {
                Destroy(transform.gameObject);
            }
            var buttons = new List<Selectable>();
            {
                NewSaveButton newSaveButton = Instantiate(CreateNewSavePrefab, SaveFileList);
                newSaveButton.Init(this);
                buttons.Add(newSaveButton.Button);
            }
            Selectable selectable = null;
            var saves = SaveSystem.GetAllSaveFiles().Where(s => !s.AutoSave);
            foreach (SaveFileInformation save in saves)
            {
                SavefileListItem saveButton = Instantiate(SaveButtonPrefab, SaveFileList);
                saveButton.Init(save, this);
                if(Game.CurrentSaveFile != null && save.Name == Game.CurrentSaveFile.Name)
                {
                    selectable = saveButton.Button;
                    SelectedSave = save;
                }
                saveButton.Button.UseSpecificNavigation = true;
                buttons.Add(saveButton.Button);
            }
            buttons.CreateExplicitNavigation();
            if(selectable == null)
            {
                selectable = buttons.FirstOrDefault();
                SelectedSave = null;
                DeleteButton.interactable = false;
            }
            if(selectable != null) {
                FirstSelected = selectable.gameObject;
                selectable.Select();
            }
        }
    }
}
