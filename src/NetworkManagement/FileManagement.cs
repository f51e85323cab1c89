/*
 * Shows Windows Forms file dialogs and turns the result into a path string. GetFileLocation
 * returns the chosen file or the marker "Cancel", which Text.GetRandomWordFromList checks for,
 * while GetSaveLocation returns the chosen path or a caller-supplied default and so never reports
 * a cancel.
 */
using System.Windows.Forms;

namespace NetworkManagement
{
    class FileManagement
    {
        public static string GetFileLocation(string Filter)
        {
            //*-¬ Save/Select file functions ¬-*\\
            //Used when deciding where to save items created

            OpenFileDialog OpenFileDialog = new OpenFileDialog();
            OpenFileDialog.Filter = Filter;
            OpenFileDialog.FilterIndex = 1;
            OpenFileDialog.RestoreDirectory = true;
            // Dialog results other than OK, Cancel, Abort and None fall through and return this
            // single space.
            string FileName = " ";
            System.Windows.Forms.DialogResult Result = OpenFileDialog.ShowDialog();
            
            if (Result == System.Windows.Forms.DialogResult.OK)
            {
                FileName = OpenFileDialog.FileName;
                return FileName;
            }
            else if (Result == System.Windows.Forms.DialogResult.Cancel)
            {
                return "Cancel";
            }
            else if (Result == System.Windows.Forms.DialogResult.Abort)
            {
                return "Cancel";
            }
            else if (Result == System.Windows.Forms.DialogResult.None)
            {
                return "Cancel";
            }

            return FileName;
        }

        /// <summary>
        /// Any result other than OK returns DefaultSaveLoc, so the caller cannot tell a cancel from
        /// a chosen path equal to the default.
        /// </summary>
        public static string GetSaveLocation(string DefaultSaveLoc, string Filter)
        {
            SaveFileDialog SaveFileDialog = new SaveFileDialog();
            SaveFileDialog.Filter = Filter;
            SaveFileDialog.FilterIndex = 1;
            SaveFileDialog.RestoreDirectory = true;            
            
            if (SaveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string FileName = SaveFileDialog.FileName;
                return FileName;
            }
            else
            {
                return DefaultSaveLoc;
            }
        }
    }
}
