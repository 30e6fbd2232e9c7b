namespace LEGO.ModelSDK
{
    using DBILib = LEGO.DBILib;

    /// <summary>
    /// Ordering helper for surface descriptions.
    /// </summary>
    public static class SurfaceDescriptionExtension
    {
        /// <summary>
        /// Compares the <paramref name="surface1"/> color id with the <paramref name="surface2"/> color id. If the left value is less than the
        /// right value the return will be -1, if the left value is greater then the right value the return value will be 1
        /// and if they are equal then the return value will be 0.
        /// </summary>
        public static int CompareTo(this DBILib.SurfaceDescription surface1, DBILib.SurfaceDescription surface2)
        {
            // Only ColorId is compared. Two surfaces with the same color id compare equal even if
            // their other fields differ.
            if (surface1.ColorId == surface2.ColorId)
                return 0;

            // The result is always -1, 0 or 1, never the size of the difference.
            if (surface1.ColorId > surface2.ColorId)
                return 1;

            return -1;
        }
    }
}
