/*
 * Reads a keyed binary file through the native library, copies the result into a managed array and
 * then frees the native buffer. GetInterfaces hands out the reader and the native file creator as
 * delegates, reader first.
 */
using System;
using System.Runtime.InteropServices;

using IxriNix.NativeCore;

namespace IxriNix.NativeCore
{
	public static class BinaryLoader
	{
		static Func<string, string, byte[]> Loader;
		static Func<string, string, string, string, int> Creator;
		
		static BinaryLoader()
		{
			Common.ULogFile.sharedInstance.Log("BinaryLoader setup.");
			Loader = BinFile_Load;
			Creator = DLLAPI.BinFile_Create;
		}
		
		static byte[] BinFile_Load(string file, string key)
		{
			byte[] ret = null;

			IntPtr pret = IntPtr.Zero;
			try
			{
				pret = DLLAPI.BinFile_Read(file, key);
				// The native buffer begins with a 4-byte little-endian length, then that many data
				// bytes. For example, bytes 10 00 00 00 mean 16 bytes are copied, starting at
				// offset 4.
				unchecked
				{
					int iRetBuffSize = 0;
					iRetBuffSize |= Marshal.ReadByte(pret, 0);
					iRetBuffSize |= Marshal.ReadByte(pret, 1) << 8;
					iRetBuffSize |= Marshal.ReadByte(pret, 2) << 16;
					iRetBuffSize |= Marshal.ReadByte(pret, 3) << 24;
					ret = new byte[iRetBuffSize];
					IntPtr src = new IntPtr(pret.ToInt64() + 4);
					Marshal.Copy(src, ret, 0, iRetBuffSize);
				}
			}
			catch(Exception e)
			{
				ret = null;
				Common.ULogFile.sharedInstance.Log("BinaryLoader Failed: {0} -> {1}\n{2}", file, key, e);
			}
			finally {
				if(pret != IntPtr.Zero) DLLAPI.BinFile_Free(pret);
			}
			
			return ret;
		}
		
		public static Func<string, string, byte[]> GetInterface()
		{
			return Loader;
		}
		
		public static object[] GetInterfaces()
		{
			return new object[] {
				Loader, Creator
			};
		}
	}
}
