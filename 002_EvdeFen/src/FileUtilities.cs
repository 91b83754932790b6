/*
 * Sums the sizes and finds the newest write time of all files under a folder, including every
 * subfolder; each call rescans the whole tree.
 */
using System;
using System.IO;
using System.Linq;

namespace EvdeFen
{
    public class FileUtilities
    {
        public static String GetFolderSize(String folderName)
        {
            long filesize = 0;

            String[] fileName = Directory.GetFiles(folderName,"*.*",SearchOption.AllDirectories);
            
            foreach (String s in fileName)
            {
                FileInfo fi = new FileInfo(s);
                filesize += fi.Length;
            }
            // The "###,###" format groups digits with the current culture's separator, so 1234567
            // gives "1,234,567" in en-US, and a total of zero gives an empty string because the
            // format has no required digit.
            return filesize.ToString("###,###");
        }

        public static DateTime GetLastTouched(String folderName)
        {
            String[] fileName = Directory.GetFiles(folderName, "*.*", SearchOption.AllDirectories);
            // First() throws InvalidOperationException when the folder tree holds no files.
            DateTime dtLatest = File.GetLastWriteTime(fileName.First());
            DateTime dtNext;
            
            foreach (String s in fileName)
            {
                dtNext = File.GetLastWriteTime(s);
                if (dtNext > dtLatest) dtLatest = dtNext;
            }
            return dtLatest;
        }

        public static int GetFolderSizeInMB(String folderName)
        {
            long filesize = 0;

            String[] fileName = Directory.GetFiles(folderName, "*.*", SearchOption.AllDirectories);

            foreach (String s in fileName)
            {
                FileInfo fi = new FileInfo(s);
                filesize += fi.Length;
            }
            // Uses decimal megabytes with integer division, so 2,500,000 bytes gives 2.
            return (int)(filesize / 1000000);
        }

    }
}
