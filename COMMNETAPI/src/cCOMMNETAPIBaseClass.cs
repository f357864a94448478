/*
 * Wraps the native communication layer in one shared instance whose methods each call a single
 * native function and turn any nonzero return code into an Exception carrying the error handler's
 * text for that code. Callers reach it through Instance. The native side is started with
 * commNet_Init and stopped with commNet_Close, and driver libraries are loaded per type or all at
 * once before devices are scanned.
 */
using System;

namespace COMMNETAPI
{
	public partial class cCOMMNETAPIBaseClass
	{
		/// <summary>
		/// Always returns the one instance built when the type is first initialized; no other
		/// instance can be made because both constructors are private.
		/// </summary>
		public static cCOMMNETAPIBaseClass Instance
		{
			get 
			{
				return _instance; 
			}
		}
		
		
		public void commNet_Init()
		{
			int result = NativeMethods.comm_Init();
			
			if (result != 0)
			{
				throw new Exception("COMMNETAPI. Error in commNet_Init: " + _errHandler.getErrorString((uint)result));
			}
		}
	
	
		public void commNet_Close()
		{
			int result = NativeMethods.comm_Close();
			
			if (result != 0)
			{
				throw new Exception("COMMNETAPI. Error in commNet_Close: " + _errHandler.getErrorString((uint)result));
			}
		}
		
		
		public void commNet_LibLoad(EDriverTypeManaged eDriverTypeManaged)
		{
			// The cast keeps the numeric value, so each EDriverTypeManaged member must carry the
			// same number as its EDriverType counterpart.
			EDriverType eDriverType = (EDriverType)eDriverTypeManaged;
		
			int result = NativeMethods.comm_LibLoad(eDriverType);
			
			if (result != 0)
			{
				throw new Exception("COMMNETAPI. Error in commNet_LibLoad: " + _errHandler.getErrorString((uint)result));	
			}
		}
		
		
		public void commNet_LibUnload(EDriverTypeManaged eDriverTypeManaged)
		{
			EDriverType eDriverType = (EDriverType)eDriverTypeManaged;
		
			int result = NativeMethods.comm_LibUnload(eDriverType);
			
			if (result != 0)
			{
				throw new Exception("COMMNETAPI. Error in commNet_LibUnload: " + _errHandler.getErrorString((uint)result));	
			}
		}
		
		
		public void commNet_LibLoadAll()
		{
			int result = NativeMethods.comm_LibLoadAll();
			
			if (result != 0)
			{
				throw new Exception("COMMNETAPI. Error in commNet_LibLoadAll: " + _errHandler.getErrorString((uint)result));	
			}
		}
		
		
		public void commNet_LibUnloadAll()
		{
			int result = NativeMethods.comm_LibUnloadAll();
			
			if (result != 0)
			{
				throw new Exception("COMMNETAPI. Error in commNet_LibUnloadAll: " + _errHandler.getErrorString((uint)result));	
			}
		}

		
		public void commNet_ScanDevices()
		{
			int result = NativeMethods.comm_ScanDevices();
			
			if (result != 0)
			{
				throw new Exception("COMMNETAPI. Error in commNet_DevicesGet: " + _errHandler.getErrorString((uint)result));	
			}
		}

		
		private static readonly cCOMMNETAPIBaseClass _instance = new cCOMMNETAPIBaseClass();

		/// <summary>
		/// Static, yet set only by the private constructor; that constructor runs inside
		/// _instance's initializer, so the handler exists before any method can be reached through
		/// Instance.
		/// </summary>
		private static cCOMMNETAPIErrorHandler _errHandler;

		// Make the cCOMMNETAPIBaseClass un-copyable

		private cCOMMNETAPIBaseClass(cCOMMNETAPIBaseClass t)
		{
			throw new InvalidOperationException("cCOMMNETAPIBaseClass cannot be copy-constructed");
		}

		// Define a private constructor to prevent another instance creation
		// We can use this constructor to initialize all our needs!
		private cCOMMNETAPIBaseClass() 
		{
			_errHandler = new cCOMMNETAPIErrorHandler(); 
		} 
	}
}
