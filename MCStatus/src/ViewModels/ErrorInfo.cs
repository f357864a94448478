/*
 * Plain pair of error code text and description, one per stored drive error, shown in the errors
 * grid.
 */
namespace MCStatus.ViewModels
{
    public class ErrorInfo
    {
        public ErrorInfo(string sErrorCode, string sErrorDescription)
        {
            this.ErrorCode = sErrorCode;
            this.ErrorDescription = sErrorDescription;
        }

        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
    }
}
