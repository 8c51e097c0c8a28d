/*
 * Locates the capture folder under Unity's temporary cache path and lists the PNG images in it,
 * giving an empty array when that folder does not exist.
 */
using System.IO;
using UnityEngine;

namespace VelteRo
{
    public static class CaptureUtil
    {
        public static string CaptureDirectlyPath()
        {
            return Application.temporaryCachePath + "/" + ConstData.CAPTURE_DIRECTLY_NAME + "/";
        }

        public static FileInfo[] GetCaptureImageFileList()
        {
            string directlyPath = CaptureDirectlyPath();
            if (Directory.Exists(directlyPath) == false)
            {
                return new FileInfo[0];
            }
            DirectoryInfo dirInfo = new DirectoryInfo(directlyPath);
            // Only the folder itself is searched, not its subfolders.
            return dirInfo.GetFiles("*.png");
        }
    }
}
