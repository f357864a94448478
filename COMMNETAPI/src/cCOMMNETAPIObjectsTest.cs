/*
 * Rest of cCOMMNETAPIObjectsTest: the objects (index, subindex, value) the last run proposes.
 */
using System;
using System.Collections.Generic;

namespace COMMNETAPI
{
    public abstract partial class cCOMMNETAPIObjectsTest
    {
        /// <summary>
        /// A new list on each read; empty until a run has ended successfully.
        /// </summary>
        unsafe public List<tProposedObjectManaged> ProposedObjects
        {
            get
            {
                List<tProposedObjectManaged> proposedObjects = new List<tProposedObjectManaged>();
                uint u32Count = _iObjectsTest->ProposedObjectsCount();
                for (uint u = 0; u < u32Count; u++)
                {
                    tProposedObjectManaged proposedObject;
                    int i = _iObjectsTest->ProposedObjectGet(u, out proposedObject.u32ObjectIndex, out proposedObject.u8ObjectSubindex, out proposedObject.i64ObjectValue);

                    if (i != 0)
                    {
                        throw new Exception("COMMNETAPI. Error in cCOMMNETAPIObjectsTest::ProposedObjects: " + _errHandler.getErrorString((uint)i));
                    }
                    proposedObjects.Add(proposedObject);
                }
                return proposedObjects;
            }
        }
    }
}
