#if USE_JNI
using System;
using System.Runtime.InteropServices;
using IxriNix.NativeCore;

namespace IxriNix.NativeCore
{
	public static partial class DiskSpaceRequireHandler
	{
		static Func<int, IntPtr, int> Func_RequireDiskSpace;

		static Func<string, long>Func_GetDiskFreeSpace;
		static Func<string>Func_GetRemovableDiskPath;

		static bool IsValid_GetDiskFreeSpace = true;
		static bool IsValid_GetRemovableDiskPath = true;

		static DiskSpaceRequireHandler()
		{
			Common.ULogFile.sharedInstance.Log("DiskSpaceRequireHandler Setup.");

			Func_GetDiskFreeSpace = GetDiskFreeSpace;
			Func_GetRemovableDiskPath = GetRemovableDiskPath;

			try
			{
				if(DLLAPI.IxriNix_SetupRequireDiskSpaceHook(_RequireDiskSpaceHook) == 1){
					Common.ULogFile.sharedInstance.Log("DiskSpaceRequireHandler Setup Ok.");
				}
			}
			catch(Exception e){
				Common.ULogFile.sharedInstance.Log("DiskSpaceRequireHandler Setup failed: {0}", e);
			}
		}

		#if !(UNITY_WP8 || NETFX_CORE)
		[AOT.MonoPInvokeCallback(typeof(DLLAPI.RequireDiskSpaceHook))]
		#endif
		static int _RequireDiskSpaceHook(int size, IntPtr context)
		{
			if(Func_RequireDiskSpace == null)
			{
				return 1;
			}
			
			try{
				return Func_RequireDiskSpace(size, context);
			}
			catch(Exception e)
			{
				Common.ULogFile.sharedInstance.LogError("{0}\n{1}", context, e);
				return 0;
			}
		}
		
		static string GetRemovableDiskPath()
		{
			if(IsValid_GetRemovableDiskPath == true)
			{
				try{
					var ret = DLLAPI.IxriNix_GetRemovableDiskPath();
					if(ret != IntPtr.Zero){
						return Marshal.PtrToStringAnsi(ret);
					}
				}
				catch(Exception e){
					IsValid_GetRemovableDiskPath = false;
					Common.ULogFile.sharedInstance.LogException(e);
				}
			}
			return string.Empty;
		}
		
		public static void RegisterRequireDiskSpaceHook(Func<int, IntPtr, int> f)
		{
			if(Func_RequireDiskSpace != null)
			{
				foreach(var it in Func_RequireDiskSpace.GetInvocationList())
				{
					if(it as Delegate == f as Delegate)
					{
						return;
					}
				}
			}
			Common.ULogFile.sharedInstance.Log("RegisterRequireDiskSpaceHook {0}", f);
			Func_RequireDiskSpace += f;
		}
		
		public static void UnregisterRequireDiskSpaceHook(Func<int, IntPtr, int> f)
		{
			Common.ULogFile.sharedInstance.Log("UnregisterRequireDiskSpaceHook {0}", f);
			Func_RequireDiskSpace -= f;
		}


		public static object[] GetInterfaces()
		{
			return new object[]{
				Func_GetDiskFreeSpace,
				Func_GetRemovableDiskPath
			};
		}
	}
}
#endif
