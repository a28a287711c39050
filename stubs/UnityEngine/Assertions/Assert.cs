// Stand-in for UnityEngine.Assertions.Assert (Unity engine): the namespace is imported, no assertion is called.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
