/*
 * Rest of cCOMMNETAPIChannel: the nodes found on the channel, each wrapped once as a CAN or serial
 * node so that every caller gets the same node object, and the release of the channel's handles.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace COMMNETAPI
{
    public partial class cCOMMNETAPIChannel
    {
        /// <summary>
        /// Node wrappers by native node pointer.
        /// </summary>
        private readonly Dictionary<IntPtr, cCOMMNETAPINode> _dNodes = new Dictionary<IntPtr, cCOMMNETAPINode>();

        /// <summary>
        /// The nodes on the channel, in the order the native channel lists them.
        /// </summary>
        unsafe public List<cCOMMNETAPINode> NodesGet()
        {
            List<cCOMMNETAPINode> nodes = new List<cCOMMNETAPINode>();
            uint u32Count = _iChannel->NodesCountGet();
            for (uint u = 0; u < u32Count; u++)
            {
                nodes.Add(NodeGet(_iChannel->NodeGet(u)));
            }
            return nodes;
        }

        /// <summary>
        /// The node with the given ID; throws with the error text when the channel has none.
        /// </summary>
        unsafe public cCOMMNETAPINode GetNodeByID(byte u8NodeID)
        {
            INode* iNode = null;
            int i = _iChannel->NodeGetByID(u8NodeID, &iNode);

            if (i != 0)
            {
                throw new Exception("COMMNETAPI. Error in cCOMMNETAPIChannel::GetNodeByID: " + _errHandler.getErrorString((uint)i));
            }
            return NodeGet(iNode);
        }

        unsafe private cCOMMNETAPINode NodeGet(INode* iNode)
        {
            lock (_dNodes)
            {
                cCOMMNETAPINode node;
                if (!_dNodes.TryGetValue((IntPtr)iNode, out node))
                {
                    if (iNode->NodeTypeGet() == ENodeType.CAN)
                        node = new cCOMMNETAPICANNode(&iNode);
                    else
                        node = new cCOMMNETAPISerialNode(&iNode);
                    _dNodes.Add((IntPtr)iNode, node);
                }
                return node;
            }
        }

        private void CloseAllGCHandle()
        {
            foreach (GCHandle handle in _dGCHandles.Values)
            {
                handle.Free();
            }
            _dGCHandles.Clear();
        }
    }
}
