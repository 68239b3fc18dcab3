#if USE_JNI
using System;

using UnityEngine;

using IxriNix.NativeCore;

namespace IxriNix.NativeCore
{
	public static class AssetBundleUtil
	{
		private static Func_ByRef<string, string, int, IntPtr, int> _Decompressor;
		
		const int ABDEC_INVALID_C_FUNCTION = -1000;
		
		static AssetBundleUtil()
		{
			_Decompressor = _Decompress;
			Common.ULogFile.sharedInstance.Log("AssetBundleUtil.Setup, Has C bundle decoder : {0}", _Decompressor != null);
		}
		
		static int _Decompress(ref string inputFilePath, ref string outputFilePath, ref int fileSize, ref IntPtr context)
		{
			int hr = 0;
			try
			{
				hr = DLLAPI.AB_Decompress(inputFilePath, outputFilePath, out fileSize, context);
			}
			catch (DllNotFoundException e) {
				try {
					Common.ULogFile.sharedInstance.LogException(e);
					Common.Utils.RflxStaticCall("IxriNix.ArcReactor.AssetBundleCache", "SetNativeBundleDecompressor", new object[1], "IxriNix_ArcReactor");
					Common.ULogFile.sharedInstance.LogError("Native bundle decompressor not found.");
				} finally {
					hr = ABDEC_INVALID_C_FUNCTION;
				}
			}
			
			return hr;
		}
		
		public static Func_ByRef<string, string, int, IntPtr, int> GetInterface()
		{
			return _Decompressor;
		}
	}
}
#endif
