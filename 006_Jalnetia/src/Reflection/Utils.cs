namespace Jalnetia.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// Various utility methods related to reflection
    /// </summary>
    public sealed class Utils
    {
        private Utils()
        { }

        /// <summary>
        /// Convert from one type to another, assuming it's possible to do so
        /// </summary>
        public static object Convert(object value, System.Type type)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException("value");
            }
            if (type == null)
            {
                throw new System.ArgumentNullException("type");
            }

            System.Type sourceType = value.GetType();
            System.Type destinationType = type;

            TypeConverter sourceConverter = System.ComponentModel.TypeDescriptor.GetConverter(sourceType);
            TypeConverter destinationConverter = System.ComponentModel.TypeDescriptor.GetConverter(destinationType);

            // pass the target type to the destination converter if necessary - this is so that we can
            // convert non-specific types e.g. an empty list - into types e.g. string[]
            if (typeof(IGenericTypeConverter).IsAssignableFrom(destinationConverter.GetType()))
            {
                ((IGenericTypeConverter)destinationConverter).GenericType = type;
            }
            
            if (sourceConverter.CanConvertTo(destinationType) || destinationConverter.CanConvertFrom(sourceType))
            {
                // special case for string
                if (sourceType == typeof(string))
                {
                    return destinationConverter.ConvertFromInvariantString((string)value);
                }
                else if (destinationType == typeof(string))
                {
                    return sourceConverter.ConvertToInvariantString(value);
                }

                if (sourceConverter.CanConvertTo(destinationType))
                {
                    return sourceConverter.ConvertTo(value, type);
                }
                else if (destinationConverter.CanConvertFrom(sourceType))
                {
                    return destinationConverter.ConvertFrom(value);
                }
            }
            
            throw new NotSupportedException(string.Format("Unable to convert from: {0} to: {1}.", sourceType.FullName, destinationType.FullName));
        }

        /// <summary>
        /// Register a converter type for the given target type, i.e. use the given converter 
        /// to convert targetType to or from another type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TC"></typeparam>
        public static void RegisterTypeConverter<T, TC>() where TC : TypeConverter
        {
            Attribute[] attrs = new Attribute[] { new TypeConverterAttribute(typeof(TC)) };
            // This adds the attribute at run time for every TypeDescriptor lookup on T in this
            // AppDomain; the type's own declared attributes are not changed.
            TypeDescriptor.AddAttributes(typeof(T), (Attribute[])attrs);
        }

        public static string GetLoadedAssemblies()
        {
            StringBuilder sb = new StringBuilder("");
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly asm in asms)
            {
                sb.AppendLine(asm.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Example: "Foo" with namespaces {"A", "B.C"} gives "Foo", "A.Foo", "B.C.Foo".
        /// </summary>
        public static List<string> BuildFullTypeNameCombinations(string typename, IEnumerable<string> namespaces)
        {
            List<string> combinations = new List<string>();

            combinations.Add(typename);

            foreach (string ns in namespaces)
            {
                combinations.Add(ns + "." + typename);
            }

            return combinations;
        }

        /// <summary>
        /// Get the assembly display name of the specified assembly, without loading the assebmly into
        /// our app domain. This allows it be loaded later on with a different set of permission, 
        /// directories, etc. By design, we want to be able to load assemblies multiple times with
        /// different settings without restarting the runtime.
        /// </summary>
        /// <param name="assemblyFilePath"></param>
        /// <returns></returns>
        public static string GetAssemblyDisplayNameWithoutLoadingAssembly(string assemblyFilePath)
        {
            // setup the domain
            AppDomain appDomain = AppDomain.CreateDomain("Tmp", new System.Security.Policy.Evidence(AppDomain.CurrentDomain.Evidence));
            // note GetAssemblyDisplayNameHelper is a class defined below and is NOT a standard .NET class. 
            // It defines a "helper type" that knows how to create and use assemblies within the other app-domain
            // Also note that we're using CreateInstanceFromAndUnwrap, which allows us to create and use an assembly 
            // *without* shadow copying (as CreateInstanceAndUnwrap would do) 
            GetAssemblyDisplayNameHelper helper =
              (GetAssemblyDisplayNameHelper)appDomain.CreateInstanceFromAndUnwrap(
                                              Assembly.GetAssembly(typeof(GetAssemblyDisplayNameHelper)).CodeBase,
                                              "Jalnetia.Reflection.GetAssemblyDisplayNameHelper");

            // Get the display name of the referenced assembly and unload the 2ndary app-domain
            string displayName = helper.GetAssemblyDisplayName(assemblyFilePath);
            AppDomain.Unload(appDomain);
            return displayName;
        }
    }

    /// <summary>
    /// This type derives from MarshalByRefObject and is loaded into our 2ndary AppDomain.
    /// It is then used to load the referenced assembly and return its display name
    /// back to the caller. When the AppDomain is unloaded, so is the assembly loaded 
    /// in the other AppDomain.
    /// Since the .CodeBase is used, the assembly is not shadow-copied (i.e. assembly
    /// must stay at its current location while it is loaded).
    /// </summary>
    class GetAssemblyDisplayNameHelper : MarshalByRefObject
    {
        public string GetAssemblyDisplayName(string assemblyFilePath)
        {
            // Load the requested assembly into this 2ndary AppDomain and build its display name
            Assembly assembly = Assembly.LoadFrom(assemblyFilePath);
            string displayName = assembly.FullName;

            // Return the assembly's display to the caller in the 1ary AppDomain; 
            // this works due to remoting (MarshalByRefObject)
            return displayName;
        }
    }

}
