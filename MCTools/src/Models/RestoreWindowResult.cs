/*
 * What the restore review window hands to the Motion window's apply command: the reviewed values
 * (each says whether its original or its user value goes to the drive) and whether the drive
 * should commit its parameters afterwards.
 */
using System.Collections.Generic;

namespace MCTools.Models
{
    public class RestoreWindowResult
    {
        public RestoreWindowResult(IEnumerable<ValueInfo> values, bool commitChanges)
        {
            Values = values;
            CommitChanges = commitChanges;
        }

        public IEnumerable<ValueInfo> Values { get; private set; }

        public bool CommitChanges { get; private set; }
    }
}
