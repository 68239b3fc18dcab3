/*
 * Wraps native allocation, freeing, debug break, deliberate crash and file hashing as delegates,
 * which GetInterfaces returns in that fixed order.
 */
using System;

namespace IxriNix.NativeCore
{
	public static class NativeCommon 
	{
		static NativeCommon()
		{
			Common.ULogFile.sharedInstance.Log("NativeCommon Setup.");
		}

		public static object[] GetInterfaces()
		{
			return new object[] {
				(Func<int, IntPtr>)DLLAPI.IxriNix_Malloc,
				(Action<IntPtr>)((ptr)=>{DLLAPI.IxriNix_Free(ptr);}),
				(Action)(()=>{DLLAPI.IxriNix_DebugBreak();}),
				(Action)(()=>{DLLAPI.IxriNix_CrashMe();}),
				(Func<string, string>)DLLAPI.IxriNix_MD5File
			};
		}
	}
}
