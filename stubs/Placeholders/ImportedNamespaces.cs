// Placeholders for namespaces that the game imports but whose symbols it never uses (FMOD for Unity, Unity.Mathematics,
// Steamworks.NET, Facepunch.Steamworks, Shapes, A* Pathfinding, ScriptableObjectDropdown, JetBrains.Annotations,
// Unity.IL2CPP.CompilerServices): one empty type each, so that the `using` directives compile.
namespace FMODUnity { public static class NamespacePlaceholder { } }
namespace Unity.Mathematics { public static class NamespacePlaceholder { } }
namespace Steamworks { public static class NamespacePlaceholder { } }
namespace Facepunch.Steamworks { public static class NamespacePlaceholder { } }
namespace Shapes { public static class NamespacePlaceholder { } }
namespace Pathfinding { public static class NamespacePlaceholder { } }
namespace ScriptableObjectDropdown { public static class NamespacePlaceholder { } }
namespace JetBrains.Annotations { public static class NamespacePlaceholder { } }
namespace Unity.IL2CPP.CompilerServices { public static class NamespacePlaceholder { } }
