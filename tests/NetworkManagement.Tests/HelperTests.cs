/*
 * Checks ActiveDirectory's offline helpers, the Text file and string utilities, and the
 * userAccountDetails name limit, with no server involved. Tests that touch files use fresh paths
 * from TempFile and delete them at the end.
 */
using System.Collections;
using System.IO;
using System.Linq;
using Xunit;

namespace NetworkManagement.Tests
{
    public class HelperTests
    {
        static string TempFile()
        {
            // GetTempFileName creates an empty file; deleting it leaves a unique unused path, so
            // the first write under test creates the file.
            string FileName = Path.GetTempFileName();
            File.Delete(FileName);
            return FileName;
        }

        [Fact]
        public void ShutdownScriptHoldsOneLinePerListedComputer()
        {
            string SavePath = TempFile();
            // Existing content must be replaced, not appended to, so OLDPC must not appear
            // afterwards.
            File.WriteAllText(SavePath, "shutdown -m \"\\\\OLDPC\" -s\r\n");

            new ActiveDirectory().ScriptComputerShutDown(new ArrayList { "PC01", "PC02" }, SavePath);

            Assert.Equal(new[] { "shutdown -m \"\\\\PC01\" -s", "shutdown -m \"\\\\PC02\" -s" }, File.ReadAllLines(SavePath));
            File.Delete(SavePath);
        }

        [Fact]
        public void NameConversions()
        {
            ActiveDirectory AD = new ActiveDirectory();
            Assert.Equal("dc=a,dc=example,dc=com", AD.DotToDC("a.example.com"));
            Assert.Equal("PC01", AD.GetShortComputerName("PC01.example.local"));
            Assert.Equal("PC01", AD.GetShortComputerName("PC01"));
            // Pins the exact outputs for names holding an escaped comma or a backslash.
            Assert.Equal("CN=Smith John", AD.ReturnUsername_FromLdapPath("CN=Smith\\, John,OU=Staff,DC=example,DC=com"));
            Assert.Equal("EXAMPLE John", AD.ReturnUsername_FromLdapPath("EXAMPLE\\Smith, John,OU=Staff,DC=example,DC=com"));
        }

        [Fact]
        public void TextHelpers()
        {
            string SaveName = TempFile();
            string FileName = TempFile();
            Text.Append("one", SaveName);
            Text.Append("two", SaveName);
            File.WriteAllLines(FileName, new[] { "three", "four" });
            // Appends the lines of FileName to SaveName, giving four lines.
            Text.ReadWriteTxtLine(SaveName, FileName);
            Assert.Equal(new[] { "one", "two", "three", "four" }, File.ReadAllLines(SaveName));
            Assert.Equal(4, Text.CountLines(SaveName));

            // With a count of 2 the line splits into at most two fields, so b,c stays together.
            Assert.Equal(new[] { "a", "b,c" }, Text.ReadCSVLine(SaveName, 2, "a,b,c"));

            string Random = Text.GetRandomString(40);
            Assert.Equal(40, Random.Length);
            // The generated characters never include the digit zero.
            Assert.DoesNotContain('0', Random);
            Assert.True(Random.All(char.IsLetterOrDigit));

            Assert.Contains(Text.GetRandomWordFromList(FileName), new[] { "three", "four" });
            // Given Cancel, the method returns it unchanged.
            Assert.Equal("Cancel", Text.GetRandomWordFromList("Cancel"));
            File.Delete(SaveName);
            File.Delete(FileName);
        }

        [Fact]
        public void SetUsernameCutsLongNames()
        {
            userAccountDetails User = new userAccountDetails();
            // The 26-letter input is cut to its first 19 characters.
            User.SetUsername("abcdefghijklmnopqrstuvwxyz");
            Assert.Equal("abcdefghijklmnopqrs", User.getUserName());
        }
    }
}
