// Stand-in for UnityEngine.InputSystem.InputControl and the control kinds (Unity Input System): named controls of a device,
// holding the state the host feeds in (see InputHost).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal readonly List<InputControl> Children = new List<InputControl>();

        public string name { get; private set; }
        public string displayName { get; private set; }
        public InputControl parent { get; private set; }
        public InputDevice device { get; internal set; }

        public string path => parent == null ? "/" + name : parent.path + "/" + name;

        public ReadOnlyArray<InputControl> children => new ReadOnlyArray<InputControl>(Children);

        public ReadOnlyArray<InputControl> allControls
        {
            get
            {
                List<InputControl> all = new List<InputControl>();
                CollectControls(all);
                return new ReadOnlyArray<InputControl>(all);
            }
        }

        internal virtual bool IsActuated => false;
        internal virtual bool ChangedThisFrame => false;

        internal T Add<T>(T control, string controlName, string controlDisplayName = null) where T : InputControl
        {
            control.name = controlName;
            control.displayName = controlDisplayName ?? controlName;
            control.parent = this;
            Children.Add(control);
            return control;
        }

        internal void SetName(string controlName)
        {
            name = controlName;
            displayName = controlName;
        }

        internal void AssignDevice(InputDevice owner)
        {
            device = owner;
            foreach (InputControl child in Children)
            {
                child.AssignDevice(owner);
            }
        }

        internal InputControl FindChild(string childName)
        {
            foreach (InputControl child in Children)
            {
                if (string.Equals(child.name, childName, StringComparison.OrdinalIgnoreCase))
                {
                    return child;
                }
            }
            return null;
        }

        internal virtual void EndFrame()
        {
            foreach (InputControl child in Children)
            {
                child.EndFrame();
            }
        }

        private void CollectControls(List<InputControl> all)
        {
            foreach (InputControl child in Children)
            {
                all.Add(child);
                child.CollectControls(all);
            }
        }

        public override string ToString()
        {
            return path;
        }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float Value;
        internal bool Changed;

        public override float ReadValue()
        {
            return Value;
        }

        internal override bool IsActuated => Value != 0f;
        internal override bool ChangedThisFrame => Changed;

        internal void Set(float value)
        {
            Changed |= value != Value;
            Value = value;
        }

        internal override void EndFrame()
        {
            Changed = false;
            base.EndFrame();
        }
    }

    public class ButtonControl : AxisControl
    {
        internal bool Pressed;
        internal bool Down;
        internal bool Up;
        private bool _tap;

        public bool isPressed => Pressed;
        public bool wasPressedThisFrame => Down;
        public bool wasReleasedThisFrame => Up;

        /// <summary>
        /// A button reads only 1 or 0 here, from its pressed flag. In Unity, ButtonControl returns
        /// its analog value, such as a partly pulled trigger, and derives pressed from a press
        /// point.
        /// </summary>
        public override float ReadValue()
        {
            return Pressed ? 1f : 0f;
        }

        internal override bool IsActuated => Pressed;
        internal override bool ChangedThisFrame => Down;

        internal void Press(bool tap)
        {
            if (!Pressed)
            {
                Down = true;
                device?.MarkUpdated();
            }
            Pressed = true;
            _tap = tap;
        }

        internal void Release()
        {
            if (Pressed)
            {
                Up = true;
                device?.MarkUpdated();
            }
            Pressed = false;
            _tap = false;
        }

        internal override void EndFrame()
        {
            Up = false;
            if (Down)
            {
                Down = false;
                if (_tap)
                {
                    Release();
                }
            }
            base.EndFrame();
        }
    }

    /// <summary>
    /// The body is empty here. Unity's KeyControl also exposes the key it stands for and its scan
    /// code.
    /// </summary>
    public class KeyControl : ButtonControl
    {
    }

    public class AnyKeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; }
        public AxisControl y { get; }

        public Vector2Control()
        {
            x = Add(new AxisControl(), "x");
            y = Add(new AxisControl(), "y");
        }

        public override Vector2 ReadValue()
        {
            return new Vector2(x.Value, y.Value);
        }

        internal override bool IsActuated => x.Value != 0f || y.Value != 0f;
        internal override bool ChangedThisFrame => x.Changed || y.Changed;

        internal virtual void Set(Vector2 value)
        {
            x.Set(value.x);
            y.Set(value.y);
            device?.MarkUpdated();
        }
    }

    // The gamepad's d-pad: a stick whose four directions are also buttons (dpad/left...), held while it points that way.
    public class DpadControl : Vector2Control
    {
        private readonly ButtonControl[] _directions;

        public DpadControl()
        {
            _directions = new[] { Add(new ButtonControl(), "up"), Add(new ButtonControl(), "down"), Add(new ButtonControl(), "left"), Add(new ButtonControl(), "right") };
        }

        internal override void Set(Vector2 value)
        {
            base.Set(value);
            float[] amounts = { value.y, -value.y, -value.x, value.x };
            for (int i = 0; i < _directions.Length; i++)
            {
                if (amounts[i] >= 0.5f)
                {
                    _directions[i].Press(false);
                }
                else
                {
                    _directions[i].Release();
                }
            }
        }
    }
}
