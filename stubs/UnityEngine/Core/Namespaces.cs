// Stand-in for UnityEngine namespaces that the project imports but takes nothing from (UnityEngine.Assertions, UnityEngine.SocialPlatforms).
namespace UnityEngine.Assertions
{
    internal static class AssertionsNamespace
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class SocialPlatformsNamespace
    {
    }
}
