/*
 * Rest of cCOMMNETAPISinCosCalibrationTest: Stop and the handlers of the test's data events.
 */
using System;

namespace COMMNETAPI
{
    public partial class cCOMMNETAPISinCosCalibrationTest
    {
        /// <summary>
        /// Asks a running test to stop; its Run then throws "Test stopped by the user."
        /// </summary>
        unsafe public override void Stop()
        {
            int i = _sinCosCalibrationTest->Stop();

            if (i != 0)
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPISinCosCalibrationTest::Stop: " + _errHandler.getErrorString((uint)i));
        }

        public void AttachRealSinCosDataReceivedEventHandler(RealSinCosDataReceivedEventHandlerDelegate realSinCosDataReceivedEventHandler)
        {
            AttachEventHandler(ETestEvent.RealSinCosDataReceived, realSinCosDataReceivedEventHandler);
        }

        public void AttachIdealSinCosParametersCalculatedEventHandlerDelegate(IdealSinCosParametersCalculatedEventHandlerDelegate idealSinCosParametersCalculatedEventHandler)
        {
            AttachEventHandler(ETestEvent.IdealSinCosParametersCalculated, idealSinCosParametersCalculatedEventHandler);
        }

        public void AttachEstimatedSinCosParametersCalculatedEventHandlerDelegate(EstimatedSinCosParametersCalculatedEventHandlerDelegate estimatedSinCosParametersCalculatedEventHandler)
        {
            AttachEventHandler(ETestEvent.EstimatedSinCosParametersCalculated, estimatedSinCosParametersCalculatedEventHandler);
        }
    }
}
