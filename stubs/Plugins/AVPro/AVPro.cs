// Stand-in for the AVPro namespace: the project only imports it.
namespace AVPro
{
    internal static class AVProNamespace
    {
    }
}
