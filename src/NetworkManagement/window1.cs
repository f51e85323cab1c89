/*
 * Drives the main window: a connect panel that binds to Active Directory and a computers panel
 * that lists computer objects and writes a shutdown batch file. The directory connection lives in
 * the static ADConnection field, set by the Connect button and read by the enumeration handler,
 * with null meaning not connected. The message shown after a script is saved goes to a
 * ScreenMessage window kept in the static Out field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.DirectoryServices;
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.DirectoryServices.ActiveDirectory;

namespace NetworkManagement
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>

    public partial class Window1 : Window
    {
        /// <summary>
        /// Static, so every Window1 shares it; the constructor nulls this initial empty entry so
        /// the handlers see the not-connected state.
        /// </summary>
        public static DirectoryEntry ADConnection = new DirectoryEntry();

        ActiveDirectory AD = new ActiveDirectory();
        /// <summary>
        /// Created up front so Close can be called on it before any message has been shown.
        /// </summary>
        public static Printer_Installer.ScreenMessage Out = new Printer_Installer.ScreenMessage();

        public Window1()
        {
            ADConnection = null;
            InitializeComponent();
        }
        /// <summary>
        /// The button caption holds the state: "Connect" binds using the server, domain and
        /// password fields, and any other caption closes the connection and unlocks the fields. A
        /// failed bind only changes the status label and leaves the fields editable.
        /// </summary>
        private void cmdConnect_Click(object sender, RoutedEventArgs e)
        {
            
            if (cmdConnect.Content.ToString().ToUpper() == "CONNECT")
            {
                string DC = AD.DotToDC(txtDomain.Text);  //Convert from example.com to dc=example,dc=com
                ADConnection = AD.Connect("LDAP://" + txtServerName.Text + "/" + DC, txtPassword.Password);
                if (ADConnection == null)
                {
                    lblConnectedStatus.Content = "Incorrect Details, try again";

                }
                else
                {
                    txtDomain.IsEnabled = false;
                    txtPassword.IsEnabled = false;
                    txtServerName.IsEnabled = false;
                    txtUsername.IsEnabled = false;

                    lblConnectedStatus.Content = "Connected";
                    cmdConnect.Content = "Disconnect";
                }
            }
            else //Disconnect from AD
            {
                ADConnection.Close();                
                ADConnection = null; 

                txtDomain.IsEnabled = true;                
                txtPassword.IsEnabled = true;                
                txtServerName.IsEnabled = true;                
                txtUsername.IsEnabled = true;

                lblConnectedStatus.Content = "Not Connected";
                cmdConnect.Content = "Connect";
            }
        }

        private void cmdConnectToAD_Click(object sender, RoutedEventArgs e)
        {
            //*-¬  Change GUI Settings  ¬-*\\

            GridComputer.Visibility = Visibility.Hidden;
            GridConnect.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Prefills the connect form with this machine's DNS suffix, the logged-on user and the
        /// local machine name as the default server.
        /// </summary>
        private void GridConnect_Initialized(object sender, EventArgs e)
        {
            txtDomain.Text = NetworkInfo.DisplayDnsSuffix();
            txtUsername.Text = System.Environment.UserName;
            txtServerName.Text = System.Environment.MachineName;
        }
        private void cmdAdminComputers_Click(object sender, RoutedEventArgs e)
        {
            //*-¬ Change GUI Settings ¬-*\\
            
            GridConnect.Visibility = Visibility.Hidden;
            GridComputer.Visibility = Visibility.Visible;
        }        

        private void cmdEnumComputers_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first means a refused enumeration leaves the list empty rather than stale.
            lstComputers.Items.Clear();
            if (ADConnection == null)
            {
                MessageBox.Show("Please connect to an Active Directory server before clicking this");
                return;
            }

            //*-¬ Enumerate computers and add to list ¬-*\\
            SearchResultCollection ComputersFound;
            ComputersFound = AD.EnumerateComputers(ADConnection);
            
            foreach (SearchResult Computer in ComputersFound)
            {
                string PathRAW = Computer.Path;
                string CN = PathRAW.Substring(PathRAW.IndexOf("CN=") + 3, (PathRAW.IndexOf(",")) - (PathRAW.IndexOf("CN=") +3));
                lstComputers.Items.Add(CN);
            }
            // The search results hold unmanaged resources and are released once the names are
            // copied.
            ComputersFound.Dispose();
        }

        private void cmdRemoveCompFromList_Click(object sender, RoutedEventArgs e)
        {
            lstComputers.Items.Remove(lstComputers.SelectedItem);
        }

        /// <summary>
        /// Copies the listed names, asks for a save path, falling back to C:\Shutdown.bat when the
        /// dialog is not confirmed, writes the script and then empties the list, so the next script
        /// needs a fresh enumeration.
        /// </summary>
        private void cmdCreateShutDownScript_Click(object sender, RoutedEventArgs e)
        {
            if (lstComputers.Items.Count > 0)
            {
                ArrayList ComputerList = new ArrayList();
                for (int i = 0; i < lstComputers.Items.Count; i++)
                {
                    ComputerList.Add(lstComputers.Items.GetItemAt(i));
                }

                MessageBox.Show("Please select a location to save the script");
                string SavePath = FileManagement.GetSaveLocation(@"C:\Shutdown.bat", "BAT Files|*.bat");

                //*-¬ Create script to shutdown ¬-*\\
                AD.ScriptComputerShutDown(ComputerList, SavePath);
                    
                //*-¬ Show message to admin ¬-*\\
                // A closed window cannot be shown again, so each script gets a new message window.
                Out.Close();
                Out = new Printer_Installer.ScreenMessage();
                Out.Text.Text = "Script saved at " + SavePath;
                Out.Show();
                lstComputers.Items.Clear();
            }
            else
            {
                MessageBox.Show("Please enumerate computers before clicking this");
            }
        }

        /// <summary>
        /// Drops the static connection and the helper references and closes the message window
        /// before closing the main window.
        /// </summary>
        private void cmdExit_Click(object sender, RoutedEventArgs e)
        {
            ADConnection = null;
            Out.Close();
            AD = null;
            this.Close();
        }
    }
}
