/*
 * Picks a uniformly random named value of enum T from one shared generator.
 */
using System;

namespace LEGO.ModelSDK
{
    public static class EnumExtensions
    {
        private static readonly Random RNG = new Random();
        public static T RandomEnum<T>()
        {
            var type = typeof(T);
            var values = Enum.GetValues(type);

            // System.Random is not thread-safe, so calls are serialized on the shared instance.
            lock (RNG)
            {
                return (T)Convert.ChangeType(values.GetValue(RNG.Next(values.Length)), type);
            }
        }
    }
}
