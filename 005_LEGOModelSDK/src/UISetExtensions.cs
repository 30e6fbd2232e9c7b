/*
 * Exposes Toggle's non-public two-argument Set method, found once by reflection in the static
 * constructor, so callers can pass value and sendCallback to it.
 */
using System.Reflection;
using UnityEngine.UI;

namespace LEGO.ModelSDK
{
    public static class UISetExtensions
    {
        private static MethodInfo toggleSetMethod;

        static UISetExtensions()
        {
            var methods = typeof(Toggle).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);
            for (var i = 0; i < methods.Length; i++)
            {
                if (methods[i].Name == "Set" && methods[i].GetParameters().Length == 2)
                {
                    // The first matching method is kept. If none matches, the field stays null and
                    // every Set call throws.
                    toggleSetMethod = methods[i];
                    return;
                }
            }
        }

        public static void Set(this Toggle instance, bool value, bool sendCallback)
        {
            toggleSetMethod.Invoke(instance, new object[] { value, sendCallback });
        }
    }
}
