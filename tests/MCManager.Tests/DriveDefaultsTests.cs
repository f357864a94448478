using CONTLIB;
using MCManager.Models;
using Xunit;

namespace MCManager.Tests
{
    /// <summary>
    /// Jobs that need the drive's own motor data, run on a scanned drive. The current loop page's
    /// view model holds WPF types, so the test makes its calls on the drive model and CONTLIB.
    /// </summary>
    public class DriveDefaultsTests
    {
        private static readonly DataTransformer _dt = new DataTransformer();

        [Fact]
        public void TheCurrentLoopIsDesignedFromTheMotorDataOfAScannedDrive()
        {
            MotionController mc = OnlineDrive.Drive();

            // LoopsCurrentViewModel.OnCalcController, design by motor parameters: phase resistance
            // (mOhm) and inductance (10 uH) from 0x2701, rated current (mA) from 0x6075, bus
            // voltage (mV) read from the drive's 0x6079; a 10 kHz current loop.
            double dRphase = _dt.getNumericValueU16(mc.getObjectByIndex("0x2701", "0x01").Value) / 1000.0;
            double dLphase = _dt.getNumericValueU16(mc.getObjectByIndex("0x2701", "0x02").Value) / 100000.0;
            double dRatedCurrent = _dt.getNumericValueU32(mc.getObjectByIndex("0x6075", "0x00").Value) / 1000.0;
            double dBusVoltage = _dt.getNumericValueU32(mc.readMCObjectFromNetwork("0x6079", "0x00").Value) / 1000.0;
            tCurrentLoopConstants ctrl = new tCurrentLoopConstants();
            CContLib.Instance.SetMotorParameters(dRphase, dLphase, dRatedCurrent);
            CContLib.Instance.SetSystemParameters(dBusVoltage);
            CContLib.Instance.SetSamplingTime(1.0 / 10000);
            CContLib.Instance.CurrentLoopTuning(1, 200, ref ctrl);

            Assert.True(ctrl.i16Kp > 0);
            Assert.True(ctrl.i16Ki > 0);
        }
    }
}
