/*
 * Calls Java methods through the native library by packing managed arguments into unmanaged memory
 * and decoding the native reply. Each argument gets its own unmanaged block, and an array of those
 * block pointers is handed to the native call. CallStatic and CallStatic<T> release both in
 * finally once the call returns. The reply is a native-owned buffer that GetNativeByte reads and
 * IxriNix_Free releases. CallStatic<T> turns the reply into ASCII text and converts it to T,
 * falling back to default(T).
 */
using System;
using System.Text;
using UnityEngine;
using System.Runtime.InteropServices;

namespace IxriNix.NativeCore
{
	public class JNIInterface
	{
		public const string DLL = "IxriNix_NativeCore";
		
		static IntPtr jni_call_java_class_method(string className, string methodName, string paramCode, IntPtr args)
		{
			return IxriNix.NativeCore.DLLAPI.jni_call_java_class_method(className, methodName, paramCode, args);
		}
		
		static IntPtr jni_call_static_java_class_method(string className, string methodName, string paramCode, IntPtr args)
		{
			return IxriNix.NativeCore.DLLAPI.jni_call_static_java_class_method(className, methodName, paramCode, args);
		}
		
		static void IxriNix_Free(IntPtr ptr)
		{
			IxriNix.NativeCore.DLLAPI.IxriNix_Free(ptr);
		}
		
		static IntPtr jni_test_varaiable_paramter(string fmt, IntPtr args)
		{
			return IxriNix.NativeCore.DLLAPI.jni_test_varaiable_paramter(fmt, args);
		}
		
		/// <summary>
		/// In the reply, byte 0 is a success flag, bytes 1 to 4 are a little-endian length, and the
		/// data starts at byte 5. A zero pointer or a zero flag gives null with succ false. For a
		/// header of 01 03 00 00 00, the next 3 bytes are copied.
		/// </summary>
		static byte[] GetNativeByte(IntPtr ptr, out bool succ)
		{
			byte[] bytes = null;
			succ = false;
			
			if(ptr != IntPtr.Zero)
			{
				succ = !Marshal.ReadByte(ptr, 0).Equals(0);
				if(succ)
				{
					int len = 0;
					unchecked
					{
						len |= Marshal.ReadByte(ptr, 1);
						len |= Marshal.ReadByte(ptr, 2) << 8;
						len |= Marshal.ReadByte(ptr, 3) << 16;
						len |= Marshal.ReadByte(ptr, 4) << 24;
					}
					bytes = new byte[len];
					IntPtr src = new IntPtr(ptr.ToInt64() + 5);
					Marshal.Copy(src, bytes, 0, len);
				}
			}
			
			return bytes;
		}
		
		/// <summary>
		/// Returns one unmanaged block per argument, chosen by the argument's exact runtime type;
		/// the caller must release them with FreeHGlobalParam.
		/// </summary>
		static IntPtr[] AllocHGlobalParam(params object[] args)
		{
			IntPtr[] convertedArgPtr = new IntPtr[args.Length];
			
			for(int i = 0; i < args.Length; i++)
			{
				Type tArgs = args[i].GetType();
				if(tArgs == typeof(byte))
				{
					convertedArgPtr[i] = Marshal.AllocHGlobal(sizeof(byte));
					byte[] temp = new byte[]{(byte)args[i]};
					Marshal.Copy(temp, 0, convertedArgPtr[i], temp.Length);
				}
				else if(tArgs == typeof(char))
				{
					// sizeof(char) is 2, so a char is written as one UTF-16 code unit.
					convertedArgPtr[i] = Marshal.AllocHGlobal(sizeof(char));
					char[] temp = new char[]{(char)args[i]};
					Marshal.Copy(temp, 0, convertedArgPtr[i], temp.Length);
				}
				else if(tArgs == typeof(double))
				{
					convertedArgPtr[i] = Marshal.AllocHGlobal(sizeof(double));
					double[] temp = new double[]{(double)args[i]};
					Marshal.Copy(temp, 0, convertedArgPtr[i], temp.Length);
				}
				else if(tArgs == typeof(float))
				{
					convertedArgPtr[i] = Marshal.AllocHGlobal(sizeof(float));
					float[] temp = new float[]{(float)args[i]};
					Marshal.Copy(temp, 0, convertedArgPtr[i], temp.Length);
				}
				else if(tArgs == typeof(int))
				{
					convertedArgPtr[i] = Marshal.AllocHGlobal(sizeof(int));
					int[] temp = new int[]{(int)args[i]};
					Marshal.Copy(temp, 0, convertedArgPtr[i], temp.Length);
				}
				else if(tArgs == typeof(long))
				{
					convertedArgPtr[i] = Marshal.AllocHGlobal(sizeof(long));
					long[] temp = new long[]{(long)args[i]};
					Marshal.Copy(temp, 0, convertedArgPtr[i], temp.Length);
				}
				else if(tArgs == typeof(short))
				{
					convertedArgPtr[i] = Marshal.AllocHGlobal(sizeof(short));
					short[] temp = new short[]{(short)args[i]};
					Marshal.Copy(temp, 0, convertedArgPtr[i], temp.Length);
				}
				else if(tArgs == typeof(bool))
				{
					// A bool is passed as one byte, 1 for true and 0 for false.
					convertedArgPtr[i] = Marshal.AllocHGlobal(sizeof(byte));
					byte[] temp = new byte[]{(byte)((bool)args[i] ? 1 : 0)};
					Marshal.Copy(temp, 0, convertedArgPtr[i], temp.Length);
				}
				else if(tArgs == typeof(string))
				{
					// Strings are ASCII encoded with a trailing zero byte, so "ab" takes 3 bytes,
					// and non-ASCII characters become '?'.
					byte[] temp = Encoding.ASCII.GetBytes(args[i] as string);
					convertedArgPtr[i] = Marshal.AllocHGlobal(temp.Length + 1);
					Marshal.Copy(temp, 0, convertedArgPtr[i], temp.Length);
					Marshal.WriteByte(convertedArgPtr[i], temp.Length, 0);
				}
				else
				{
					// Any other type is passed as a pointer-sized zero rather than as its value.
					convertedArgPtr[i] = Marshal.AllocHGlobal(IntPtr.Size);
					IntPtr[] temp = new IntPtr[]{IntPtr.Zero};
					Marshal.Copy(temp, 0, convertedArgPtr[i], temp.Length);
				}
			}
			
			return convertedArgPtr;
		}
		
		static void FreeHGlobalParam(IntPtr[] ptrs)
		{
			for(int i = 0; i < ptrs.Length; i++)
			{
				Marshal.FreeHGlobal(ptrs[i]);
			}
		}
		
		public static void CallStatic(string className, string methodName, string paramCode, params object[] args)
		{
			IntPtr ptr = IntPtr.Zero;
			IntPtr[] pointers = null;
			IntPtr src = IntPtr.Zero;
			try
			{
				// With no arguments, the native side gets a zero pointer instead of an empty
				// array.
				if(args.Length > 0)
				{
					pointers = AllocHGlobalParam(args);
					// src holds the argument pointers back to back, one IntPtr.Size slot each, and
					// is what the native call receives as args.
					src = Marshal.AllocHGlobal(pointers.Length * IntPtr.Size);
					Marshal.Copy(pointers, 0, src, pointers.Length);

					ptr = jni_call_static_java_class_method(className, methodName, paramCode, src);
				}
				else
				{
					ptr = jni_call_static_java_class_method(className, methodName, paramCode, IntPtr.Zero);
				}
			}
			catch(Exception e)
			{
				Common.ULogFile.sharedInstance.Log("CallStatic {0}->{1}->{2}\n{3}", className, methodName, paramCode, e);
			}
			finally
			{
				// The returned buffer is native-owned and must be released with IxriNix_Free, even
				// when it is unused. Argument memory is released even when the native call throws.
				if(ptr != IntPtr.Zero) IxriNix_Free(ptr);
				if(pointers != null) FreeHGlobalParam(pointers);
				// FreeHGlobal on a zero pointer does nothing, so the no-argument path needs no
				// check here.
				Marshal.FreeHGlobal(src);
			}
		}

		/// <summary>
		/// Packs arguments the same way as CallStatic, but decodes the reply: a native failure
		/// flag, a zero reply or an exception logged in the catch all give default(T).
		/// </summary>
		public static T CallStatic<T>(string className, string methodName, string paramCode, params object[] args) where T : IConvertible
		{
			bool succ = false;
			byte[] ret = null;

			IntPtr ptr = IntPtr.Zero;
			IntPtr[] pointers = null;
			IntPtr src = IntPtr.Zero;
			try
			{
				if(args.Length > 0)
				{
					pointers = AllocHGlobalParam(args);
					src = Marshal.AllocHGlobal(pointers.Length * IntPtr.Size);
					Marshal.Copy(pointers, 0, src, pointers.Length);

					ptr = jni_call_static_java_class_method(className, methodName, paramCode, src);
				}
				else
				{
					ptr = jni_call_static_java_class_method(className, methodName, paramCode, IntPtr.Zero);
				}
				ret = GetNativeByte(ptr, out succ);
			}
			catch(Exception e)
			{
				Common.ULogFile.sharedInstance.Log("CallStatic<T> {0}->{1}->{2}\n{3}", className, methodName, paramCode, e);
			}
			finally
			{
				if(ptr != IntPtr.Zero) IxriNix_Free(ptr);
				if(pointers != null) FreeHGlobalParam(pointers);
				Marshal.FreeHGlobal(src);
			}

			if(!succ || ret == null) return default(T);
			// The reply bytes are read as ASCII and then converted, so a reply of "42" with T as
			// int returns 42.
			string _ret = Encoding.ASCII.GetString(ret);
			return Parse<T>(ref _ret);
		}
		
		/// <summary>
		/// Text that Convert.ChangeType cannot turn into T yields default(T) instead of throwing.
		/// </summary>
		static T Parse<T>(ref string str) where T : IConvertible
		{
			try{
				return (T)Convert.ChangeType(str, typeof(T));
			}catch(Exception){}
			return default(T);
		}
		
		/// <summary>
		/// Sends the format code and arguments to the native test entry point and writes the reply
		/// with Debug.LogError. It returns "NULL" when the reply carries no success flag.
		/// </summary>
		public static string Test(string code, params object[] args)
		{
			bool succ = false;
			string ret = "NULL";
			if(args.Length > 0)
			{
				IntPtr[] pointers = AllocHGlobalParam(args);
				IntPtr src = Marshal.AllocHGlobal(pointers.Length * IntPtr.Size);
				Marshal.Copy(pointers, 0, src, pointers.Length);
				
				IntPtr ptr = jni_test_varaiable_paramter(code, src);
				byte[] retByte = GetNativeByte(ptr, out succ);
				if(succ) ret = Encoding.ASCII.GetString(retByte);
				
				IxriNix_Free(ptr);
				FreeHGlobalParam(pointers);
				Marshal.FreeHGlobal(src);
			}
			else
			{
				IntPtr ptr = jni_test_varaiable_paramter(code, IntPtr.Zero);
				byte[] retByte = GetNativeByte(ptr, out succ);
				if(succ) ret = Encoding.ASCII.GetString(retByte);
				IxriNix_Free(ptr);
			}
			
			Debug.LogError("test_varaiable_paramter ret:" + ret);
			return ret;
		}
	}
}
