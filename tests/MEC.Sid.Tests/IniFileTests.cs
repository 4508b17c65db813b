/*
 * Reads an INI file written for the test and a file that does not exist. These cases pin down how
 * IniFile treats case, surrounding whitespace, comment lines, empty values and missing data.
 */
using System.IO;
using Xunit;

namespace MEC.Sid.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void ReadsValuesBySectionAndKeyIgnoringCase()
        {
            string path = Path.GetTempFileName();
            // The content has a ';' comment line, padding around the key and value, an empty
            // value, and the same key again under another section.
            File.WriteAllText(path, "; registry keys\n[RegistryKey]\n SuiteKey = Software\\Suite \nusekey=\n[Other]\nsuitekey=other\n");
            IniFile ini = new IniFile(path);

            // The section and key are matched without regard to case, and the value comes back
            // trimmed. The copy under [Other] is not returned.
            Assert.Equal("Software\\Suite", ini.Read("registrykey", "suitekey"));
            Assert.Equal(string.Empty, ini.Read("registrykey", "usekey"));
            // A missing key gives the same empty string as a key with an empty value, so the two
            // cannot be told apart.
            Assert.Equal(string.Empty, ini.Read("registrykey", "missing"));
            // Section names come back in file order, with their original case.
            Assert.Equal(new[] { "RegistryKey", "Other" }, ini.GetSectionNames());
            File.Delete(path);
        }

        [Fact]
        public void AMissingFileHasNoSectionsOrValues()
        {
            // A missing file raises no error; it reads as a file with no sections.
            IniFile ini = new IniFile(Path.Combine(Path.GetTempPath(), "no-such-file.ini"));
            Assert.Empty(ini.GetSectionNames());
            Assert.Equal(string.Empty, ini.Read("registrykey", "usekey"));
        }
    }
}
