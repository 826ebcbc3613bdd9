// Replacement for WindowsAPICodePack's CommonOpenFileDialog, which is not served: the members
// FenneTro calls, over Windows Forms' FolderBrowserDialog and OpenFileDialog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }
        public IEnumerable<string> FileNames { get; private set; } = new string[0];
        public string FileName => FileNames.FirstOrDefault();

        /// <summary>
        /// Windows Forms picks one folder at a time, so a folder picker gives one name.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                    FileNames = new[] { dialog.SelectedPath };
                }
            }
            else
            {
                using (var dialog = new OpenFileDialog { Multiselect = Multiselect })
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                    FileNames = dialog.FileNames;
                }
            }
            return CommonFileDialogResult.Ok;
        }

        /// <summary>
        /// The Windows Forms dialogs are released as each ShowDialog ends: nothing is left to free.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
