// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog on builds without
// that library: hands on to WinForms' FolderBrowserDialog (folder picker) or OpenFileDialog.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog : IDisposable
    {
        /// <summary>Where the dialog starts; ignored when the folder does not exist.</summary>
        public string InitialDirectory { get; set; }
        public bool IsFolderPicker { get; set; }

        /// <summary>The chosen folder (folder picker) or file.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            string start = Directory.Exists(InitialDirectory ?? string.Empty) ? InitialDirectory : null;
            using (FolderBrowserDialog folder = IsFolderPicker ? new FolderBrowserDialog { SelectedPath = start ?? string.Empty } : null)
            using (OpenFileDialog file = IsFolderPicker ? null : new OpenFileDialog { InitialDirectory = start ?? string.Empty })
            {
                if (((CommonDialog)folder ?? file).ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = folder?.SelectedPath ?? file.FileName;
                return CommonFileDialogResult.Ok;
            }
        }

        public void Dispose()
        {
        }
    }
}
