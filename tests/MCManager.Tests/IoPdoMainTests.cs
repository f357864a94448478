using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MCManager.Models;
using Xunit;
using static MCManager.Tests.OnlineDrive;

namespace MCManager.Tests
{
    /// <summary>
    /// The IO and PDO pages' downloads and uploads as their view models make them: those view
    /// models hold WPF brushes, so the tests make the same calls on the drive model they call
    /// (MotionController on the simulated drive) with the same objects and values.
    /// </summary>
    public class IoPdoMainTests
    {
        private readonly DataTransformer _dt = new DataTransformer();

        /// <summary>
        /// Names the I/O page lists (IOSettingsViewModel.GetParameters): inputs or outputs 1 to
        /// the count whose bit is set in the hardware configuration mask (0x2FF0 sub-index).
        /// </summary>
        private List<string> Listed(MotionController mc, string sMaskSubIndex, uint u32Count, string sName)
        {
            uint u32Mask = _dt.getNumericValueU32(mc.getObjectByIndex("0x2FF0", sMaskSubIndex).Value);
            List<string> names = new List<string>();
            for (int i = 1; i <= u32Count; i++)
            {
                if ((u32Mask & (1u << (i - 1))) != 0)
                {
                    names.Add(sName + i);
                }
            }
            return names;
        }

        [Fact]
        public void TheIOPageListsTheInputsAndOutputsOfAScannedDrive()
        {
            MotionController mc = Drive();
            uint u32AnalogInputs = _dt.getNumericValueU32(mc.getObjectByIndex("0x2a03", "0x00").Value);
            uint u32AnalogOutputs = _dt.getNumericValueU32(mc.getObjectByIndex("0x2a04", "0x00").Value);

            Assert.Equal(new[] { "GPI1", "GPI2", "GPI3", "GPI4" }, Listed(mc, "0x1e", 8, "GPI"));
            Assert.Equal(new[] { "GPO1", "GPO2" }, Listed(mc, "0x1f", 8, "GPO"));
            Assert.Equal(new[] { "AIN1", "AIN2" }, Listed(mc, "0x20", u32AnalogInputs, "AIN"));
            Assert.Equal(new[] { "AOUT1" }, Listed(mc, "0x21", u32AnalogOutputs, "AOUT"));
            // The function of each is read from the GPI and GPO mapping entries 1 to sub 0.
            Assert.Equal(4, _dt.getNumericValueU16(mc.getObjectByIndex("0x2A10", "0x00").Value));
            Assert.Equal(2, _dt.getNumericValueU16(mc.getObjectByIndex("0x2A11", "0x00").Value));
        }

        [Fact]
        public void AnInputFunctionMovedToAnotherInputIsReadBackFromTheDrive()
        {
            MotionController mc = Drive();
            ObservableCollection<MCObjectIOResult> results = new ObservableCollection<MCObjectIOResult>();
            results.Add(Write(mc, "0x2A10", "0x1", ((ushort)GPIMappingParameter.GFMP_HS).ToString()));

            // Save: the home switch leaves GPI 1 (its old input gets 0) and goes to GPI 3.
            results.Add(Write(mc, "0x2A10", "0x1", "0"));
            results.Add(Write(mc, "0x2A10", "0x3", ((ushort)GPIMappingParameter.GFMP_HS).ToString()));
            Assert.Empty(mc.getErrorsfromIOResult(results));
            mc.setControllerNetworkValues(mc.getObjectsfromIOResult(results));

            // Upload: the function read from each GPI mapping parameter names the input's function.
            MCObjectIOResult gpi1 = mc.readMCObjectFromNetworkConfirmed("0x2A10", "0x1");
            MCObjectIOResult gpi3 = mc.readMCObjectFromNetworkConfirmed("0x2A10", "0x3");
            Assert.Equal(0, _dt.getNumericValueU16(gpi1.Object.Value));
            Assert.Equal(GPIMappingParameter.GFMP_HS, (GPIMappingParameter)_dt.getNumericValueU16(gpi3.Object.Value));
        }

        [Fact]
        public void APdoMappingWrittenWhileThePdoIsInvalidIsReadBackAsTheMappedObjects()
        {
            MotionController mc = Drive();
            MCObject statusword = mc.getObjectByIndex("0x6041", "0x00");
            MCObject digitalOutputs = mc.getObjectByIndex("0x60FE", "0x01");
            ObservableCollection<MCObjectIOResult> results = new ObservableCollection<MCObjectIOResult>();

            // Save of TPDO 1's mapping: the PDO is made invalid (COB-ID bit 31), emptied, mapped
            // (index << 16 | subindex << 8 | bits), counted, and made valid again.
            uint u32CobId = _dt.getNumericValueU32(mc.getObjectByIndex("0x1800", "0x01").Value) & 0x7FFFFFFF;
            results.Add(Write(mc, "0x1800", "0x01", (u32CobId | 0x80000000).ToString()));
            results.Add(Write(mc, "0x1A00", "0x00", "0"));
            byte i = 1;
            foreach (MCObject mapped in new[] { statusword, digitalOutputs })
            {
                uint u32Mapping = (uint)(_dt.getNumericValueU8(mapped.DataByteSize) * 8) + ((uint)_dt.getNumericValueU8(mapped.SubIndex) << 8) + ((uint)_dt.getNumericValueU16(mapped.Index) << 16);
                results.Add(Write(mc, "0x1A00", "0x0" + i++, u32Mapping.ToString()));
            }
            results.Add(Write(mc, "0x1A00", "0x00", "2"));
            results.Add(Write(mc, "0x1800", "0x01", u32CobId.ToString()));
            Assert.Empty(mc.getErrorsfromIOResult(results));
            mc.setControllerNetworkValues(mc.getObjectsfromIOResult(results));

            // Upload: each entry read from the drive leads back to the object it maps.
            Assert.Equal(2, _dt.getNumericValueU8(mc.readMCObjectFromNetworkConfirmed("0x1A00", "0x00").Object.Value));
            for (i = 1; i <= 2; i++)
            {
                uint u32Entry = _dt.getNumericValueU32(mc.readMCObjectFromNetworkConfirmed("0x1A00", "0x0" + i).Object.SyncValue);
                ushort u16Index = (ushort)(u32Entry >> 16);
                byte u8SubIndex = (byte)((u32Entry & 0xFF00) >> 8);
                MCObject found = mc.getObjectByIndex("0x" + u16Index.ToString("X"), "0x" + u8SubIndex.ToString("X"));
                Assert.Same(i == 1 ? statusword : digitalOutputs, found);
            }
            Assert.Equal(0u, _dt.getNumericValueU32(mc.readMCObjectFromNetwork("0x1800", "0x01").Value) & 0x80000000);
        }

        [Fact]
        public void AnInhibitTimeTheDriveCannotHoldIsReportedAndLeftUnsaved()
        {
            MotionController mc = Drive();
            MCObject cobId = mc.getObjectByIndex("0x1801", "0x01");
            MCObject inhibitTime = mc.getObjectByIndex("0x1801", "0x03");

            // Two saves of TPDO 2's inhibit time (ms, the drive holds 100 µs units), each with
            // the PDO made invalid meanwhile: 5 ms, then 6554 ms, which the drive's 16 bits can't hold.
            ushort u16SyncInhibitTime = 0;
            ObservableCollection<MCObjectErrorInfo> errors = null;
            foreach (ushort u16InhibitTime in new ushort[] { 5, 6554 })
            {
                ObservableCollection<MCObjectIOResult> results = new ObservableCollection<MCObjectIOResult>();
                cobId.Value = (_dt.getNumericValueU32(cobId.Value) | 0x80000000).ToString();
                results.Add(mc.writeMCObjectToNetworkConfirmed(cobId));
                inhibitTime.Value = (u16InhibitTime * 10).ToString();
                MCObjectIOResult inhibitResult = mc.writeMCObjectToNetworkConfirmed(inhibitTime);
                u16SyncInhibitTime = (ushort)(_dt.getNumericValueU16(inhibitResult.Object.SyncValue) / 10);
                results.Add(inhibitResult);
                cobId.Value = (_dt.getNumericValueU32(cobId.Value) & 0x7FFFFFFF).ToString();
                results.Add(mc.writeMCObjectToNetworkConfirmed(cobId));
                errors = mc.getErrorsfromIOResult(results);
                mc.setControllerNetworkValues(mc.getObjectsfromIOResult(results));
            }

            // The refused write is listed, the drive keeps 5 ms and so does the page's drive copy:
            // the review row of the inhibit time stays unsynchronized (6554 against 5).
            MCObjectErrorInfo error = Assert.Single(errors);
            Assert.Equal("0x1801", error.Index);
            Assert.Equal("0x03", error.SubIndex);
            Assert.Equal(5, u16SyncInhibitTime);
            Assert.Equal(50, _dt.getNumericValueU16(mc.readMCObjectFromNetwork(inhibitTime).Value));
            Assert.Equal(0u, _dt.getNumericValueU32(mc.readMCObjectFromNetwork(cobId).Value) & 0x80000000);
        }
    }
}
