/*
 * Shows a native message box through a delegate. After the first native failure, it instead writes
 * the title and text to the log.
 */
using System;

namespace IxriNix.NativeCore
{
	public static class OSMessageBox
	{
		public const uint ID_OK = 1;
		public const uint ID_CANCEL = 2;
		public const uint ID_ABORT = 3;
		public const uint ID_RETRY = 4;
		public const uint ID_IGNORE = 5;
		public const uint ID_YES = 6;
		public const uint ID_NO = 7;
		
		public const uint ICON_Hand = 0x00000010;
		public const uint ICON_Question = 0x00000020;
		public const uint ICON_Exclamation = 0x00000030;
		public const uint ICON_Asterisk = 0x00000040;
		public const uint ICON_User = 0x00000080;
		
		static bool _Valid = true;
		static Func<string, string, uint, uint> _Func;
		
		static OSMessageBox()
		{
			Common.ULogFile.sharedInstance.Log("OSMessageBox Setup.");
			_Func = (string title, string msg, uint flags) => {
				return Show(title, msg, flags);
			};
		}
		
		static uint Show(string title, string msg, uint flags)
		{
			// _Valid turns false on the first exception, so every later call skips the native box.
			if(_Valid)
			{
				try{
					return (uint)DLLAPI.IxriNix_MessageBox(title, msg, flags);
				}
				catch(Exception e)
				{
					_Valid = false;
					Common.ULogFile.sharedInstance.LogException(e);
				}
			}
			
			// Flags are tested against 0x30, so ICON_Hand and ICON_Question also log as warnings,
			// while ICON_Asterisk logs normally.
			if(!_Valid)
			{
				string tempMsg = string.Format("{0}\n{1}", title, msg);
				if((flags & ICON_Exclamation) != 0){
					Common.ULogFile.sharedInstance.LogWarning(tempMsg);
				}else{
					Common.ULogFile.sharedInstance.Log(tempMsg);
				}
			}
			
			// In the log fallback, the result is ID_OK, as if the user confirmed.
			return ID_OK;
		}

		public static Func<string, string, uint, uint> GetInterface()
		{
			return _Func;
		}
		
		public static object[] GetInterfaces()
		{
			return new object[]{
				_Func
			};
		}
	}
}
