/*
 * Lists saved games for loading or deletion. Showing the panel scrolls to the top and rebuilds one
 * list item per save file, preselecting the first; items report selection back through
 * SetSelectedSave. UpdateUi handles back, load and delete, ignores them while the delete
 * confirmation is open, and keeps the panel non-interactable until that dialog answers.
 */
using System.Collections.Generic;

using Assets.Scripts.HelperStructs;
using Assets.Scripts.UI.Components.StartScreen;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Components.StartScreen
{
    public class LoadGamePanel : PanelBase, ISavefileList
    {
        public ScrollRect ScrollRect;
        public ConfirmationDialog DeleteSaveConfirmationDialog;
        public SavefileListItem LoadButtonPrefab;
        public ExposedButton BackButton;
        public ExposedButton DeleteButton;
        public ExposedButton LoadButton;
        public Transform LoadButtonContainer;

        public SaveFileInformation SelectedSave { get; private set; }

        /// <summary>
        /// List items pass scroll as true only for keyboard or gamepad navigation, which brings the
        /// chosen item to the center of the scroll view.
        /// </summary>
        public void SetSelectedSave(RectTransform target, SaveFileInformation save, bool scroll)
        {
            SelectedSave = save;
            if(scroll)
                ScrollRect.ScrollToCenter(target);
        }

        /// <summary>
        /// Both action buttons start disabled; the delete button is only visible when
        /// showDeleteButton is true.
        /// </summary>
        public void Init(IParentUi startScreenUi, bool showDeleteButton)
        {
            Init(startScreenUi);
            DeleteButton.gameObject.SetActive(showDeleteButton);
            DeleteButton.interactable = false;
            LoadButton.interactable = false;
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so the container can be iterated while its
        /// children are removed. The first save in SaveSystem's order becomes the selection and
        /// gets EventSystem focus, and explicit navigation is built across the new items.
        /// </summary>
        public void UpdateLoadButtons()
        {
            foreach (Transform transform in LoadButtonContainer)
            {
                Destroy(transform.gameObject);
            }
            var saves = SaveSystem.GetAllSaveFiles();
            var buttons = new List<Selectable>();
            for (int i = 0; i < saves.Count; i++)
            {
                SaveFileInformation save = saves[i];
                SavefileListItem loadButton = Instantiate(LoadButtonPrefab, LoadButtonContainer);
                loadButton.Init(save, this);
                buttons.Add(loadButton.Button);
                if (i == 0)
                {
                    SelectedSave = save;
                    EventSystem.current.SetSelectedGameObject(loadButton.gameObject);
                }
            }
            buttons.CreateExplicitNavigation();
            DeleteButton.interactable = SelectedSave != null;
            LoadButton.interactable = SelectedSave != null;
        }

        public override void Show(bool show)
        {
            base.Show(show);
            if (show)
            {
                // A normalized vertical position of 1 is the top of the scroll view.
                ScrollRect.verticalNormalizedPosition = 1f;
                UpdateLoadButtons();
            }
        }

        public override void Init(World world)
        {
        }

        public override void UpdateUi(World world)
        {
            if (IsShown() && interactable)
            {
                if (BackButton.Pressed() && !DeleteSaveConfirmationDialog.IsShown())
                {
                    Show(false);
                }

                LoadButton.interactable = SaveSystem.IsCompatible(SelectedSave);
                
                if (LoadButton.Pressed() && !DeleteSaveConfirmationDialog.IsShown() && SaveSystem.IsCompatible(SelectedSave))
                {
                    _parentUi.ShowLoadingScreen();
                    SaveSystem.LoadSave(SelectedSave);
                }
                if (DeleteButton.Pressed() && !DeleteSaveConfirmationDialog.IsShown())
                {
                    SetInteractable(false);
                    // The panel stays non-interactable until the dialog answers; the callback
                    // re-enables it first, so cancelling also restores input.
                    DeleteSaveConfirmationDialog.Show(I2.Loc.LocalizationManager.GetTermTranslation("StartScene/SaveGame/ReallyDelete"), SelectedSave.GetDisplayName(),
                        (delete) =>
                        {
                            SetInteractable(true);
                            if (!delete) return;

                            // After a delete the list is rebuilt, the parent UI refreshed, and the
                            // panel closed when no save files remain.
                            SaveSystem.DeleteSave(SelectedSave);
                            UpdateLoadButtons();
                            _parentUi.RefreshUi();
                            if(SaveSystem.GetSaveFileCount() <= 0)
                            {
                                Show(false);
                            }
                        });
                }
            }
            // Runs on every call, even when hidden, so both buttons follow whether a save is
            // selected.
            DeleteButton.interactable = SelectedSave != null;
            LoadButton.interactable = SelectedSave != null;
        }
    }
}
