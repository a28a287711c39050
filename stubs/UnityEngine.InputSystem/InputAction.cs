// Stand-in for UnityEngine.InputSystem.InputAction (Unity Input System): a polled action whose state comes from the
// controls its bindings point at, or from the host triggering it (see InputHost).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public class InputAction
    {
        internal readonly List<InputBinding> Bindings = new List<InputBinding>();
        private readonly ButtonControl _forced = new ButtonControl();
        private Vector2 _forcedValue;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
        }

        public string name { get; }
        public string id { get; internal set; }
        public InputActionType type { get; }
        public string expectedControlType { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(Bindings);

        public InputActionPhase phase
        {
            get
            {
                if (!enabled)
                {
                    return InputActionPhase.Disabled;
                }
                Sample sample = Read();
                // While the action is held, the phase here reads Started and never Performed. In
                // Unity, a button action with no interactions reads Performed while it is held.
                if (sample.Pressed)
                {
                    return InputActionPhase.Started;
                }
                return sample.Up ? InputActionPhase.Canceled : InputActionPhase.Waiting;
            }
        }

        public bool triggered => WasPerformedThisFrame();

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        public bool IsPressed()
        {
            return enabled && Read().Pressed;
        }

        public bool WasPressedThisFrame()
        {
            return enabled && Read().Down;
        }

        public bool WasReleasedThisFrame()
        {
            return enabled && Read().Up;
        }

        public bool WasPerformedThisFrame()
        {
            if (!enabled)
            {
                return false;
            }
            Sample sample = Read();
            return sample.Down || (type != InputActionType.Button && sample.Changed && sample.Value != Vector2.zero);
        }

        /// <summary>
        /// Value types other than Vector2 and float give default here. A float read from a two-axis
        /// value takes x, or y when x is zero. Unity throws when the requested type does not match
        /// the value type of the bound controls.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 value = enabled ? Read().Value : Vector2.zero;
            if (typeof(TValue) == typeof(Vector2))
            {
                return (TValue)(object)value;
            }
            if (typeof(TValue) == typeof(float))
            {
                return (TValue)(object)(value.x != 0f ? value.x : value.y);
            }
            return default;
        }

        public override string ToString()
        {
            return actionMap == null ? name : actionMap.name + "/" + name;
        }

        internal void Trigger(Vector2 value)
        {
            _forcedValue = value;
            _forced.Press(true);
        }

        internal void EndFrame()
        {
            _forced.EndFrame();
        }

        private struct Sample
        {
            public bool Pressed;
            public bool Down;
            public bool Up;
            public bool Changed;
            public Vector2 Value;

            public void Add(Sample other)
            {
                Pressed |= other.Pressed;
                Down |= other.Down;
                Up |= other.Up;
                Changed |= other.Changed;
                if (other.Value.sqrMagnitude > Value.sqrMagnitude)
                {
                    Value = other.Value;
                }
            }
        }

        private Sample Read()
        {
            Sample result = new Sample
            {
                Pressed = _forced.isPressed,
                Down = _forced.wasPressedThisFrame,
                Up = _forced.wasReleasedThisFrame,
                Changed = _forced.wasPressedThisFrame,
                Value = _forced.isPressed ? _forcedValue : Vector2.zero
            };
            for (int i = 0; i < Bindings.Count; i++)
            {
                InputBinding binding = Bindings[i];
                if (binding.isComposite)
                {
                    Dictionary<string, Sample> parts = new Dictionary<string, Sample>(StringComparer.OrdinalIgnoreCase);
                    while (i + 1 < Bindings.Count && Bindings[i + 1].isPartOfComposite)
                    {
                        i++;
                        Sample part = ReadPath(Bindings[i].effectivePath);
                        if (parts.TryGetValue(Bindings[i].name ?? "", out Sample existing))
                        {
                            part.Add(existing);
                        }
                        parts[Bindings[i].name ?? ""] = part;
                    }
                    result.Add(ReadComposite(binding.path, parts));
                }
                else if (!binding.isPartOfComposite)
                {
                    // Neither processors nor interactions on a binding are applied anywhere in
                    // this stub. Unity runs them on each binding's value and phase.
                    result.Add(ReadPath(binding.effectivePath));
                }
            }
            result.Up &= !result.Pressed;
            return result;
        }

        private static Sample ReadPath(string path)
        {
            Sample sample = new Sample();
            foreach (InputControl control in InputControlPath.Resolve(path))
            {
                Sample one = new Sample { Changed = control.ChangedThisFrame };
                if (control is ButtonControl button)
                {
                    one.Pressed = button.isPressed;
                    one.Down = button.wasPressedThisFrame;
                    one.Up = button.wasReleasedThisFrame;
                    one.Value = new Vector2(button.ReadValue(), 0f);
                }
                else if (control is AxisControl axis)
                {
                    one.Value = new Vector2(axis.ReadValue(), 0f);
                    one.Pressed = Math.Abs(one.Value.x) >= 0.5f;
                }
                else if (control is Vector2Control vector)
                {
                    one.Value = vector.ReadValue();
                    one.Pressed = one.Value.magnitude >= 0.5f;
                }
                sample.Add(one);
            }
            return sample;
        }

        private static Sample ReadComposite(string composite, Dictionary<string, Sample> parts)
        {
            Sample Part(string partName)
            {
                return parts.TryGetValue(partName, out Sample part) ? part : new Sample();
            }

            Sample result = new Sample();
            string kind = (composite ?? "").Split('(')[0];
            if (kind.Equals("ButtonWithOneModifier", StringComparison.OrdinalIgnoreCase) || kind.Equals("OneModifier", StringComparison.OrdinalIgnoreCase)
                || kind.Equals("ButtonWithTwoModifiers", StringComparison.OrdinalIgnoreCase) || kind.Equals("TwoModifiers", StringComparison.OrdinalIgnoreCase))
            {
                Sample button = parts.ContainsKey("button") ? Part("button") : Part("binding");
                bool modifiers = true;
                bool modifierDown = false;
                foreach (KeyValuePair<string, Sample> part in parts)
                {
                    if (part.Key.StartsWith("modifier", StringComparison.OrdinalIgnoreCase))
                    {
                        modifiers &= part.Value.Pressed;
                        modifierDown |= part.Value.Down;
                    }
                }
                result.Pressed = modifiers && button.Pressed;
                result.Down = result.Pressed && (button.Down || modifierDown);
                result.Up = button.Up && modifiers;
                result.Changed = result.Down || result.Up;
                result.Value = new Vector2(result.Pressed ? 1f : 0f, 0f);
                return result;
            }
            foreach (Sample part in parts.Values)
            {
                result.Pressed |= part.Pressed;
                result.Down |= part.Down;
                result.Up |= part.Up;
                result.Changed |= part.Changed;
            }
            if (kind.Equals("1DAxis", StringComparison.OrdinalIgnoreCase) || kind.Equals("Axis", StringComparison.OrdinalIgnoreCase))
            {
                result.Value = new Vector2(Part("positive").Value.x - Part("negative").Value.x, 0f);
            }
            else
            {
                // Opposite directions are subtracted without normalizing here, so right plus up
                // gives (1, 1). Unity's 2DVector composite defaults to digital-normalized mode,
                // which would give about (0.707, 0.707).
                result.Value = new Vector2(Part("right").Value.x - Part("left").Value.x, Part("up").Value.x - Part("down").Value.x);
            }
            return result;
        }
    }
}
