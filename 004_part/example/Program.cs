using System;
using System.Runtime.CompilerServices;

internal static class Program
{
	private static void Main()
	{
		// GlobalInit goes first: its resolver must be in place before Run, which names the
		// session class, is compiled.
		Console.WriteLine("library folder: " + GlobalInit.GetAssemblyDirectory());
		Run();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static void Run()
	{
		int first = GlobalObjects.GetNewApiInstance();
		int second = GlobalObjects.GetNewApiInstance();
		Console.WriteLine("opened handles " + first + " and " + second);
		lock (GlobalObjects.logLock)
		{
			GlobalObjects.logQueue.Enqueue("queued before fetching handle " + second);
		}
		GlobalObjects.GetApiInstance(second);
		GlobalObjects.DeleteApiInstance(first);
		Console.WriteLine("deleted handle " + first + ", reopened as handle " + GlobalObjects.GetNewApiInstance());
		GlobalObjects.OnExit();
		Console.WriteLine("all sessions ended");
	}
}
