/*
 * Gives a CAN-typed view of the native node that is also passed to the base class.
 */
namespace COMMNETAPI
{
	public class cCOMMNETAPICANNode : cCOMMNETAPINode
	{
        unsafe internal cCOMMNETAPICANNode(INode** canNode) : base(canNode)
        {
            bool isConstructed = false;
            try
            {
                _canNode = (CANNode*)*canNode;
                isConstructed = true;  // Construction completed without exceptions
            }
            finally
            {
                if (!isConstructed)
                {
                    // Runs only if the pointer cast above threw, so the partly built node is
                    // released before the exception leaves the constructor.
                    this.Dispose(true);
                }
            }
        }

		public override ENodeTypeManaged NodeTypeGet()
		{
			return ENodeTypeManaged.CAN;
		}
		
		unsafe private CANNode* _canNode;
	}
}
