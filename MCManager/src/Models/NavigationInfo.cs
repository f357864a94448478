/*
 * Where a tree item navigates: the page (page_url) and the query it passes, ID (object_id, the
 * drive name) and Type.
 */
namespace MCManager.Models
{
    public class NavigationInfo
    {
        public NavigationInfo(string sObjectId, MotionControllerType type, string sPageUrl)
        {
            object_id = sObjectId;
            this.type = type;
            page_url = sPageUrl;
        }

        public string object_id { get; set; }

        public MotionControllerType type { get; set; }

        public string page_url { get; set; }
    }
}
