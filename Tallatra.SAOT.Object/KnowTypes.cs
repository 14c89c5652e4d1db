/*
 * Process-wide registry of extra types that IStandardService's ServiceKnownType attribute reads
 * through GetKnownTypes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Tallatra.SAOT.Object
{
    public static class KnowTypes
    {
        private static List<Type> MyKnownTypes = new List<Type>();

        /// <summary>
        /// Duplicates are not filtered, so adding the same type twice stores it twice.
        /// </summary>
        public static void AddKnownType(Type type)
        {
            KnowTypes.MyKnownTypes.Add(type);
        }

        /// <summary>
        /// Returns an array copy and ignores the provider argument, so every contract gets the same
        /// list.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes(ICustomAttributeProvider provider)
        {
            return KnowTypes.MyKnownTypes.ToArray();
        }
    }
}
