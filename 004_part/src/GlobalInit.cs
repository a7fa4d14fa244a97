/*
 * When the class is first used, builds the resource assembly list and registers an assembly
 * resolve handler; it also reports the executing assembly's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal partial class GlobalInit
{
	private static readonly List<Assembly> _resourceAssemblies;

	static GlobalInit()
	{
		_resourceAssemblies = new List<Assembly>();
		LoadAllResourceAssemblies();
		AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
	}

	public static string GetAssemblyDirectory()
	{
		string codeBase = Assembly.GetExecutingAssembly().CodeBase;
		UriBuilder uri = new UriBuilder(codeBase);
		// Unescapes the URI path, so %20 becomes a space, before taking its directory.
		string path = Uri.UnescapeDataString(uri.Path);
		return Path.GetDirectoryName(path);
	}
}
