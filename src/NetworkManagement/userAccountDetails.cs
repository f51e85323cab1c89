/*
 * Holds the fields of one account to be created, filled through the Set methods and read by
 * ActiveDirectory.ADDUsers through the get methods. Defaults are empty strings, home drive "H:"
 * and Enabled true, which ADDUsers uses as they are when a setter is never called.
 */
using System.DirectoryServices;

namespace NetworkManagement
{
    public class userAccountDetails
    {        
        private string Firstname = "";
        private string Surname = "";
        private string Username = "";
        private string Description = "";
        private string LogonScript = "";        
        private string HomeDriveLetter = "H:";
        private string HomeFolderLocation = "";
        private bool Enabled = true;        

        public void SetFirstName(string firstname)
        {
            Firstname = firstname;            
        }

        public string getFirstName()
        {
            return Firstname;
        }

        public void SetSurName(string surname)
        {
            Surname = surname;            
        }

        public string getSurName()
        {
            return Surname;
        }

        /// <summary>
        /// A 25-character name keeps only its first 19 characters, and ADDUsers uses that shortened
        /// value for the CN, sAMAccountName and UPN alike; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public void SetUsername(string username)
        {
            if (username.Length > 19){
                Username = username.Substring(0, 19);
            }
            else{
                Username = username;
            }            
        }

        public string getUserName()
        {
            return Username;
        }

        public void SetDescription(string description)
        {
            Description = description;            
        }

        public string getDescription()
        {
            return Description;
        }

        public void SetLogonScript(string logonscript)
        {
            LogonScript = logonscript;            
        }

        public string getLogonScript() 
        {
            return LogonScript;
        }

        public void SetHomeDriveLetter(string homedriveletter)
        {
            HomeDriveLetter = homedriveletter;            
        }

        public string getHomeDriveLetter()
        {
            return HomeDriveLetter;
        }

        public void SetHomeFolderLocation(string homefolderlocation)
        {
            HomeFolderLocation = homefolderlocation;            
        }

        public string getHomeFolderLocation()
        {
            return HomeFolderLocation;
        }

        /// <summary>
        /// When false, ADDUsers skips EnableUserAccount and leaves the new account with the flags
        /// it was created with.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            Enabled = enabled;            
        }

        public bool getEnabled()
        {
            return Enabled;
        }
    }
}
