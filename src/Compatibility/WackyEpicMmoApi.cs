/*
 * Binds by reflection to the public static EpicMMOSystem_API type so player level and attributes
 * can be read without a compile-time reference. Initialize must succeed before any getter returns
 * real values; GetLevel is required, while a missing GetAttribute only disables attribute reads.
 * Every getter logs failures and returns 0 instead of throwing.
 */
using System;
using System.Linq;
using System.Reflection;

namespace ElteVik.Compatibility
{
    public static class WackyEpicMmoApi
    {
        private const string AssemblyName = "EpicMMOSystem";

        private static MethodInfo _getLevelMethod;
        private static MethodInfo _getAttributeMethod;
        private static Type _attributeEnumType;

        public static bool IsReady { get; private set; }

        public static bool Initialize()
        {
            try
            {
                // Assembly-qualified name, so this resolves only when the EpicMMOSystem assembly
                // is loaded; otherwise GetType returns null.
                Type api = Type.GetType("API.EpicMMOSystem_API, " + AssemblyName);
                if (api == null)
                {
                    ElteVikPlugin.Log.LogError("API.EpicMMOSystem_API was not found.");
                    return false;
                }

                _getLevelMethod = api.GetMethod(
                    "GetLevel",
                    BindingFlags.Public | BindingFlags.Static,
                    null,
                    Type.EmptyTypes,
                    null);

                // Picked by name and a single parameter rather than an exact signature, since the
                // parameter's enum type lives in the other assembly and is read from the method
                // itself.
                _getAttributeMethod = api.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(method =>
                        method.Name == "GetAttribute"
                        && method.GetParameters().Length == 1);

                _attributeEnumType = _getAttributeMethod?.GetParameters()[0].ParameterType;

                if (_getLevelMethod == null)
                {
                    ElteVikPlugin.Log.LogError("EpicMMOSystem_API.GetLevel() was not found.");
                    return false;
                }

                if (_getAttributeMethod == null || _attributeEnumType == null || !_attributeEnumType.IsEnum)
                {
                    ElteVikPlugin.Log.LogWarning(
                        "EpicMMOSystem_API.GetAttribute(enum) was not found. Level progression will work, attribute-based combat bonuses will be disabled.");
                }

                // Set even when GetAttribute is missing, because level reads still work.
                IsReady = true;
                return true;
            }
            catch (Exception ex)
            {
                ElteVikPlugin.Log.LogError($"Wacky API initialization failed: {ex}");
                return false;
            }
        }

        public static int GetLevel()
        {
            if (!IsReady || _getLevelMethod == null)
                return 0;

            try
            {
                object value = _getLevelMethod.Invoke(null, null);
                // Convert.ToInt32 accepts any boxed numeric return type, and a null return becomes
                // 0.
                return Convert.ToInt32(value);
            }
            catch (Exception ex)
            {
                ElteVikPlugin.Log.LogWarning("Wacky GetLevel failed: " + ex.Message);
                return 0;
            }
        }

        public static int GetAttribute(MmoAttribute attribute)
        {
            if (!IsReady || _getAttributeMethod == null || _attributeEnumType == null)
                return 0;

            try
            {
                // Maps the local enum to the remote one by member name, ignoring case; a name with
                // no counterpart throws and yields 0 below.
                object argument = Enum.Parse(_attributeEnumType, attribute.ToString(), true);
                object value = _getAttributeMethod.Invoke(null, new[] { argument });
                return Convert.ToInt32(value);
            }
            catch (Exception ex)
            {
                ElteVikPlugin.Log.LogWarning(
                    $"Wacky GetAttribute({attribute}) failed: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Each property read performs a fresh reflected invoke, with no caching.
        /// </summary>
        public static int Strength => GetAttribute(MmoAttribute.Strength);
        public static int Agility => GetAttribute(MmoAttribute.Agility);
        public static int Intellect => GetAttribute(MmoAttribute.Intellect);
    }
}
