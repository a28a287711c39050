// Stand-in for QFSW.QC.QuantumConsole (Quantum Console): the dev console. InvokeCommand parses a typed line (command name,
// then arguments; "quoted strings" allowed), finds the static method registered with [Command], converts the arguments
// (string, numbers, bool, enums, ...), invokes it and logs the result. No window: the backquote key (or Activate/Deactivate)
// only switches IsActive; a line typed by the host runs in the console's Update, as its Enter would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

namespace QFSW.QC
{
    public class QuantumConsole : MonoBehaviour
    {
        private static List<KeyValuePair<string, MethodInfo>> _commands;

        private readonly List<string> _typed = new List<string>();

        public static QuantumConsole Instance { get; private set; }

        public event Action OnActivate;
        public event Action OnDeactivate;

        public bool IsActive { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        // Host entry: a command line typed into the console; it runs in the console's next Update.
        public void Type(string commandString)
        {
            _typed.Add(commandString);
        }

        private void Update()
        {
            if (Keyboard.current["backquote"].wasPressedThisFrame)
            {
                Toggle();
            }
            string[] typed = _typed.ToArray();
            _typed.Clear();
            foreach (string commandString in typed)
            {
                InvokeCommand(commandString);
            }
        }

        public void Activate()
        {
            if (!IsActive)
            {
                IsActive = true;
                OnActivate?.Invoke();
            }
        }

        public void Deactivate()
        {
            if (IsActive)
            {
                IsActive = false;
                OnDeactivate?.Invoke();
            }
        }

        public void Toggle()
        {
            if (IsActive)
            {
                Deactivate();
            }
            else
            {
                Activate();
            }
        }

        public object InvokeCommand(string commandString)
        {
            List<string> parts = Tokenize(commandString);
            if (parts.Count == 0)
            {
                return null;
            }
            string commandName = parts[0];
            string[] arguments = parts.Skip(1).ToArray();
            List<MethodInfo> candidates = Commands()
                .Where(c => string.Equals(c.Key, commandName, StringComparison.OrdinalIgnoreCase))
                .Select(c => c.Value)
                .ToList();
            if (candidates.Count == 0)
            {
                Debug.LogError("No command found with the name '" + commandName + "'");
                return null;
            }
            foreach (MethodInfo method in candidates)
            {
                if (TryConvertArguments(method, arguments, out object[] values))
                {
                    object result;
                    try
                    {
                        // Only static methods run here, with a null target; Quantum Console can
                        // also run instance commands on MonoBehaviour objects found in the scene.
                        result = method.Invoke(null, values);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                        return null;
                    }
                    if (method.ReturnType != typeof(void))
                    {
                        Debug.Log(Format(result));
                    }
                    return result;
                }
            }
            Debug.LogError("No overload of '" + commandName + "' takes the arguments: " + string.Join(" ", arguments));
            return null;
        }

        private static List<KeyValuePair<string, MethodInfo>> Commands()
        {
            if (_commands != null)
            {
                return _commands;
            }
            _commands = new List<KeyValuePair<string, MethodInfo>>();
            string ownName = typeof(CommandAttribute).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only assemblies that can carry [Command]: this one and those referencing it.
                if (assembly.GetName().Name != ownName && !assembly.GetReferencedAssemblies().Any(a => a.Name == ownName))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    bool wholeClass = type.IsDefined(typeof(CommandAttribute), false);
                    // Only methods are collected in this stub; Quantum Console also turns fields
                    // and properties marked with [Command] into commands.
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    {
                        if (method.IsSpecialName || method.ContainsGenericParameters)
                        {
                            continue;
                        }
                        CommandAttribute[] attributes = (CommandAttribute[])method.GetCustomAttributes(typeof(CommandAttribute), false);
                        foreach (CommandAttribute attribute in attributes)
                        {
                            _commands.Add(new KeyValuePair<string, MethodInfo>(attribute.Alias ?? method.Name, method));
                        }
                        if (attributes.Length == 0 && wholeClass && method.IsPublic)
                        {
                            _commands.Add(new KeyValuePair<string, MethodInfo>(method.Name, method));
                        }
                    }
                }
            }
            return _commands;
        }

        private static bool TryConvertArguments(MethodInfo method, string[] arguments, out object[] values)
        {
            ParameterInfo[] parameters = method.GetParameters();
            values = new object[parameters.Length];
            if (arguments.Length > parameters.Length || arguments.Length < parameters.Count(p => !p.HasDefaultValue))
            {
                return false;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i >= arguments.Length)
                {
                    values[i] = parameters[i].DefaultValue;
                }
                else if (!TryConvert(arguments[i], parameters[i].ParameterType, out values[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string))
                {
                    value = text;
                }
                else if (type.IsEnum)
                {
                    if (!Enum.TryParse(type, text, true, out value) || !(Enum.IsDefined(type, value) || int.TryParse(text, out _)))
                    {
                        return false;
                    }
                }
                else if (type == typeof(bool))
                {
                    if (text == "1" || text == "0")
                    {
                        value = text == "1";
                    }
                    else
                    {
                        value = bool.Parse(text);
                    }
                }
                else if (type == typeof(char) && text.Length == 1)
                {
                    value = text[0];
                }
                else if (type.IsPrimitive || type == typeof(decimal))
                {
                    value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }
                else
                {
                    // Other parameter types, such as vectors or arrays, fail here in this stub,
                    // whereas Quantum Console ships parsers for those types.
                    return false;
                }
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return false;
            }
        }

        private static List<string> Tokenize(string line)
        {
            List<string> tokens = new List<string>();
            StringBuilder token = new StringBuilder();
            bool quoted = false;
            bool hasToken = false;
            foreach (char c in line ?? "")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    hasToken = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (hasToken)
                    {
                        tokens.Add(token.ToString());
                        token.Clear();
                        hasToken = false;
                    }
                }
                else
                {
                    token.Append(c);
                    hasToken = true;
                }
            }
            if (hasToken)
            {
                tokens.Add(token.ToString());
            }
            return tokens;
        }

        private static string Format(object result)
        {
            if (result is System.Collections.IEnumerable items && !(result is string))
            {
                return string.Join(", ", items.Cast<object>());
            }
            return result == null ? "null" : result.ToString();
        }
    }
}
