/*
 * Gives a serial-typed view of the native node passed to the base class, and reports itself as a
 * Serial node.
 */
namespace COMMNETAPI
{
	public class cCOMMNETAPISerialNode : cCOMMNETAPINode
	{
        unsafe internal cCOMMNETAPISerialNode(INode** serialNode) : base(serialNode)
        {
            bool isConstructed = false;
            try
            {
                // Dereferences once: serialNode points to an INode pointer, which is reinterpreted
                // as a SerialNode pointer.
                _serialNode = (SerialNode*)*serialNode;
                isConstructed = true;  // Construction completed without exceptions
            }
            finally
            {
                if (!isConstructed)
                {
                    this.Dispose(true);
                }
            }
        }

		public override ENodeTypeManaged NodeTypeGet()
		{
			return ENodeTypeManaged.Serial;
		}

		unsafe private SerialNode* _serialNode;
	}
}
