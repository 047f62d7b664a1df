/*
 * Checks that zaltevanXML reads root child elements by name from a temporary file, returns "" for
 * an empty or absent key, and throws zaltevanException when the file does not exist.
 */
using System.IO;
using WelnoVia;
using Xunit;

namespace WelnoVia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void XmlReadsEveryKeyAndAMissingKeyAsEmpty()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<Config><SMTPServer>127.0.0.1</SMTPServer><Empty></Empty><nIntentos>3</nIntentos></Config>");
            var xml = new zaltevanXML(file);
            Assert.Equal("127.0.0.1", xml["SMTPServer"]);
            Assert.Equal("3", xml["nIntentos"]);
            Assert.Equal("", xml["Empty"]);
            Assert.Equal("", xml["Missing"]);
            Assert.Throws<zaltevanException>(() => new zaltevanXML(file + ".none"));
        }
    }
}
