/*
 * xUnit tests of RegistryKeyHandle and AppRunOnce against the real HKEY_LOCAL_MACHINE, which need
 * the right to write there, and of Byte_To_Struct against a copy of the BIOS info layout. Registry
 * names carry a fresh GUID, so runs cannot clash with each other or with real settings.
 */
using Gigabyte.Engine.Utilities;
using Gigabyte.SystemManagement;
using Gigabyte.WinRegistry;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace DualBiosRescue.Tests
{
    public class RegistryTests
    {
        [Fact]
        public void InitRegistryKeySequenceCreatesKeysAndRoundTripsDwords()
        {
            var handle = new RegistryKeyHandle();
            string parentSubKey, subKey;
            RegistryGigabyteKeyPath.Get("DualBiosRescueTest" + Guid.NewGuid().ToString("N"), true, out parentSubKey, out subKey);
            // Recorded so that cleanup removes only what the test made: the product key if the
            // common key was already there, otherwise the whole common key.
            bool parentExisted = handle.IsSubkeyExist(RegistryHive.LocalMachine, parentSubKey);
            try
            {
                Assert.False(handle.IsSubkeyExist(RegistryHive.LocalMachine, subKey));
                // OpenSubKey returns null for the missing key, and RegistryKeyHandle turns that
                // into InvalidOperationException, so writing never creates a key.
                Assert.Throws<InvalidOperationException>(() => handle.WriteDwordValue(RegistryHive.LocalMachine, subKey, "Execute", 1));
                // CreateSubKey opens a key that already exists instead of failing, so this works
                // whether or not the common key was there.
                handle.CreateSubKey(RegistryHive.LocalMachine, parentSubKey);
                handle.CreateSubKey(RegistryHive.LocalMachine, subKey);
                Assert.True(handle.IsSubkeyExist(RegistryHive.LocalMachine, subKey));
                Assert.False(handle.IsValueNameExist(RegistryHive.LocalMachine, subKey, "Execute"));

                UInt32 value;
                handle.WriteDwordValue(RegistryHive.LocalMachine, subKey, "Execute", 1);
                Assert.True(handle.IsValueNameExist(RegistryHive.LocalMachine, subKey, "Execute"));
                handle.ReadDwordValue(RegistryHive.LocalMachine, subKey, "Execute", out value);
                Assert.Equal(1u, value);
                // 0xFFFFFFF0 is above int.MaxValue. The unchecked cast stores it as the DWORD -16,
                // and the reverse cast reads it back, so the high bit survives.
                handle.WriteDwordValue(RegistryHive.LocalMachine, subKey, "Rescued", 0xFFFFFFF0u);
                handle.ReadDwordValue(RegistryHive.LocalMachine, subKey, "Rescued", out value);
                Assert.Equal(0xFFFFFFF0u, value);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(parentExisted ? subKey : parentSubKey, false);
            }
        }

        [Fact]
        public void AppRunOnceWritesTheQuotedPathIntoRunOnce()
        {
            string name = "DualBiosRescueTest" + Guid.NewGuid().ToString("N");
            // A folder with a space checks the quoting of the stored command.
            new AppRunOnce().Write(name, @"C:\Program Files\DualBiosRescue\dbrro.exe");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AppRunOnce.RUNONCE_SUBKEY, true))
            {
                Assert.Equal("\"C:\\Program Files\\DualBiosRescue\\dbrro.exe\"", key.GetValue(name));
                key.DeleteValue(name);
            }
        }

#pragma warning disable 0649 // filled by marshalling
        /// <summary>The layout of MainWindow.BIOS_OTHER_INFO, which cannot load without WPF.</summary>
        private struct BiosOtherInfoLayout
        {
            /// <summary>
            /// Sequential layout with default packing: dwBiosSize at 0, bBiosIntegrity at 4,
            /// bBiosVersion at 5 to 8, bUpdateMethod at 9, padding to 12, dwCurrentSeg at 12,
            /// bSpecialErrInfo at 16, and padding to 20.
            /// </summary>
            public uint dwBiosSize;
            public byte bBiosIntegrity;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] bBiosVersion;
            public byte bUpdateMethod;
            public uint dwCurrentSeg;
            public byte bSpecialErrInfo;
        }
#pragma warning restore 0649

        [Fact]
        public void ByteToStructReadsEachFieldFromItsOffset()
        {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(BiosOtherInfoLayout))];
            Assert.Equal(20, bytes.Length);
            BitConverter.GetBytes(0x01000000u).CopyTo(bytes, 0);
            bytes[4] = 1;
            new byte[] { 0x46, 0x32, 0x30, 0x61 }.CopyTo(bytes, 5);
            bytes[9] = 2;
            BitConverter.GetBytes(0xF000u).CopyTo(bytes, 12);
            bytes[16] = 7;

            var info = CommonStructConverter.Byte_To_Struct<BiosOtherInfoLayout>(bytes);

            Assert.Equal(0x01000000u, info.dwBiosSize);
            Assert.Equal(1, info.bBiosIntegrity);
            Assert.Equal(new byte[] { 0x46, 0x32, 0x30, 0x61 }, info.bBiosVersion);
            Assert.Equal(2, info.bUpdateMethod);
            Assert.Equal(0xF000u, info.dwCurrentSeg);
            Assert.Equal(7, info.bSpecialErrInfo);
        }
    }
}
