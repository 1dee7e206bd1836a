/*
 * Tests the SA201B plugin's device discovery, its script SDK action list, opening a device through
 * the data service, and its localized strings, all on the module whose device list
 * StandIn.SetDevices controls. Each test starts from SN1 and SN2 after a clear, and Dispose clears
 * the list so no device is left for the next test. Getter and Setter unpack one action's JSON
 * description, and the private EnumAction and UInt16Action classes hand GetActions types of their
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Thorlabs.Device.Plugin.Localization;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shared.DeviceDataService;
using Thorlabs.Device.Shared.Localization;
using Xunit;

namespace SA201B.Tests
{
    /// <summary>
    /// The plugin's own code that runs without WPF: discovery, the script SDK's action list, opening
    /// a device through the data service, and the plugin's strings.
    /// </summary>
    [Collection(StandIn.Collection)]
    public class PluginTests : IDisposable
    {
        public PluginTests()
        {
            // Cleared first because the module keeps the state of any serial that stays in the
            // list.
            StandIn.SetDevices("");
            StandIn.SetDevices("SN1,SN2");
        }

        public void Dispose()
        {
            StandIn.SetDevices("");
        }

        [Fact]
        public void Discovery_PairsEachSerialWithItsInfo()
        {
            DeviceInfo[] found = new SA201B_DevicePluginEntry().GetAvailableDevices();

            // Devices come back in the module's order and are also recorded in the data service's
            // static _existing_device_list, which TryOpenDevice relies on.
            Assert.Equal(new[] { "SN1", "SN2" }, found.Select(d => d.SerialNumber));
            Assert.All(found, d => Assert.Equal(("SA201B", "Thorlabs", "1.0"), (d.Product, d.Manufactory, d.FWVersion)));
            Assert.Equal(new[] { "COM3", "COM4" }, found.Select(d => d.Port));
            Assert.Equal(new[] { "SN1", "SN2" }, SA201B_DeviceDataService._existing_device_list.Values.Select(d => d.SerialNumber));
        }

        [Fact]
        public void Discovery_StringFormJoinsSerialsAndRescanFollowsTheDevices()
        {
            SA201B_DevicePluginEntry entry = new SA201B_DevicePluginEntry();

            // The return value is 0 whether two devices or none are found (see the end of the
            // test), so it is not a count.
            Assert.Equal(0, entry.GetAvailableDevices(out string devices));
            Assert.Equal("SN1,SN2", devices);
            // With no device connected, a second scan reports every device again.
            entry.GetAvailableDevices(out devices);
            Assert.Equal("SN1,SN2", devices);

            // A rescan after the module loses SN1 drops it from _existing_device_list too, so the
            // list mirrors the latest scan instead of growing.
            StandIn.SetDevices("SN2");
            entry.GetAvailableDevices(out devices);
            Assert.Equal("SN2", devices);
            Assert.Equal(new[] { "SN2" }, SA201B_DeviceDataService._existing_device_list.Keys);

            StandIn.SetDevices("");
            Assert.Empty(entry.GetAvailableDevices());
            Assert.Equal(0, entry.GetAvailableDevices(out devices));
            Assert.Equal("", devices);
            Assert.Empty(SA201B_DeviceDataService._existing_device_list);
        }

        [Fact]
        public void GetActions_ListsEachActionWithItsUnitAndParameterRange()
        {
            // GetActions gives a JSON array of actions with Name, ReturnType, Unit and Parameters;
            // ReturnType and ParamType hold BaseType values as integers.
            JArray actions = JArray.Parse(new SA201B_DeviceSDK(new SA201B_DeviceDataService()).GetActions());

            Dictionary<string, JToken> byName = actions.ToDictionary(a => (string)a["Name"]);
            // Sorted ordinally, so the check does not depend on the order in which the methods are
            // listed.
            Assert.Equal(new[] { "GetAmplitude", "GetDCOffset", "GetPDAmpGain", "GetRiseTime", "GetSweepExpansion", "GetTrigger",
                                 "SetAmplitude", "SetDCOffset", "SetPDAmpGain", "SetRiseTime", "SetSweepExpansion", "SetTrigger" },
                         byName.Keys.OrderBy(n => n, StringComparer.Ordinal));
            // getter: return type and unit; setter: parameter name, type, range and unit.
            Assert.Equal(("V", BaseType.Double), Getter(byName["GetDCOffset"]));
            Assert.Equal(("", BaseType.Int), Getter(byName["GetSweepExpansion"]));
            Assert.Equal(("", BaseType.Int), Getter(byName["GetPDAmpGain"]));
            Assert.Equal(("", BaseType.Int), Getter(byName["GetRiseTime"]));
            Assert.Equal(("%", BaseType.Int), Getter(byName["GetTrigger"]));
            Assert.Equal(("V", BaseType.Double), Getter(byName["GetAmplitude"]));
            // Min and Max are doubles even for Int parameters, for example 1 to 100 for
            // Sweep_Expansion.
            Assert.Equal(("DC_Offset", BaseType.Double, 0d, 15d, "V"), Setter(byName["SetDCOffset"]));
            Assert.Equal(("Sweep_Expansion", BaseType.Int, 1d, 100d, ""), Setter(byName["SetSweepExpansion"]));
            Assert.Equal(("PD_Amp_Gain", BaseType.Int, 10000d, 1000000d, ""), Setter(byName["SetPDAmpGain"]));
            Assert.Equal(("Trigger", BaseType.Int, 1d, 99d, "%"), Setter(byName["SetTrigger"]));
            Assert.Equal(("Rise_Time", BaseType.Int, 1d, 200d, ""), Setter(byName["SetRiseTime"]));
            Assert.Equal(("Amplitude", BaseType.Double, 0d, 30d, "V"), Setter(byName["SetAmplitude"]));
        }

        [Fact]
        public void GetActions_EnumParameterListsItsValuesAndOtherTypesThrow()
        {
            JToken action = JArray.Parse(SA201B_DeviceDataService.GetActions(typeof(EnumAction))).Single();
            Assert.Equal(BaseType.String, (BaseType)(int)action["ReturnType"]);
            Assert.Equal(BaseType.Enum, (BaseType)(int)action["Parameters"][0]["ParamType"]);
            // Enum values are listed as name,value pairs joined by commas, with declared values
            // kept: Sawtooth shows 5, not its position 1.
            Assert.Equal("Triangle,0,Sawtooth,5", (string)action["Parameters"][0]["EnumDefinition"]);

            // UInt16 has no BaseType mapping; the error is a plain Exception, so Throws matches
            // that exact type.
            Exception ex = Assert.Throws<Exception>(() => SA201B_DeviceDataService.GetActions(typeof(UInt16Action)));
            Assert.Equal("Unknown type", ex.Message);
        }

        [Fact]
        public void InvokeActions_FailWhileNoDeviceIsOpen()
        {
            SA201B_DeviceSDK sdk = new SA201B_DeviceSDK(new SA201B_DeviceDataService());

            // The data service's failure reaches the caller (here, without WPF, it fails even
            // before it finds the service closed) instead of reading as 0 or as applied.
            Assert.ThrowsAny<Exception>(() => sdk.InvokeQueryAction("GetDCOffset", out double _));
            Assert.ThrowsAny<Exception>(() => sdk.InvokeNonQueryAction("SetDCOffset", 1.5));
        }

        [Fact]
        public void TryOpenDevice_OpensOnlyADeviceListedByTheLastScan()
        {
            new SA201B_DevicePluginEntry().GetAvailableDevices();
            SA201B_DeviceDataService service = new SA201B_DeviceDataService();

            // TryOpenDevice checks the static list filled by the scan above, so a serial absent
            // from it fails without changing the connection state.
            Assert.Equal(SA201B_DeviceDataService.ERROR, service.TryOpenDevice("SN9"));
            Assert.False(service.IsConnected);
            Assert.Null(service.SerialNO);

            // Closing needs the view model (WPF); the device stays open until Dispose drops it.
            Assert.Equal(SA201B_DeviceDataService.SUCCESS, service.TryOpenDevice("SN2"));
            Assert.True(service.IsConnected);
            Assert.Equal("SN2", service.SerialNO);
            Assert.Equal("SN2", service._hDevice.SerialNumber);

            // After a rescan without SN1, a fresh service refuses SN1 even though it was listed
            // before, because each scan replaces the list.
            StandIn.SetDevices("SN2");
            new SA201B_DevicePluginEntry().GetAvailableDevices();
            Assert.Equal(SA201B_DeviceDataService.ERROR, new SA201B_DeviceDataService().TryOpenDevice("SN1"));
        }

        [Fact]
        public void Localization_GivesTheEnglishTextsAndFallsBackToEnglish()
        {
            PluginLocalizationService service = PluginLocalizationService.GetInstance();
            string[] english = { "Profile saved.", "Failed to save the profile.", "Profile loaded.", "Failed to load the profile." };
            PluginLocalizationKey[] keys = { PluginLocalizationKey.SaveProfileSucceeded, PluginLocalizationKey.SaveProfileFailed,
                                             PluginLocalizationKey.LoadProfileSucceeded, PluginLocalizationKey.LoadProfileFailed };
            Assert.Equal(english, keys.Select(service.GetLocalizationString));

            // Joined as PluginExtension.Init joins it; "de" has no table.
            LocalizationManager.GetInstance().AddListener(service);
            try
            {
                // Every lookup now misses in the empty German table and falls back to English, so
                // the texts stay the same.
                LocalizationManager.GetInstance().SetLanguage("de");
                Assert.Equal(english, keys.Select(service.GetLocalizationString));
            }
            finally
            {
                // Restored in finally because LocalizationManager is process-wide: a leftover
                // language would reach other tests and every service registered with it.
                LocalizationManager.GetInstance().SetLanguage("en");
            }
        }

        /// <summary>
        /// A getter takes no parameters; its unit sits on the action itself.
        /// </summary>
        private static (string, BaseType) Getter(JToken a)
        {
            Assert.Empty(a["Parameters"]);
            return ((string)a["Unit"], (BaseType)(int)a["ReturnType"]);
        }

        private static (string, BaseType, double, double, string) Setter(JToken a)
        {
            // A setter returns Void and takes exactly one parameter, which carries the name, range
            // and unit.
            Assert.Equal(BaseType.Void, (BaseType)(int)a["ReturnType"]);
            JToken p = a["Parameters"].Single();
            return ((string)p["Name"], (BaseType)(int)p["ParamType"], (double)p["Min"], (double)p["Max"], (string)p["Unit"]);
        }

        /// <summary>
        /// Sawtooth is given 5 so the EnumDefinition check can tell declared values from positions.
        /// </summary>
        private enum Waveform { Triangle, Sawtooth = 5 }

        private class EnumAction
        {
            [ExportAction]
            public string Select([Parameter(Name = "Waveform")] Waveform waveform) => waveform.ToString();
        }

        private class UInt16Action
        {
            [ExportAction]
            public UInt16 GetGain() => 0;
        }
    }
}
