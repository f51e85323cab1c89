/*
 * Wraps Active Directory administration for the management window: binding to directory entries,
 * creating users, switching the account-disabled flag, changing group membership, searching for
 * computers and users, and changing the tombstone lifetime over a raw LDAP connection. Most
 * operations bind through Connect, which authenticates as the administrator account with the
 * supplied password and returns null on any failure, so callers check for null before use. The
 * tombstone change goes through LDAPConnect instead and uses the current Windows credentials.
 * Helpers turn a DNS domain into a dc= path, shorten computer names and write a batch file of
 * shutdown commands through Text.Append.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.DirectoryServices;
using System.Collections;
using System.DirectoryServices.Protocols;
using System.DirectoryServices.ActiveDirectory;

namespace NetworkManagement
{
    /// <summary>
    /// Holds no per-call state of its own; the window keeps the connection and passes it in, or the
    /// methods bind for themselves through Connect.
    /// </summary>
    class ActiveDirectory
    {
        static Object lockerCrypt = new Object();
        static Object lockerAdd = new Object();

        #region AD Functions
        
        /// <summary>
        /// Binds to strPath as the administrator account with Secure authentication, and returns
        /// the live entry or null; the caller owns a non-null result and must close it.
        /// </summary>
        public DirectoryEntry Connect(String strPath, String AdminPswd)
        {
            //*-¬ AD connect function for simple connections ¬-*\\

            DirectoryEntry ConnectEntry = null;
            try
            {
                ConnectEntry= new DirectoryEntry(strPath);
                ConnectEntry.Username = "administrator";
                ConnectEntry.Password = AdminPswd;
                ConnectEntry.AuthenticationType = AuthenticationTypes.Secure;
                // Constructing a DirectoryEntry does not contact the server, so loading the
                // property cache here is what makes a wrong path or password throw inside this try
                // and become a null return.
                ConnectEntry.RefreshCache();
                return ConnectEntry;
            }
            catch
            {
                if (ConnectEntry != null)
                    ConnectEntry.Dispose();
                return null;
            }
        }
        
        /// <summary>
        /// Finds a user under ADConnection, invokes the named ADSI method on it with InputToStore
        /// and commits. It returns "Attribute Added" on success or the exception message, so the
        /// caller always gets a string and never an exception.
        /// </summary>
        public string AddAttributeToAD(string Domain, string Address, string AttributeToSet, string InputToStore, string AdminPswd, DirectoryEntry ADConnection, string Pswd)
        {
            DirectoryEntry User = null;
            try
            {
                // For Address "CN=jsmith,DC=example,DC=com" this gives "CN=jsmith"; an Address
                // without ",DC=" makes IndexOf return -1, Substring throws, and that message is
                // returned.
                string Usercn = Address.Substring(0, Address.IndexOf(",DC="));
                User = ADConnection.Children.Find(Usercn, "user");

                User.Username = "administrator";
                User.Password = AdminPswd;
                User.AuthenticationType = AuthenticationTypes.Secure;

                // Invoke calls a method of the underlying ADSI object, so AttributeToSet must name
                // a method the user object supports, not an attribute to write.
                User.Invoke(AttributeToSet, InputToStore);
                User.CommitChanges();

                User.Close();

                return "Attribute Added";

            }
            catch (Exception e)
            {
                // The entry is closed on failure too, including when Find itself threw.
                if (User != null)
                    User.Close();
                return e.Message;
            }
        }

        /// <summary>
        /// Creates a user object named after the username directly under ADConnection, fills its
        /// naming, description, home folder and logon script attributes, commits, sets the password
        /// and, if flagged, clears the disabled bit. It returns "User Added: name" or the first
        /// exception's message; a failure after the first commit leaves the created object in the
        /// directory.
        /// </summary>
        public string ADDUsers(userAccountDetails user, DirectoryEntry ADConnection, string Domain)
        {
            //*-¬ Add user to AD ¬-*\\
            string ReturnValue = "";
            string Password = "";
            DirectoryEntries entries = ADConnection.Children;
            DirectoryEntry NewUser = null;
            try
            {                
                // The relative name uses the username, which SetUsername caps at 19 characters, so
                // the CN and sAMAccountName below carry the same value.
                NewUser = entries.Add("CN=" + user.getUserName(), "user");

                NewUser.Properties["name"].Add(user.getUserName());                         //CN and name
                NewUser.Properties["givenName"].Add(user.getFirstName());                  //Firstname
                NewUser.Properties["SN"].Add(user.getSurName());                            //Surname     
                NewUser.Properties["sAMAccountName"].Add(user.getUserName());               //Logon name/ AD username
                NewUser.Properties["userPrincipalName"].Add(user.getUserName() + "@" + Domain); //username@domain       
                NewUser.Properties["description"].Add(user.getDescription());               //description
                NewUser.Properties["homeDrive"].Add(user.getHomeDriveLetter());           //Home Drivve
                NewUser.Properties["HomeDirectory"].Add(user.getHomeFolderLocation());       //Home/Profile Folder Location
                NewUser.Properties["scriptPath"].Add(user.getLogonScript());                //Logon Scripts

         

                // None of the attributes above reach the server until this commit, so an invalid
                // value throws here and is reported through the catch.
                NewUser.CommitChanges();
                // The new user must exist in the directory before SetPassword can act on it.
                NewUser.Invoke("SetPassword", Password);                                    //Set Password

                NewUser.Close();

                //Enable account if flagged for enabled
                if (user.getEnabled() == true)
                    EnableUserAccount(NewUser);

                ADConnection.RefreshCache();
                ReturnValue = "User Added: " + user.getUserName();
            }
            catch (Exception e)
            {
                if (NewUser != null)
                    NewUser.Close();
                ReturnValue = e.Message;
            }
            return ReturnValue;
        }

        /// <summary>
        /// Clears bit 0x2 of userAccountControl and keeps every other flag, so 514 becomes 512. Any
        /// exception, including a missing or non-integer value, is swallowed, so the caller gets no
        /// sign of failure.
        /// </summary>
        public void EnableUserAccount(DirectoryEntry User)
        {
            try
            {
                //Off Bitwise status 0x02 to enable user account
                int exp = (int)User.Properties["userAccountControl"].Value;
                User.Properties["userAccountControl"].Value = exp & ~0x2;
                User.CommitChanges();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sets bit 0x2 and keeps all other flags, so 512 becomes 514. If the bind fails, nothing
        /// happens.
        /// </summary>
        public void DisableUserAccount(string LDAPUserPath, string AdminPassword)
        {
            // Binds straight to the user's own LDAP path; the finally closes that entry even when
            // the read or commit throws, and those exceptions still reach the caller.
            DirectoryEntry User = Connect(LDAPUserPath, AdminPassword);
            if (User == null)
                return;
            
            try
            {
                //On Bitwise status 0x02 to disable user account
                int exp = (int)User.Properties["userAccountControl"].Value;
                User.Properties["userAccountControl"].Value = exp | 0x2;
                User.CommitChanges();

                User.RefreshCache();
            }
            finally
            {
                User.Close();
            }
        }

        /// <summary>
        /// Binds to the group and adds UserPath as given to its member attribute. A failed bind
        /// does nothing, and errors during the commit are caught and the group entry closed, so the
        /// caller is not told either way.
        /// </summary>
        public void AddUsersToGroup(string UserPath, string GroupPath, string AdminPswd)
        {
            DirectoryEntry Group = Connect(GroupPath, AdminPswd);

            try
            {
                if (Group != null)
                {
                    //Add user to group
                    Group.Properties["member"].Add(UserPath);
                    Group.CommitChanges();
                    Group.Close();
                }
            }
            catch
            {
                Group.Close();
            }
        }

        /// <summary>
        /// Runs the LDAP filter over ADConnection and everything beneath it and returns every
        /// match; the caller owns the returned collection and disposes it, as
        /// cmdEnumComputers_Click does.
        /// </summary>
        private SearchResultCollection SearchAD(string SearchFilter, DirectoryEntry ADConnection)
        {
            //*-¬ Templete for search AD ¬-*\\
            DirectorySearcher Search = new DirectorySearcher(ADConnection);
            Search.Filter = SearchFilter;
            Search.SearchScope = System.DirectoryServices.SearchScope.Subtree;
            SearchResultCollection ADSearchResults = Search.FindAll();

            return ADSearchResults;
        }
        
        /// <summary>
        /// Returns every object of class computer under the connection; the collection must be
        /// disposed by the caller.
        /// </summary>
        public SearchResultCollection EnumerateComputers(DirectoryEntry ADConnection)
        {
            //*-¬ Enumerate computers ¬-*\\
            string CompSearch = "(&(objectClass=Computer))";
            SearchResultCollection Computers = SearchAD(CompSearch, ADConnection);
            return Computers;
        }

        public SearchResultCollection EnumerateUsers(DirectoryEntry ADConnection)
        {
            //*-¬ Enumerate users ¬-*\\
            // Computer objects also carry the user class, so they are left out.
            string UserSearch = "(&(objectClass=User)(!(objectClass=Computer)))";
            SearchResultCollection Users = SearchAD(UserSearch, ADConnection);
            return Users;
        }
        
        /// <summary>
        /// Removes each entry of Users, which must hold strings, from the group's member attribute,
        /// committing after every removal so earlier removals stay in place if a later one throws.
        /// A failed bind returns quietly; later exceptions reach the caller after the group entry
        /// is closed.
        /// </summary>
        public void RemoveUsersFromGroup(ArrayList Users, string Strgrp, string AdminPassword)
        {
            //*-¬ Connect to group ¬-*\\
            DirectoryEntry Group = Connect(Strgrp, AdminPassword);
            if (Group == null)
                return;

            //*-¬ Remove users from group ¬-*\\
            try
            {
                foreach (string User in Users)
                {                
                    Group.Properties["member"].Remove(User);
                    Group.CommitChanges();
                    // Reloads member from the server so the next Remove works on the current value
                    // list.
                    Group.RefreshCache();
                }
            }
            finally
            {
                //*-¬ Close connection ¬-*\\
                Group.Close();
            }
        }

        /// <summary>
        /// Replaces tombstoneLifetime on the Directory Service object in the configuration
        /// partition, over an LdapConnection to ServerName that uses the caller's Windows
        /// credentials rather than the administrator password. Days is sent as text without checks;
        /// a failed send returns "Error", while a failed Bind throws to the caller.
        /// </summary>
        public string tombstoneLifetime(string Days, string ServerName, string Domain)
        {
            //*-¬ Setup connection for Tombstone change ¬-*\\
            string TombDomain = DotToDC(Domain);
            TombDomain = TombDomain.ToUpper();
            // For Domain "example.com", DotToDC and ToUpper give DC=EXAMPLE,DC=COM, so the target
            // is CN=Directory Service,CN=Windows
            // NT,CN=Services,CN=Configuration,DC=EXAMPLE,DC=COM.
            string ConfigurationPath = "CN=Directory Service,CN=Windows NT,CN=Services,CN=Configuration," + TombDomain;

            LdapConnection AdConn = LDAPConnect(ServerName);
            AdConn.Bind();

            AdConn.SessionOptions.ProtocolVersion = 3;

            //*-¬ Modify tombstonelifetime ¬-*\\
            DirectoryAttributeModification DirAtrb = new DirectoryAttributeModification();
            DirAtrb.Name = "tombstoneLifetime";
            DirAtrb.Operation = DirectoryAttributeOperation.Replace;
            DirAtrb.Add(Days);

            ModifyRequest DirReq = new ModifyRequest(ConfigurationPath, DirAtrb);
            DirReq.Controls.Add(new ShowDeletedControl());

            //*-¬ Make request to AD and commit to DN ¬-*\\
            try
            {
                AdConn.SendRequest(DirReq);
                return "Sucessful: Tombstone life length is now " + Days + " days";
            }
            catch (Exception)
            {
                return "Error";
            }
            finally
            {
                // The connection is disposed on both the success and the error path.
                AdConn.Dispose();
            }
        }
        #endregion

        #region LDAP Connections v2
        
        /// <summary>
        /// Creates, but does not bind, a connection to _server that negotiates Kerberos or NTLM
        /// with the process's own credentials; the caller binds and disposes it.
        /// </summary>
        public LdapConnection LDAPConnect(string _server)
        {
            LdapConnection ldapConnection = new LdapConnection(new LdapDirectoryIdentifier(_server),
                System.Net.CredentialCache.DefaultNetworkCredentials, AuthType.Negotiate);            
            return ldapConnection;
        }
        #endregion

        #region Misc Tasks

        /// <summary>
        /// Starts with "dc=" and copies Domain one character at a time, replacing each dot with
        /// ",dc=". Tracing "example.com": "example" is copied, the dot at index 7 adds ",dc=", and
        /// "com" follows, giving dc=example,dc=com. Case is kept as typed.
        /// </summary>
        public string DotToDC(string Domain)
        {
            //*-¬ Convert Domain String ¬-*\\
            //Convert from example.com to dc=example,dc=com

            // Trailing dots (the DNS root, as in "example.com.") are left out.
            int Length = Domain.TrimEnd('.').Length;
            int i = 0;
            string CurrentChar;
            string NewStr = "dc=";
            while (i < Length)
            {
                CurrentChar = Domain.Substring(i, 1);
                while (CurrentChar == ".") // or some other delimiter
                {
                    NewStr += ",dc=";
                    i++;
                    CurrentChar = Domain.Substring(i, 1); // next char
                }
                i++;
                NewStr += CurrentChar;
            }
            return NewStr;
        }

        /// <summary>
        /// Returns the characters before the first dot, or the whole name when there is none:
        /// "PC01.example.local" gives "PC01" and ".local" gives an empty string.
        /// </summary>
        public string GetShortComputerName(string ComputerFullName)
        {
            //Convert from PC01.example.local to just PC01
            int Length = ComputerFullName.Length;
            int i = 0;
            string CurrentChar;
            string NewStr = "";
            while (i < Length)
            {
                CurrentChar = ComputerFullName.Substring(i, 1);
                if (CurrentChar == ".")
                    return NewStr;

                NewStr += CurrentChar;
                i++;
            }
            return NewStr;
        }

        /// <summary>
        /// Takes the text before the first backslash and the text between ", " and ",OU=";
        /// "EXAMPLE\CN=Smith, John,OU=Staff" gives "EXAMPLE John". Input missing any of these
        /// markers makes a Substring argument negative and throws.
        /// </summary>
        public string ReturnUsername_FromLdapPath(string Username)
        {
            //Convert from Domain\\Surname, Firstname to Domain Firstname
            string Domain = Username.Substring(0, Username.IndexOf("\\"));
            string FirstName = Username.Substring(Username.IndexOf(", ") + 2, ((Username.IndexOf(",OU=")) - (Username.IndexOf(", ") + 2)));
            Username = Domain + " " + FirstName;

            return Username;
        }

        /// <summary>
        /// ComputerList must hold strings. Text.Append reopens the file in append mode for each
        /// computer, so an empty list leaves no file at all after the delete.
        /// </summary>
        public void ScriptComputerShutDown(System.Collections.ArrayList ComputerList, string SavePath)
        {
            ArrayList ShutdownCommand = new ArrayList();
            //*-¬ Create Shutdown line\\
            //shutdown -m "\\ComputerName" -s

            //*-¬ Create BAT file to shutdown follow function ¬-*\\
            // An existing file is replaced, so the script holds only the listed computers.
            System.IO.File.Delete(SavePath);
            foreach (string PC in ComputerList)
            {
                // Writes one line per computer: "PC01" becomes shutdown -m "\\PC01" -s.
                Text.Append("shutdown -m \"\\\\" + PC + "\" -s", SavePath);
            }            
        }
        #endregion
    }   
}
