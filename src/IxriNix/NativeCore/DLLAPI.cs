/*
 * Binds the native plug-in's exported C functions through P/Invoke: memory and debugging helpers,
 * encrypted bin files, bundle decompression, disk space, signal handling and JNI calls. Most are
 * public externs called directly; the two hook registrations are private externs reached only
 * through the wrappers at the end.
 */
using System;
using System.Runtime.InteropServices;

namespace IxriNix.NativeCore
{
	/// <summary>
	/// A four-argument delegate that takes every argument by reference, for places where Func can't
	/// carry ref parameters.
	/// </summary>
	public delegate TResult Func_ByRef<T1, T2, T3, T4, TResult>(ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4);

	/// <summary>
	/// The entries of the native plug-in named by JNIInterface.DLL. A delegate handed to native code
	/// is kept here, so the collector can't take it while native code may still call it.
	/// </summary>
	public static class DLLAPI
	{
		const string DLL = JNIInterface.DLL;

		public delegate int RequireDiskSpaceHook(int size, IntPtr context);
		public delegate int SigHandleHook(int code);

		static RequireDiskSpaceHook s_requireDiskSpaceHook;
		static SigHandleHook s_sigHandleHook;

		[DllImport(DLL)] public static extern IntPtr IxriNix_Malloc(int size);
		[DllImport(DLL)] public static extern void IxriNix_Free(IntPtr ptr);
		[DllImport(DLL)] public static extern void IxriNix_DebugBreak();
		[DllImport(DLL)] public static extern void IxriNix_CrashMe();
		/// <summary>
		/// The marshaller copies the returned native string into a managed one and frees the native
		/// buffer with CoTaskMemFree.
		/// </summary>
		[DllImport(DLL)] public static extern string IxriNix_MD5File(string path);
		[DllImport(DLL)] public static extern int IxriNix_MessageBox(string title, string msg, uint flags);

		[DllImport(DLL)] public static extern IntPtr BinFile_Read(string file, string key);
		[DllImport(DLL)] public static extern int BinFile_Create(string srcFile, string dstFile, string key, string tag);
		[DllImport(DLL)] public static extern void BinFile_Free(IntPtr ptr);

		[DllImport(DLL)] public static extern int AB_Decompress(string inputFilePath, string outputFilePath, out int fileSize, IntPtr context);

		[DllImport(DLL, EntryPoint = "IxriNix_SetupRequireDiskSpaceHook")] static extern int _SetupRequireDiskSpaceHook(RequireDiskSpaceHook hook);
		[DllImport(DLL)] public static extern IntPtr IxriNix_GetRemovableDiskPath();
		[DllImport(DLL)] public static extern long IxriNix_GetDiskFreeSpace(string path);

		[DllImport(DLL, EntryPoint = "SigHandle_SetupHook")] static extern int _SigHandle_SetupHook(SigHandleHook hook);
		[DllImport(DLL)] public static extern int SigHandle_BeginPCall();
		[DllImport(DLL)] public static extern void SigHandle_EndPCall();

		[DllImport(DLL)] public static extern IntPtr jni_call_java_class_method(string className, string methodName, string paramCode, IntPtr args);
		[DllImport(DLL)] public static extern IntPtr jni_call_static_java_class_method(string className, string methodName, string paramCode, IntPtr args);
		[DllImport(DLL)] public static extern IntPtr jni_test_varaiable_paramter(string fmt, IntPtr args);

		public static int IxriNix_SetupRequireDiskSpaceHook(RequireDiskSpaceHook hook)
		{
			// Stored before registering, so the delegate stays reachable while native code holds
			// it; a later call overwrites this field, after which the earlier delegate can be
			// collected and must no longer be called from native code.
			s_requireDiskSpaceHook = hook;
			return _SetupRequireDiskSpaceHook(hook);
		}

		public static int SigHandle_SetupHook(SigHandleHook hook)
		{
			// Kept for the same reason as the disk-space hook, with the same rule when it is
			// replaced.
			s_sigHandleHook = hook;
			return _SigHandle_SetupHook(hook);
		}
	}
}
