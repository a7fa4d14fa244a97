/*
 * Keeps a process-wide table of API instances addressed by one-based integer handles, reusing
 * freed slots, alongside a shared queue of log messages. Each handle lookup first drains the
 * queued messages into the found instance's log. On domain unload or process exit, every live
 * instance is ended and the interface disconnected.
 */
using System;
using System.Collections.Generic;

internal class GlobalObjects
{
	public static List<Ediabas.ApiInternal> handles;
	public static object handleLock;
	public static Queue<string> logQueue;
	public static object logLock;

	static GlobalObjects()
	{
		handles = new List<Ediabas.ApiInternal>();
		handleLock = new object();
		logQueue = new Queue<string>();
		logLock = new object();
		AppDomain.CurrentDomain.DomainUnload += OnModuleExit;
		AppDomain.CurrentDomain.ProcessExit += OnModuleExit;
	}

	private static void OnModuleExit(object sender, EventArgs e)
	{
		OnExit();
	}

	public static int OnExit()
	{
		lock (handleLock)
		{
			for (int i = 0; i < handles.Count; i++)
			{
				if (handles[i] != null)
				{
					handles[i].apiEnd();
					handles[i] = null;
				}
			}
		}
		Ediabas.ApiInternal.InterfaceDisconnect();
		return 0;
	}

	public static int GetNewApiInstance()
	{
		lock (handleLock)
		{
			Ediabas.ApiInternal apiInstance = new Ediabas.ApiInternal();
			for (int i = 0; i < handles.Count; i++)
			{
				// Reuses the first null slot; after deleting handle 2 of 3, the next call returns
				// 2 again.
				if (handles[i] == null)
				{
					handles[i] = apiInstance;
					return i + 1;
				}
			}
			handles.Add(apiInstance);
			return handles.Count;
		}
	}

	public static void DeleteApiInstance(int handle)
	{
		lock (handleLock)
		{
			// Handles are one-based; out-of-range values, including 0, are ignored.
			int index = handle - 1;
			if (index >= 0 && index < handles.Count)
			{
				handles[index] = null;
			}
		}
	}

	public static Ediabas.ApiInternal GetApiInstance(int handle)
	{
		Ediabas.ApiInternal apiInstance = null;
		lock (handleLock)
		{
			int index = handle - 1;
			if (index >= 0 && index < handles.Count)
			{
				apiInstance = handles[index];
			}
		}
		if (apiInstance != null)
		{
			while (true)
			{
				string message = null;
				lock (logLock)
				{
					// One message is taken per pass under the lock and logged outside it; a null
					// or empty entry stops draining.
					if (logQueue.Count > 0)
					{
						message = logQueue.Dequeue();
					}
				}
				if (string.IsNullOrEmpty(message))
				{
					break;
				}
				apiInstance.logString(Ediabas.ApiInternal.ApiLogLevel.Normal, message);
			}
		}
		return apiInstance;
	}
}
