/*
 * Builds one binding row per stored keybind and settles rebinding conflicts between the rows. Init
 * removes any rows already under ParentPanel, then instantiates a row from the prefab for each
 * keybind and passes it this panel. HasCollision, ClearCollisionBinding and SetNewBinding are the
 * entry points for changing a binding, and they work across every row in _bindings. Change
 * tracking is a single flag that is set from outside through SetWasChanged. Applying and reverting
 * go straight to the keybind settings in GameSettings.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.InputSystem;


namespace Assets.Scripts.UI.Components.SettingsDisplay
{
    public class ControlSettingsPanel : SubSettingsPanel
    {
        public Transform ParentPanel;
        public BindingsContainer BindingContainerPrefab;
        public BindingPromptPanel BindingPrompt;
        public int PromptDelay;

        private bool _hasChange;

        internal List<BindingsContainer> _bindings;

        private void InitBindings()
        {
            PromptDelay = 0;
            // Rows are created in the order of the KeyBinds list and kept in _bindings in that
            // same order.
            foreach (Keybind keyBind in GameSettings.Instance.Keybinds.KeyBinds)
            {
                BindingsContainer container = Instantiate(BindingContainerPrefab, ParentPanel);
                container.Init(keyBind, this);
                _bindings.Add(container);
            }
        }

        public override void Init()
        {
            BindingPrompt.Init(this);
            _hasChange = false;

            // Removes rows left from an earlier Init so that re-initialising does not duplicate
            // them; other children of ParentPanel stay.
            foreach (Transform child in ParentPanel.transform)
            {
                if (child.GetComponent<BindingsContainer>() != null)
                {
                    Destroy(child.gameObject);
                }
            }

            // The list must exist before InitBindings adds to it.
            _bindings = new List<BindingsContainer>();
            InitBindings();
        }

        public override void UpdateUi(World world)
        {
            // The rows and the prompt refresh only while the panel is shown.
            if (!IsShown())
            {
                return;
            }

            foreach (BindingsContainer container in _bindings)
            {
                container.UpdateUI();
            }

            BindingPrompt.UpdateUI();
        }

        protected override void SetupNavigation()
        {
        }

        public override void ApplySettings()
        {
            GameSettings.Instance.ApplyKeybindSettings();
        }

        public override void RevertSettings()
        {
            GameSettings.Instance.Keybinds.LoadSettings();
        }

        public override void ResetToDefaultSettings()
        {
            // Restores each row's binding, applies the result to GameSettings, then marks the
            // panel unchanged.
            DefaultSettings();
            ApplySettings();
            SetWasChanged(false);
        }

        public void DefaultSettings()
        {
            foreach (BindingsContainer container in _bindings)
            {
                container.RevertBinding();
            }
        }

        /// <summary>
        /// Returns the first row whose binding matches newKey. For the row being edited, only the
        /// slot being replaced is skipped: rebinding the primary slot ignores that row's own
        /// primary path but still checks its secondary, and rebinding the secondary does the
        /// reverse. Every other row is checked on both slots. For example, setting Jump's primary
        /// to Space reports Jump itself when Space is already Jump's secondary.
        /// </summary>
        public bool HasCollision(InputControl newKey, BindingsContainer current, bool primary, out BindingsContainer collision)
        {
            foreach (BindingsContainer container in _bindings)
            {
                string primaryPath = container.KeyBind.PrimaryBindingPath;
                string secondaryPath = container.KeyBind.SecondaryBindingPath;

                if (current != container || !primary)
                {
                    // Empty paths are skipped so that an unbound slot never matches.
                    if (!string.IsNullOrEmpty(primaryPath) && InputControlPath.Matches(container.KeyBind.PrimaryBindingPath, newKey))
                    {
                        collision = container;
                        return true;
                    }
                }

                if ((current != container || primary) && !string.IsNullOrEmpty(secondaryPath) && InputControlPath.Matches(container.KeyBind.SecondaryBindingPath, newKey))
                {
                    collision = container;
                    return true;
                }
            }

            collision = null;
            return false;
        }

        /// <summary>
        /// Compares each stored path with key as exact text and clears every slot of collision that
        /// equals it, so both slots are cleared when both hold key.
        /// </summary>
        public void ClearCollisionBinding(BindingsContainer collision, string key)
        {
            string primary = collision.KeyBind.PrimaryBindingPath;
            if (!string.IsNullOrEmpty(primary) && primary == key)
            {
                collision.ResetBinding(true);
            }

            string secondary = collision.KeyBind.SecondaryBindingPath;
            if (!string.IsNullOrEmpty(secondary) && secondary == key)
            {
                collision.ResetBinding(false);
            }
        }

        public void SetNewBinding(BindingsContainer container, bool primary, string key)
        {
            container.SetBinding(primary, key);
        }

        private string GetKey(string primaryBinding)
        {
            int index = primaryBinding.IndexOf("/", System.StringComparison.Ordinal);
            return primaryBinding.Substring(index + 1);
        }

        public override bool WasChanged()
        {
            return _hasChange;
        }

        public void SetWasChanged(bool val)
        {
            _hasChange = val;
        }

        public override void ResetWasChanged()
        {
            _hasChange = false;
        }
    }
}
