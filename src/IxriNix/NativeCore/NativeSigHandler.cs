#if USE_JNI
using System;
using System.Threading;
using System.Runtime.InteropServices;



namespace IxriNix.NativeCore
{
	public static class NativeSigHandler
	{
		static NativeSigHandler()
		{
			Common.ULogFile.sharedInstance.Log("NativeSigHandler Setup.");
			try
			{
				DLLAPI.SigHandle_SetupHook(_SigHandleHook);
			}
			catch(Exception e){
				Common.ULogFile.sharedInstance.Log("NativeSigHandler Setup failed: {0}", e);
			}
		}

		#if !(UNITY_WP8 || NETFX_CORE)
		[AOT.MonoPInvokeCallback(typeof(DLLAPI.SigHandleHook))]
		#endif
		static int _SigHandleHook(int code)
		{
			Common.ULogFile.sharedInstance.Log("Native SIGSEGV: {0}", code);
			Thread.Sleep(2000); // wait for log saving.
			throw new ExternalException("Native SIGSEGV raised.", code);
		}

		public static object[] GetInterfaces()
		{
			return new object[]{
				#if !(UNITY_WP8 || NETFX_CORE)
				(Func<int>)(()=>{return DLLAPI.SigHandle_BeginPCall();}),
				#endif
				(Func<int>)(()=>{DLLAPI.SigHandle_EndPCall(); return 0;})
			};
		}
	}
}
#endif
