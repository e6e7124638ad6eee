/*
 * Tests how the legacy connection string is turned into connection info, a SqlClient connection
 * string and an Entity Framework one, and how incomplete strings are refused. The string comes
 * from a value under the current user's registry or, when that value is absent, from an ini file
 * in the working directory. Tax number shape and namespace stripping are checked too. The tests
 * share that registry value, so parallel runs are switched off for the assembly and each test
 * writes the value it needs before reading it.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Linq;
using Briberen.Foxpro;
using Microsoft.Win32;
using navonline.core;
using navonline.core.Extensions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace navonline.tests
{
    public static class LegacySettings
    {
        /// <summary>
        /// Puts the legacy connection string where the program reads it; under Mono the GrafVir
        /// key is the last one read, so it decides.
        /// </summary>
        public static void Set(string connectString)
        {
            // Registry.SetValue creates the key when it does not exist yet, so a test also works
            // on a profile that never had it.
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Briberen\GrafVir", "ConnectString", connectString);
        }
    }

    public class FoxproCompatiblityTests
    {
        [Fact]
        public void ParsesTheLegacyStringIntoBothConnectionStringForms()
        {
            LegacySettings.Set("DRIVER=SQL Server;SERVER=dbhost,1433;DATABASE=szamla;UID=sa;PWD=titok");

            var ci = FoxproCompatiblity.ConvertFromOldConnectionString();

            Assert.Equal("dbhost,1433", ci.Server);
            Assert.Equal("szamla", ci.Database);
            Assert.Equal("sa", ci.User);
            Assert.Equal("titok", ci.Password);
            Assert.False(ci.TrustedConnection);
            var built = new SqlConnectionStringBuilder(FoxproCompatiblity.GetOldConnectionString());
            Assert.Equal("dbhost,1433", built.DataSource);
            Assert.Equal("szamla", built.InitialCatalog);
            Assert.Equal("sa", built.UserID);
            Assert.Equal("titok", built.Password);
            // Neither the MARS flag nor the application name is in the legacy string, so both are
            // added by the conversion.
            Assert.True(built.MultipleActiveResultSets);
            Assert.Equal("NAVOnlineSzamla", built.ApplicationName);

            // The same pairs with a space after each semicolon must give the same four fields, so
            // spacing between pairs must not reach the values.
            LegacySettings.Set("DRIVER=SQL Server; SERVER=dbhost,1433; DATABASE=szamla; UID=sa; PWD=titok");
            var spaced = FoxproCompatiblity.ConvertFromOldConnectionString();
            Assert.Equal(new[] { ci.Server, ci.Database, ci.User, ci.Password }, new[] { spaced.Server, spaced.Database, spaced.User, spaced.Password });

            // Passing true for the trusted flag must yield Integrated Security=True, even though a
            // user and password are given too.
            var entity = FoxproCompatiblity.CreateConnectionString("res://*/Model.csdl", ci.Server, ci.Database, true, ci.User, ci.Password);
            Assert.Contains("provider=System.Data.SqlClient", entity);
            Assert.Contains("metadata=res://*/Model.csdl", entity);
            Assert.Contains("Integrated Security=True", entity);
            Assert.Contains("Application Name=EntityFramework", entity);
        }

        [Fact]
        public void TrustedConnectionWithoutUserLeavesUserAndPasswordEmpty()
        {
            LegacySettings.Set("SERVER=dbhost;DATABASE=szamla;Trusted_Connection=yes");

            var ci = FoxproCompatiblity.ConvertFromOldConnectionString();

            Assert.True(ci.TrustedConnection);
            // Absent credentials come back as empty strings, not null.
            Assert.Equal("", ci.User);
            Assert.Equal("", ci.Password);
        }

        [Fact]
        public void ARegistryKeyWithoutTheValueLeavesTheIniString()
        {
            var ini = Path.Combine(Directory.GetCurrentDirectory(), "szamlamester.ini");
            File.WriteAllLines(ini, new[] { "[szamlamester]", "connectionstring=\"SERVER=inihost;DATABASE=szamla;UID=sa;PWD=titok\"" });
            // CreateSubKey opens the key if it already exists. Deleting with false does not throw
            // when the value is already gone, which leaves only the ini file to read.
            Registry.CurrentUser.CreateSubKey(@"Software\Briberen\GrafVir").DeleteValue("ConnectString", false);
            try
            {
                Assert.Equal("inihost", FoxproCompatiblity.ConvertFromOldConnectionString().Server);
            }
            finally
            {
                // Removing the ini file keeps it from answering for later tests that expect the
                // registry value.
                File.Delete(ini);
            }
        }

        [Theory]
        [InlineData("SERVER=dbhost;DATABASE=szamla", "kisebb mint")]
        [InlineData("DRIVER=x;DATABASE=szamla;UID=sa", "nincs: SERVER")]
        [InlineData("SERVER=dbhost;UID=sa;PWD=x", "nincs: DATABASE")]
        public void RefusesAnIncompleteLegacyString(string connectString, string message)
        {
            // The second and third strings each lack one key, which the expected message names.
            // The first has only two pairs and expects a different fragment.
            LegacySettings.Set(connectString);

            var e = Assert.Throws<ApplicationException>(() => FoxproCompatiblity.GetOldConnectionString());
            Assert.Contains(message, e.Message);
        }
    }

    public class UtilsTests
    {
        [Theory]
        [InlineData("12345678-1-12", true)]
        [InlineData(" 12345678-2-41 ", true)]
        [InlineData("1234567812312", false)]
        [InlineData("12345678-1-1", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void ChecksTheTaxNumberShape(string vatnum, bool ok)
        {
            // The accepted shape is eight digits, one digit and two digits joined by dashes, with
            // outer spaces allowed. A string without dashes, a short last group, an empty string
            // and null all fail.
            Assert.Equal(ok, Utils.isvatnumberok(vatnum));
        }

        [Fact]
        public void StripNamespaceLeavesPlainNamesAndAttributes()
        {
            var doc = XDocument.Parse("<a:Resp xmlns:a=\"urn:a\" xmlns=\"urn:b\" a:x=\"1\"><result><funcCode>OK</funcCode></result></a:Resp>");

            // The input mixes a prefixed root, a default namespace on the children and a prefixed
            // attribute. Afterwards every element is found by its local name and the root keeps
            // only its x attribute, so the namespace declarations are gone as well.
            doc.StripNamespace();

            Assert.Equal("OK", doc.Element("Resp").Element("result").Element("funcCode").Value);
            Assert.Equal("1", doc.Root.Attribute("x").Value);
            Assert.Single(doc.Root.Attributes());
        }
    }
}
