// Stand-in for EPiServer.BaseLibrary.ClassFactory of the base library: maps an interface to the
// class that implements it, and creates instances of the mapped class.
using System;
using System.Collections.Generic;

namespace EPiServer.BaseLibrary
{
    public static class ClassFactory
    {
        private static readonly Dictionary<Type, Type> s_classes = new Dictionary<Type, Type>();

        public static bool IsRegistered(Type baseType)
        {
            lock (s_classes)
            {
                return s_classes.ContainsKey(baseType);
            }
        }

        /// <summary>Maps baseType to concreteType; a later registration replaces an earlier one.</summary>
        public static void RegisterClass(Type baseType, Type concreteType)
        {
            if (!baseType.IsAssignableFrom(concreteType))
                throw new ClassFactoryException(String.Concat(concreteType.FullName, " does not implement ", baseType.FullName, "."));
            lock (s_classes)
            {
                s_classes[baseType] = concreteType;
            }
        }

        /// <summary>Creates an instance of the class registered for baseType.</summary>
        public static object CreateInstance(Type baseType)
        {
            Type concreteType;
            lock (s_classes)
            {
                if (!s_classes.TryGetValue(baseType, out concreteType))
                    throw new ClassFactoryException(String.Concat("No class is registered for ", baseType.FullName, "."));
            }
            return Activator.CreateInstance(concreteType);
        }
    }
}
