/*
 * Exercises ActiveDirectory's connect, enumerate, group-membership and error paths against an LDAP
 * server run by a node script. StandInDomainController is an xUnit class fixture, so it is built
 * once for the DirectoryTests class. It finds the script by walking up from the test assembly,
 * starts it on a free loopback port, exposes the address as Server, and kills the process in
 * Dispose. Each test builds LDAP paths from Server and binds with the fixture's Password. The
 * group test relies on the server keeping membership changes between calls.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace NetworkManagement.Tests
{
    /// <summary>
    /// Runs the stand-in domain controller (stubs/ldap/server.js) on a free loopback port.
    /// </summary>
    public class StandInDomainController : IDisposable
    {
        public const string Password = "Test-Pa55";
        public readonly string Server;
        readonly Process Node;

        public StandInDomainController()
        {
            string Root = Path.GetDirectoryName(typeof(StandInDomainController).Assembly.Location);
            // Walks up one directory per pass until a folder holding stubs/ldap/server.js is
            // found; if no ancestor has it, GetDirectoryName eventually yields null and
            // Path.Combine throws.
            while (!File.Exists(Path.Combine(Root, "stubs", "ldap", "server.js")))
                Root = Path.GetDirectoryName(Root.TrimEnd(Path.DirectorySeparatorChar));

            // Binding to port 0 makes the OS choose an unused port, which is read back and then
            // released so the node process can bind it.
            TcpListener Free = new TcpListener(IPAddress.Loopback, 0);
            Free.Start();
            int Port = ((IPEndPoint)Free.LocalEndpoint).Port;
            Free.Stop();

            // The port and password go to the script as arguments, and the working directory is
            // Root so the relative script path resolves.
            Node = Process.Start(new ProcessStartInfo("node", "stubs/ldap/server.js " + Port + " " + Password)
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Node.StandardOutput.ReadLine(); // "listening on ..." once it accepts connections
            Server = "127.0.0.1:" + Port;
        }

        public void Dispose()
        {
            // Runs once all tests in the class have finished, ending the node process.
            Node.Kill();
        }
    }

    public class DirectoryTests : IClassFixture<StandInDomainController>
    {
        readonly ActiveDirectory AD = new ActiveDirectory();
        readonly string Server;
        const string Password = StandInDomainController.Password;
        const string Group = "CN=Staff,CN=Users,DC=example,DC=com";

        public DirectoryTests(StandInDomainController DomainController)
        {
            Server = DomainController.Server;
        }

        // The path cmdConnect_Click builds from the form.
        string DomainPath()
        {
            return "LDAP://" + Server + "/" + AD.DotToDC("example.com");
        }

        [Fact]
        public void ConnectBindsOnlyWithTheAdministratorPassword()
        {
            DirectoryEntry ADConnection = AD.Connect(DomainPath(), Password);
            Assert.NotNull(ADConnection);
            ADConnection.Close();

            // A failed bind is reported as a null return, not an exception.
            Assert.Null(AD.Connect(DomainPath(), "wrong"));
        }

        [Fact]
        public void EnumerateComputersGivesEachComputersCN()
        {
            DirectoryEntry ADConnection = AD.Connect(DomainPath(), Password);
            ArrayList Names = new ArrayList();
            foreach (SearchResult Computer in AD.EnumerateComputers(ADConnection))
            {
                // As cmdEnumComputers_Click cuts the CN from the path.
                string PathRAW = Computer.Path.ToString();
                // Takes the text between the first CN= and the first comma, so for a path ending
                // in /CN=PC01,CN=Computers,... the result is PC01.
                Names.Add(PathRAW.Substring(PathRAW.IndexOf("CN=") + 3, (PathRAW.IndexOf(",")) - (PathRAW.IndexOf("CN=") + 3)));
            }
            ADConnection.Close();

            // Sorting makes the check independent of the order the search returns results in.
            Assert.Equal(new[] { "PC01", "PC02", "PC03" }, Names.Cast<string>().OrderBy(n => n));
        }

        [Fact]
        public void EnumerateUsersFindsTheUsers()
        {
            DirectoryEntry ADConnection = AD.Connect(DomainPath(), Password);
            string[] Paths = AD.EnumerateUsers(ADConnection).Cast<SearchResult>().Select(u => u.Path).ToArray();
            ADConnection.Close();

            Assert.Contains(Paths, p => p.Contains("CN=Jo Smith,CN=Users"));
            Assert.Contains(Paths, p => p.Contains("CN=Sam Brown,CN=Users"));
            Assert.Contains(Paths, p => p.Contains("CN=Administrator,CN=Users"));
            // Computer objects must not be returned by the user search.
            Assert.DoesNotContain(Paths, p => p.Contains("CN=PC01,CN=Computers"));
        }

        [Fact]
        public void GroupMembersAreAddedThenRemoved()
        {
            string GroupPath = "LDAP://" + Server + "/" + Group;
            string Sam = "CN=Sam Brown,CN=Users,DC=example,DC=com";

            // AddUsersToGroup takes one DN string, while RemoveUsersFromGroup takes an ArrayList
            // of DNs.
            AD.AddUsersToGroup(Sam, GroupPath, Password);
            Assert.Contains(Sam, Members(GroupPath));

            AD.RemoveUsersFromGroup(new ArrayList { Sam }, GroupPath, Password);
            // Adding then removing must leave the group with only its starting member, so a failed
            // run can leave Sam in the group for later runs.
            Assert.Equal(new[] { "CN=Jo Smith,CN=Users,DC=example,DC=com" }, Members(GroupPath));
        }

        [Fact]
        public void WrongPasswordIsNotAnError()
        {
            // The test passes only if neither call throws when the bind fails.
            AD.DisableUserAccount("LDAP://" + Server + "/CN=Jo Smith,CN=Users,DC=example,DC=com", "wrong");
            AD.RemoveUsersFromGroup(new ArrayList { "CN=Jo Smith,CN=Users,DC=example,DC=com" }, "LDAP://" + Server + "/" + Group, "wrong");
        }

        [Fact]
        public void FailuresReturnTheErrorMessage()
        {
            DirectoryEntry ADConnection = AD.Connect(DomainPath(), Password);
            userAccountDetails User = new userAccountDetails();
            User.SetUsername("newuser");
            // Both calls report failure through their returned string rather than by throwing.
            string Added = AD.ADDUsers(User, ADConnection, "example.com");
            string Attribute = AD.AddAttributeToAD("example.com", "CN=Jo Smith", "SetPassword", "x", Password, ADConnection, "");
            ADConnection.Close();

            // The stand-in does not add entries, and "CN=Jo Smith" has no ",DC=" to cut at.
            Assert.Equal("Connect Error", Added);
            // The returned text is the Substring exception's message, showing the exception is
            // caught and its message returned.
            Assert.StartsWith("Length cannot be less than zero", Attribute);
        }

        string[] Members(string GroupPath)
        {
            DirectoryEntry Entry = AD.Connect(GroupPath, Password);
            // Reads the multi-valued member attribute of the group as DN strings.
            string[] Values = Entry.Properties["member"].Cast<string>().ToArray();
            Entry.Close();
            return Values;
        }
    }
}
