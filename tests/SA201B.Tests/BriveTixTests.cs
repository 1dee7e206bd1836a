/*
 * Exercises the BriveTix wrapper against the module loaded from TL_DeviceSDK.dll: discovery of the
 * module and its devices, parameter round trips with their boxed types, byte arrays, an unknown
 * parameter's error, and a command answered through the HID report callback. StandIn groups the
 * test classes that share the module's process-wide device list, and SetDevices reshapes that
 * list. xUnit builds a fresh instance for each test, and its constructor opens device 1, so every
 * test starts with SN1001 open.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using BriveTix;
using Xunit;

namespace SA201B.Tests
{
    /// <summary>
    /// The stand-in SDK (stubs/TL_DeviceSDK) is process-wide state: every test class that uses it
    /// joins this collection, so they do not run in parallel.
    /// </summary>
    [CollectionDefinition(Collection)]
    public class StandIn
    {
        /// <summary>
        /// xUnit matches this name in each [Collection] attribute; a class that uses the module
        /// under another collection name could run in parallel with these.
        /// </summary>
        public const string Collection = "TL_DeviceSDK stand-in";

        /// <summary>
        /// Makes the stand-in module's devices these comma-separated serial numbers. Devices whose
        /// serial stays keep their state; "" removes them all.
        /// </summary>
        [DllImport("TL_DeviceSDK.dll", EntryPoint = "TLStub_SetDevices", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void SetDevices(string commaSeparatedSerials);
    }

    [Collection(StandIn.Collection)]
    public class BriveTixTests
    {
        private readonly TL_Device _device;

        public BriveTixTests()
        {
            // Clearing first drops any device state a previous test left, because SetDevices keeps
            // the state of serials that stay; the two serials then start fresh.
            StandIn.SetDevices("");
            StandIn.SetDevices("SN1001,SN1002");
            // Module and device indices start at 1: module 1, device 1 is SN1001, as the discovery
            // test confirms.
            _device = new TL_Device(new PluginModule(PluginManager.Instance.GetPluginModule(1)).GetDevice(1));
            Assert.True(DeviceService.OpenDevice(_device) >= 0);
        }

        [Fact]
        public void Discovery_ReportsTheModuleAndTheDevicesSetUp()
        {
            PluginManager manager = PluginManager.Instance;
            Assert.Equal(1, manager.NumAvailablePluginModules());
            PluginModule module = new PluginModule(manager.GetPluginModule(1));
            // Passed an empty handle and empty text; the test goes on only if this call returns
            // without throwing.
            ErrorHandler.ThrowException(new HandleRef(null, IntPtr.Zero), string.Empty);

            Assert.Equal("0x1313", module.ModuleVendorID);
            Assert.Equal("0x100A", module.ModuleProductID);
            Assert.Equal(2, module.NumDevices());
            TL_Device second = new TL_Device(module.GetDevice(2));
            Assert.Equal("SN1002", second.SerialNumber);
            Assert.Equal("1.0", second.DeviceVersion);
            Assert.Equal("COM4", second.CommPortName);
            Assert.Equal("SN1001", new TL_Device(module.GetDevice(1)).SerialNumber);
        }

        [Fact]
        public void Parameter_WrittenValueReadsBackWithItsBoxedType()
        {
            AssertRoundTrip("knobTimeout", (ushort)45, (ushort)0);
            AssertRoundTrip("sweepMode", (byte)1, (byte)0);
            AssertRoundTrip("AmplitudeScaling", 0.25f, 0f);

            // A box reused from a read of another type comes back as that type, as the view model's
            // report readers expect.
            object reused = (ushort)0;
            // sweepMode was written as byte 1 above; reading into a ushort box yields ushort 1, so
            // the box's type, not the parameter's, picks the result type.
            DeviceService.GetParameterValueFromDevice(_device, new ParameterObj(_device, "sweepMode"), _TLDeviceChannel.NO_CHANNEL, ref reused);
            Assert.Equal((ushort)1, reused);

            // A range read into sbyte boxes signed values: the byte 0xFF reads as -1.
            object min = (sbyte)0, max = (sbyte)0;
            new ParameterObj(_device, "sweepMode").GetParameterRange(_TLDeviceChannel.NO_CHANNEL, ref min, ref max, 1);
            Assert.Equal((sbyte)-1, max);
        }

        [Fact]
        public void Parameter_UnknownNameLeavesEmptyHandleAndReadThrowsSdkText()
        {
            ParameterObj parameter = new ParameterObj(_device, "noSuchParameter");
            // An unknown name still constructs, with a zero handle, instead of throwing; the
            // failure shows only on first use.
            Assert.Equal(IntPtr.Zero, parameter.ParamRef.Handle);

            object value = (ushort)0;
            tlException ex = Assert.Throws<tlException>(() =>
                DeviceService.GetParameterValueFromDevice(_device, parameter, _TLDeviceChannel.NO_CHANNEL, ref value));
            Assert.Contains("Invalid parameter handle", ex.Message());
            Assert.NotEqual(_ErrorStatus.TL_Success, ex.ErrorCode());
        }

        [Fact]
        public void Array_WrittenBytesReadBack()
        {
            ArrayObj friendlyName = new ArrayObj(_device, "friendlyName");
            // Sized to the full Size1 and zero-padded after the text, so the comparison covers the
            // whole array and not just the string.
            byte[] written = new byte[friendlyName.Size1];
            Encoding.UTF8.GetBytes("Bench A").CopyTo(written, 0);

            Assert.Equal(written, WriteAndReadArray(friendlyName, written));
        }

        [Fact]
        public void ProfileCommand_AnswersWithReport160()
        {
            List<byte> reports = new List<byte>();
            // Held in a local and kept alive by GC.KeepAlive until after unsubscribing, so the
            // collector cannot reclaim a callback the SDK may still call.
            HIDReportRead_EventHandler callback = reports.Add;
            uint id = 0;
            DeviceService.SubscribeToHIDEvent(_device, callback, ref id);
            object index = (byte)2;
            // profile_index 2 selects the profile that getProfileName acts on; the device echoes
            // it into profile_OpIndex, which is checked below.
            DeviceService.SetParameterValueToDevice(_device, new ParameterObj(_device, "profile_index"), _TLDeviceChannel.NO_CHANNEL, ref index);

            DeviceService.ExecuteCommand(_device, new CommandObj(_device, "getProfileName"), _TLDeviceChannel.NO_CHANNEL);

            DeviceService.UnSubscribeToHIDEvent(_device, id);
            GC.KeepAlive(callback);
            // Exactly one report arrives, and it arrives before unsubscribing, so ExecuteCommand
            // delivers it before the check runs.
            Assert.Equal(new byte[] { 160 }, reports);
            object op = (byte)0;
            DeviceService.GetParameterValueFromDevice(_device, new ParameterObj(_device, "profile_OpIndex"), _TLDeviceChannel.NO_CHANNEL, ref op);
            Assert.Equal((byte)2, op);
            ArrayObj data = new ArrayObj(_device, "profile_data");
            Assert.Equal("-----", Encoding.UTF8.GetString(WriteAndReadArray(data, null)).Split('\0')[0]);
        }

        /// <summary>
        /// The seed box decides the type of the read, so a seed of zero in the written type makes
        /// the round trip compare both type and value: 0.25f written reads back as a float 0.25.
        /// </summary>
        private void AssertRoundTrip(string name, object written, object seed)
        {
            ParameterObj parameter = new ParameterObj(_device, name);
            DeviceService.SetParameterValueToDevice(_device, parameter, _TLDeviceChannel.NO_CHANNEL, ref written);

            object read = seed;
            DeviceService.GetParameterValueFromDevice(_device, parameter, _TLDeviceChannel.NO_CHANNEL, ref read);

            Assert.IsType(written.GetType(), read);
            Assert.Equal(written, read);
        }

        /// <summary>
        /// Writes bytes (unless null) to the array and returns the array's Size1 bytes read back.
        /// </summary>
        private byte[] WriteAndReadArray(ArrayObj array, byte[] bytes)
        {
            byte[] read = new byte[array.Size1];
            IntPtr buffer = Marshal.AllocHGlobal(read.Length);
            try
            {
                if (bytes != null)
                {
                    Marshal.Copy(bytes, 0, buffer, bytes.Length);
                    DeviceService.SetArrayDataToDevice(_device, array, _TLDeviceChannel.NO_CHANNEL, buffer);
                    // Zeroes the buffer between the write and the read, so the returned bytes come
                    // from the device and not from what was just copied in.
                    Marshal.Copy(new byte[read.Length], 0, buffer, read.Length);
                }
                DeviceService.GetArrayDataFromDevice(_device, array, _TLDeviceChannel.NO_CHANNEL, buffer);
                Marshal.Copy(buffer, read, 0, read.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return read;
        }
    }
}
