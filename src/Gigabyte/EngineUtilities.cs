/*
 * Two helpers. WorkingDirectory records the app domain's base directory, the folder the program
 * loaded from, and can make it the current directory. CommonStructConverter copies a byte array
 * into a struct by that struct's marshalling layout.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Gigabyte.Engine.Utilities
{
    public class WorkingDirectory
    {
        /// <summary>
        /// With bChange2ExeDirectory the current directory becomes the program's folder at once.
        /// </summary>
        public WorkingDirectory(bool bChange2ExeDirectory)
        {
            ExeDirectory = AppDomain.CurrentDomain.BaseDirectory;
            if (bChange2ExeDirectory)
            {
                Change2ExeDirectory();
            }
        }

        public string ExeDirectory { get; private set; }

        public void Change2ExeDirectory()
        {
            Directory.SetCurrentDirectory(ExeDirectory);
        }
    }

    public static class CommonStructConverter
    {
        public static T Byte_To_Struct<T>(byte[] bytes) where T : struct
        {
            // Pinning holds the array still while its address is read, and the array must be at
            // least Marshal.SizeOf(T) bytes long.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
