// Stand-in for the Vectrosity line-drawing library: the project only imports its namespace.
namespace Vectrosity
{
    internal static class VectrosityNamespace
    {
    }
}
