/*
 * Loads every embedded .dll resource into memory and hands those assemblies, or else a file beside
 * this library, to the runtime when it raises an assembly-resolve event. LoadAllResourceAssemblies
 * fills _resourceAssemblies, and OnAssemblyResolve reads from that list.
 */
using System;
using System.IO;
using System.Reflection;

internal partial class GlobalInit
{
	private static void LoadAllResourceAssemblies()
	{
		Assembly assembly = Assembly.GetExecutingAssembly();
		foreach (string resourceName in assembly.GetManifestResourceNames())
		{
			if (!resourceName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}
			using (Stream stream = assembly.GetManifestResourceStream(resourceName))
			using (MemoryStream memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				_resourceAssemblies.Add(Assembly.Load(memory.ToArray()));
			}
		}
	}

	// Embedded assemblies first, then <simple name>.dll in this library's own folder.
	private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
	{
		foreach (Assembly assembly in _resourceAssemblies)
		{
			// The full name must match exactly, so a request for another version skips the
			// embedded copy and falls through to the folder.
			if (assembly.FullName == args.Name)
			{
				return assembly;
			}
		}
		string path = Path.Combine(GetAssemblyDirectory(), new AssemblyName(args.Name).Name + ".dll");
		// Null tells the runtime that no assembly was found.
		return File.Exists(path) ? Assembly.LoadFrom(path) : null;
	}
}
