using System;
using System.Collections.Generic;
using System.Reflection;

namespace Jalnetia.Deployment
{
    /// <summary>
    /// Finds and creates types by name among the assemblies loaded in the domain.
    /// </summary>
    public sealed class TypeLoader
    {
        private TypeLoader()
        {
        }

        /// <summary>
        /// Finds a type by its name, tried bare and then behind each namespace of the using list
        /// in order, in every assembly loaded in the domain; null when none has it.
        /// </summary>
        public static Type FindType(string typename, IEnumerable<string> usingList)
        {
            if (typename == null)
            {
                throw new ArgumentNullException("typename");
            }

            List<string> names = Jalnetia.Reflection.Utils.BuildFullTypeNameCombinations(typename, usingList ?? new string[0]);
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (string name in names)
            {
                foreach (Assembly assembly in assemblies)
                {
                    Type type = assembly.GetType(name, false);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates an instance of the referenced type with its parameterless constructor. A type
        /// with no assembly name is looked for in the assemblies loaded in the domain.
        /// </summary>
        /// <exception cref="TypeLoadException">If the type is not found.</exception>
        public static object CreateInstance(TypeReference typeRef)
        {
            if (typeRef == null)
            {
                throw new ArgumentNullException("typeRef");
            }

            Type type;
            if (String.IsNullOrEmpty(typeRef.AssemblyName))
            {
                type = FindType(typeRef.TypeName, null);
            }
            else
            {
                type = AssemblyLoader.Instance.Load(typeRef.AssemblyName).GetType(typeRef.TypeName, false);
            }

            if (type == null)
            {
                throw new TypeLoadException("Could not find the type " + typeRef.TypeName);
            }
            return Activator.CreateInstance(type);
        }

        /// <summary>
        /// The first type of the assembly that derives from the base type and can be created;
        /// null when there is none.
        /// </summary>
        public static Type FindTypeDerivedFrom(Type baseType, Assembly assembly)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsSubclassOf(baseType) && !type.IsAbstract)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
