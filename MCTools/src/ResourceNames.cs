/*
 * Relative paths to small icon images, all under ../Resources/. Names and files do not always
 * match word for word: DeleteImage points to remove.png and SaveFileIcon to file_save.png.
 */
using System;
namespace MCTools
{
    class ResourceNames
    {
        internal const String WarningImage = "../Resources/warning_small.png";
        internal const String PlayImage = "../Resources/play.png";
        internal const String StopImage = "../Resources/stop.png";
        internal const String AddImage = "../Resources/add.png";
        internal const String DeleteImage = "../Resources/remove.png";
        internal const String SaveFileIcon = "../Resources/file_save.png";
        internal const String RefreshImage = "../Resources/refresh.png";
        internal const String DriveUploadImage = "../Resources/drive_upload.png";
        internal const String DriveDownloadImage = "../Resources/drive_download.png";
    }
}
