using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PlugIn.Interfaces
{
    /// <summary>
    /// Finds the plug-in devices in a folder of assemblies or in one assembly.
    /// </summary>
    public static class PluginLoader
    {
        /// <summary>
        /// Loads every .dll of the folder (or the one given) and creates one instance of each
        /// public, non-abstract IDevice class that has a public parameterless constructor.
        /// Files that are no .NET assembly or fail to load are passed over.
        /// </summary>
        public static ICollection<IDevice> LoadPlugins(string folderOrDll)
        {
            string[] files = File.Exists(folderOrDll)
                ? new[] { folderOrDll }
                : Directory.GetFiles(folderOrDll, "*.dll");

            var devices = new List<IDevice>();
            foreach (string file in files)
            {
                Assembly assembly = LoadAssembly(file);
                if (assembly == null)
                    continue;

                foreach (Type type in GetLoadableTypes(assembly))
                {
                    if (type.IsPublic && type.IsClass && !type.IsAbstract && typeof(IDevice).IsAssignableFrom(type)
                        && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        devices.Add((IDevice)Activator.CreateInstance(type));
                    }
                }
            }
            return devices;
        }

        /// <summary>
        /// An assembly that is already loaded (PlugIn.dll itself, say) is taken as loaded, so its
        /// types stay the ones the host knows.
        /// </summary>
        private static Assembly LoadAssembly(string file)
        {
            try
            {
                AssemblyName name = AssemblyName.GetAssemblyName(file);
                Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == name.FullName);
                return loaded ?? Assembly.LoadFrom(file);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
