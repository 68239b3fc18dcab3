/*
 * Loads four managed assemblies at startup from files under ROOT/FileRoot/icons. Setup must run
 * before Load to choose ROOT: the persistent data copy on devices, streamingAssetsPath in the
 * editor. The static constructor fetches a byte-loading delegate by reflection. Load skips
 * assemblies already in the AppDomain and reads the rest on worker tasks. It then waits for those
 * tasks in list order and calls Assembly.Load on the calling thread, returning true only when all
 * four are present.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using System.Reflection;
using System.IO;

using Common;
using UnityThreading;

namespace Launcher
{
	public static class DLLLoader
	{
		private static string ROOT = string.Empty;

		static DLLLoader()
		{
			_SetupBinLoader();
		}

		static Func<string, string, byte[]> BinLoadFunc = null;
		private static bool _SetupBinLoader()
		{
			// The result is expected to be an object array. Its first element becomes BinLoadFunc
			// only if the array has more than one element; the while loop always breaks, so it
			// acts as an if. The return value is always false and the constructor ignores it.
			object itfs = Common.Utils.RflxStaticCall("IxriNix.NativeCore.BinaryLoader", "GetInterfaces", null, "Assembly-CSharp-firstpass");
			var itflist = itfs as object[];
			while (itflist != null && itflist.Length > 1)
			{
				var loadfunc = (itflist[0] as Func<string, string, byte[]>);
				if (loadfunc != null)
				{
					BinLoadFunc = loadfunc;
				}
				break;
			}
			return false;
		}

		public static void Setup()
		{
			ULogFile.sharedInstance.Log("LaunchGame DLLLoader setup.");
			if (UnityEngine.Application.platform != RuntimePlatform.WindowsEditor && UnityEngine.Application.platform != RuntimePlatform.OSXEditor)
			{
				ROOT = PersistentPath.persistentDataPath + "/" + "StreamingAssets";
			}
			else
			{
				ROOT = Application.streamingAssetsPath;
			}
		}

		class LoadTaskItem
		{
			public string dllPath = string.Empty;
			public string symbolsPath = string.Empty;
			public byte[] dll = null;
			public byte[] symbols = null;
			public Task task = null;
		}

		public static void Load()
		{
			bool result = _Load();
			ULogFile.sharedInstance.Log("DLLLoader.Load => {0}", result);
		}
		private static bool _Load()
		{
			int loadedCount = 0;
			// Paired by index with _AssemblyNames, so "small.tga" holds IxriNix_USPro and
			// "large.tga" holds Assembly-CSharp.
			string[] _AssemblyTGAs = new string[]{
				"middle.tga",
				"small.tga",
				"big.tga",
				"large.tga",
			};
			string[] _AssemblyNames = new string[]{
				"IxriNix_Core",
				"IxriNix_USPro",
				"IxriNix_ArcReactor",
				"Assembly-CSharp",
			};

			var iconsPath = ROOT + "/FileRoot/icons/";
			// Without the folder or the loader delegate, nothing is attempted and the result is
			// false.
			if (!Directory.Exists(iconsPath) || BinLoadFunc == null)
			{
				return false;
			}

			var load_tasks = new List<LoadTaskItem>(_AssemblyTGAs.Length);

			Assembly[] assems = AppDomain.CurrentDomain.GetAssemblies();
			for (int i = 0; i < _AssemblyTGAs.Length && i < _AssemblyNames.Length; ++i)
			{
				// Array.Find runs the lambda at once, so capturing the loop variable i is safe
				// here.
				var assem = Array.Find(assems, (_a) => {
					return _a.GetName().Name == _AssemblyNames[i];
				});
				if (assem != null)
				{
					loadedCount += 1;
					continue;
				}

				// The .tga name is tried first, then "<AssemblyName>.bytes"; if neither exists the
				// entry is logged and skipped.
				var dllAsset = iconsPath + _AssemblyTGAs[i];
				if (!File.Exists(dllAsset))
				{
					dllAsset = iconsPath + _AssemblyNames[i] + ".bytes";
					if (!File.Exists(dllAsset))
					{
						ULogFile.sharedInstance.LogError("DLLLoader {0} not found at:\n{1}", _AssemblyTGAs[i], iconsPath);
						continue;
					}
				}

				var dllSymbols = iconsPath + _AssemblyNames[i] + ".dll.mdb";
				if (!File.Exists(dllSymbols))
				{
					dllSymbols = string.Empty;
				}

				LoadTaskItem item = new LoadTaskItem();
				item.dllPath = dllAsset;
				item.symbolsPath = dllSymbols;

				// On a worker thread, .bytes files are read raw and other files go through
				// BinLoadFunc. An exception is logged and leaves item.dll null, which is reported
				// as a failed load below.
				item.task = UnityThreadHelper.TaskDistributor.Dispatch(() => {
					if (!string.IsNullOrEmpty(item.dllPath))
					{
						try
						{
							if (item.dllPath.EndsWith(".bytes"))
							{
								item.dll = File.ReadAllBytes(dllAsset);
							}
							else
							{
								item.dll = BinLoadFunc(item.dllPath, string.Empty);
							}
							if (!string.IsNullOrEmpty(item.symbolsPath))
							{
								item.symbols = File.ReadAllBytes(item.symbolsPath);
							}
						}
						catch (Exception ex)
						{
							ULogFile.sharedInstance.LogException(ex);
						}
					}
				});

				load_tasks.Add(item);
			}
			if (load_tasks != null)
			{
				for (int i = 0; i < load_tasks.Count; ++i)
				{
					var refItem = load_tasks[i];
					if (refItem.task != null)
					{
						// Waiting before reading item.dll ensures the worker has finished writing
						// it.
						refItem.task.Wait();
						refItem.task = null;
					}

					Assembly assem = null;
					if (refItem.dll != null)
					{
						assem = Assembly.Load(refItem.dll, refItem.symbols);
					}
					if (assem != null)
					{
						loadedCount += 1;
						ULogFile.sharedInstance.Log("Assembly loaded: {0}{1}", assem.FullName, refItem.symbols != null ? " (debug symbols)" : string.Empty);
					}
					else
					{
						ULogFile.sharedInstance.LogError("Load Assembly {0} failed.", refItem.dllPath);
					}
				}
			}

			// Already-present assemblies count too: two already loaded plus two loaded here gives
			// 4 and true; any skipped or failed entry gives false.
			return loadedCount == _AssemblyNames.Length;
		}
	}
}
