/*
 * Outcome of one confirmed read or write of a dictionary object: the object as it came back
 * (Value and SyncValue), and the error when the transfer failed.
 */
namespace MCManager.Models
{
    public class MCObjectIOResult
    {
        public MCObjectIOResult(MCObject obj)
        {
            Object = obj;
        }

        public MCObject Object { get; private set; }

        public bool ErrorFound { get; private set; }

        /// <summary>
        /// Set with the error; null while ErrorFound is false.
        /// </summary>
        public MCObjectErrorInfo ErrorInfo { get; private set; }

        internal void SetError(string sMessage)
        {
            ErrorFound = true;
            ErrorInfo = new MCObjectErrorInfo(Object, sMessage);
        }
    }

    /// <summary>
    /// Which object failed and why.
    /// </summary>
    public class MCObjectErrorInfo
    {
        public MCObjectErrorInfo(MCObject obj, string sErrorInfo)
        {
            Index = obj.Index;
            SubIndex = obj.SubIndex;
            Name = obj.Name;
            ErrorInfo = sErrorInfo;
        }

        public string Index { get; private set; }

        public string SubIndex { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The error message.
        /// </summary>
        public string ErrorInfo { get; private set; }
    }
}
