/*
 * Filesystem helpers that report success as a bool instead of throwing, plus Windows common-dialog
 * pickers for folders and files. try_get_a_empty_directory chains the other helpers: it creates
 * the directory when it is missing, then deletes the files directly inside it.
 */
using System.Collections.Generic;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.IO;

namespace FenneTro
{
    public class IO_Handler
    {
        public static bool try_create_a_directory(string path)
        {
            try
            {
                // The full path is discarded; the call only rejects malformed paths, which throw
                // here.
                Path.GetFullPath(path);
            }
            catch
            {
                return false;
            }

            DirectoryInfo di = new DirectoryInfo(path);
            if (di.Exists)
            {
                return true;
            }
            else
            {
                try
                {
                    // DirectoryInfo.Create also creates any missing parent directories.
                    di.Create();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true for an existing file without touching it; otherwise it creates the parent
        /// directory when needed and an empty file.
        /// </summary>
        public static bool try_create_a_file(string path)
        {
            try
            {
                Path.GetFullPath(path);
            }
            catch
            {
                return false;
            }

            FileInfo fi = new FileInfo(path);
            if (fi.Exists)
            {
                return true;
            }
            else
            {
                if (!fi.Directory.Exists)
                {
                    try
                    {
                        fi.Directory.Create();
                    }
                    catch
                    {
                        return false;
                    }
                    
                }

                try
                {
                    // Disposing the returned stream at once closes the handle, leaving a
                    // zero-length file that is not held open.
                    File.Create(path).Dispose();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

       
               
        /// <summary>
        /// Deletes only the files directly in the directory; subdirectories and their contents
        /// stay. A missing directory, or a file that can't be deleted, returns false, and files
        /// deleted before the failure stay deleted.
        /// </summary>
        public static bool try_clear_a_directory(string path)
        {
            try
            {
                // Specify the directory you want to manipulate.
                DirectoryInfo di = new DirectoryInfo(path);
                foreach (FileInfo fi in di.GetFiles())
                {
                    fi.Delete();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Lets the user pick several folders; output_directory stays null when the dialog is
        /// cancelled.
        /// </summary>
        public static bool try_select_directories(out IEnumerable<string> output_directory)
        {
            output_directory = null;
            // Create a new instance of the CommonOpenFileDialog class.
            using (CommonOpenFileDialog folderDlg = new CommonOpenFileDialog())
            {
                folderDlg.IsFolderPicker = true;
                folderDlg.Multiselect = true;
                if (folderDlg.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    output_directory = folderDlg.FileNames;
                    return true;

                }
            }
            return false;
        }
        /// <summary>
        /// Lets the user pick one file; f is null when the dialog is cancelled.
        /// </summary>
        public static bool try_select_a_file(out string f)
        {
            // Create a new instance of the CommonOpenFileDialog class.
            using (CommonOpenFileDialog fileDlg = new CommonOpenFileDialog())
            {
                fileDlg.IsFolderPicker = false;
                fileDlg.Multiselect = false;
                if (fileDlg.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    f = fileDlg.FileName;
                    return true;

                }
            }
            f = null;
            return false;
        }
        

        /// <summary>
        /// True only when the directory exists or was created and all its top-level files were
        /// deleted.
        /// </summary>
        public static bool try_get_a_empty_directory(string path)
        {
            if(try_create_a_directory(path))
            {
                return try_clear_a_directory(path);
            }
            else
            {
                return false;
            }
        }

    }

     
         
}
