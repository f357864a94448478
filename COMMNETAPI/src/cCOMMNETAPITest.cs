/*
 * Rest of cCOMMNETAPITest: the test status event handler and the handles that keep the test's
 * handlers alive while the native test holds them (one per event; attaching again replaces it).
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace COMMNETAPI
{
    public abstract partial class cCOMMNETAPITest
    {
        public void AttachTestStatusEventHandler(TestStatusEventHandlerDelegate testStatusEventHandler)
        {
            AttachEventHandler(ETestEvent.TestStatus, testStatusEventHandler);
        }

        unsafe internal void AttachEventHandler(ETestEvent eEvent, Delegate eventHandler)
        {
            GCHandle handle = GCHandle.Alloc(eventHandler);
            int i = _iTest->SetEventHandler(eEvent, GCHandle.ToIntPtr(handle));

            if (i != 0)
            {
                handle.Free();
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPITest::Attach" + eEvent + "EventHandler: " + _errHandler.getErrorString((uint)i));
            }

            GCHandle old;
            if (_dGCHandles.TryGetValue((uint)eEvent, out old))
            {
                old.Free();
            }
            _dGCHandles[(uint)eEvent] = handle;
        }

        /// <summary>
        /// Unsets every handler on the native test, then frees and forgets its handle.
        /// </summary>
        unsafe private void CloseAllGCHandle()
        {
            foreach (KeyValuePair<uint, GCHandle> handle in _dGCHandles)
            {
                _iTest->SetEventHandler((ETestEvent)handle.Key, IntPtr.Zero);
                handle.Value.Free();
            }
            _dGCHandles.Clear();
        }
    }
}
