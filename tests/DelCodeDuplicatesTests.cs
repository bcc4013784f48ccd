/*
 * Tests the DelCodeDuplicates program by writing small XML table files into the test's own
 * directory, calling one of its private static methods through Run, and reading back the files it
 * rewrote or wrote. WriteTables wraps table markup in root and tables elements. Fields flattens
 * each field element to its attributes in document order, so an expected array shows which
 * attributes remain, which were added, and their order.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class DelCodeDuplicatesTests : Workspace
    {
        private const string Templates = @"C:\Source\OBAS_1_5\Evtavan 2017\SBR-2017\SBR-2017\Templates";

        private static string WriteTables(string path, string tables)
        {
            // The full path is returned so each test reads back the very file it wrote.
            path = Path.GetFullPath(path);
            // Creates parent folders such as "in" first, because File.WriteAllText does not.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<root><tables>" + tables + "</tables></root>");
            return path;
        }

        // Each field of the file as its attributes, "name=value" joined by commas.
        private static string[] Fields(string path)
        {
            return XDocument.Load(path).Descendants("field").Select(f => string.Join(",", f.Attributes().Select(a => a.Name + "=" + a.Value))).ToArray();
        }

        [Fact]
        public void MainPreparesSyncInBothTemplateFolders()
        {
            // The same one-field table goes into the Templates folder and into the same path with
            // "_S" added, so the assertions show that Main covers both folders.
            var files = new[] { Templates, Templates + "_S" }.Select(dir => WriteTables(Path.Combine(dir, "a.xml"), "<table id='T'><fields><field name='Code' uniqueLabel='Code' /></fields></table>")).ToArray();

            Run("DelCodeDuplicates", "Main", (object)new string[0]);

            foreach (var file in files)
            {
                Assert.Equal(new[] { "name=Code,isUnique=true" }, Fields(file));
            }
        }

        [Fact]
        public void PrepareSyncRules()
        {
            var file = WriteTables("in/a.xml",
                "<table id='LabelAndKeys'><fields><field name='Code' uniqueLabel='Code' syncKey='true' /><field name='Name' syncKey='true' /></fields></table>" +
                "<table id='LabelAndUnique'><fields><field name='Code' uniqueLabel='Code' isUnique='true' /></fields></table>" +
                "<table id='Editable'><fields><field name='IsTotal' /><field name='StrKey' /></fields></table>" +
                "<table id='NotReadonly' readonly='false'><fields><field name='IsTotal' /><field name='StrKey' /></fields></table>");

            Run("DelCodeDuplicates", "PrepareSync", "in");

            // Traced per table: in LabelAndKeys, Code loses uniqueLabel and syncKey and gains
            // isUnique=true, and Name loses syncKey; LabelAndUnique keeps a single isUnique;
            // Editable's IsTotal and StrKey gain syncKey=true; NotReadonly (readonly='false') is
            // left as written.
            Assert.Equal(new[] { "name=Code,isUnique=true", "name=Name", "name=Code,isUnique=true", "name=IsTotal,syncKey=true", "name=StrKey,syncKey=true", "name=IsTotal", "name=StrKey" }, Fields(file));
        }

        [Fact]
        public void DeleteDuplicatesKeepsTheFirstFcrRowOfEachCode()
        {
            var rows = "<data><row><el>1</el><el>A</el></row><row><el>2</el><el>B</el></row><row><el>3</el><el>A</el></row></data>";
            var file = WriteTables(@"C:\Source\Outlays\Outlays\Outlays\MainData\Spr_Main.xml", "<table id='Other'>" + rows + "</table><table id='FCR'>" + rows + "</table>");

            Run("DelCodeDuplicates", "DeleteDuplicates");

            var tables = XDocument.Load(file).Descendants("table").Select(t => string.Join(",", t.Descendants("row").Select(r => r.Element("el").Value)));
            // Both tables hold rows 1 and 3, whose second el is "A". Only FCR drops row 3 and
            // keeps the first row, so Other reads "1,2,3" and FCR reads "1,2".
            Assert.Equal(new[] { "1,2,3", "1,2" }, tables);
        }

        [Fact]
        public void SearchAllTablesReportsEditableTablesWithoutKeys()
        {
            WriteTables("in/a.xml", "<table id='Edit'><fields><field name='A' /></fields></table><table id='Keyed'><fields><field name='A' syncKey='true' /></fields></table>");

            Run("DelCodeDuplicates", "SearchAllTables", "in");

            // The report gives the file name, each reported table id on its own tab-indented line,
            // then a blank line. Keyed is left out because its field has syncKey.
            Assert.Equal("a.xml\n\tEdit\n\n", File.ReadAllText(@"C:\tmp\result.txt"));
        }

        [Fact]
        public void SearchAllTablesLeavesOutReadonlyTablesAndKeyedSourceFields()
        {
            WriteTables("in/a.xml",
                "<table id='Readonly' readonly='true'><fields><field name='A' /></fields></table>" +
                "<table id='NotReadonly' readonly='false'><fields><field name='A' /></fields></table>" +
                "<table id='KeyedSource'><fields><field name='A' /><sourcefield name='B' isUnique='true' /></fields></table>");

            Run("DelCodeDuplicates", "SearchAllTables", "in");

            // Readonly is left out, but readonly='false' counts as editable. KeyedSource is left
            // out because its sourcefield carries isUnique.
            Assert.Equal("a.xml\n\tNotReadonly\n\n", File.ReadAllText(@"C:\tmp\result.txt"));
        }
    }
}
