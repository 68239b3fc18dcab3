#if USE_JNI
using System;

namespace IxriNix.NativeCore
{
	public static partial class DiskSpaceRequireHandler
	{
		/// <summary>Free bytes on the disk holding path, or -1 when the native side can't tell.</summary>
		static long GetDiskFreeSpace(string path)
		{
			if(IsValid_GetDiskFreeSpace == true)
			{
				try{
					return DLLAPI.IxriNix_GetDiskFreeSpace(path);
				}
				catch(Exception e){
					IsValid_GetDiskFreeSpace = false;
					Common.ULogFile.sharedInstance.LogException(e);
				}
			}
			return -1;
		}
	}
}
#endif
