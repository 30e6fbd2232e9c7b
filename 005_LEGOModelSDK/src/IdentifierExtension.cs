using System;

namespace LEGO.ModelSDK
{
    using DBILib = LEGO.DBILib;

    /// <summary>
    /// Ordering helpers for database identifiers.
    /// </summary>
    public static class IdentifierExtension
    {
        /// <summary>
        /// Compares the <paramref name="a"/> Identifier with the <paramref name="b"/> Identifier, first by id and then by revision.
        /// A negative value means the left value is less than the right value, a positive value means it is greater
        /// and 0 means they are equal.
        /// </summary>
        public static int CompareTo(this DBILib.Identifier a, DBILib.Identifier b)
        {
            // The id decides the order. For example, id 5 at revision 9 sorts before id 6 at
            // revision 1.
            var result = a.Id.CompareTo(b.Id);
            if (result != 0)
            {
                return result;
            }
            // The revision is compared only when the ids are equal.
            return a.Revision.CompareTo(b.Revision);
        }
    }
}
