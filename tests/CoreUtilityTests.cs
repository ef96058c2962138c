/*
 * Checks the small utilities one by one: the generic XML serializer, the text-file helpers,
 * byte-size formatting and parsing, list view sorting by column type, and saving column layout.
 * Each instance works in its own temporary folder, which Dispose deletes with its contents. The
 * constructor pins the thread to the invariant culture, so dates like "3/1/2020" and decimals like
 * "1.5" read the same on any machine.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CalteBex.Gadgets.Tests
{
    /// <summary>
    /// XMLSerialization, FileUtility, FileSizeString, ListViewUtility and ListViewSettings.
    /// </summary>
    public class CoreUtilityTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own GUID-named folder.
        /// </summary>
        readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cbx-" + Guid.NewGuid())).FullName;

        public CoreUtilityTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            // The delete is recursive, so the files the test wrote go with the folder.
            Directory.Delete(m_dir, true);
        }

        string TempFile(string name)
        {
            return Path.Combine(m_dir, name);
        }

        /// <summary>
        /// A tuple lets one Assert.Equal compare all three fields by value.
        /// </summary>
        static (string, int, int) Fields(ListViewColumn c)
        {
            return (c.header, c.width, c.order);
        }

        [Fact]
        public void XmlSerializationRoundTripsThroughStringAndFile()
        {
            var xml = new XMLSerialization<ListViewColumn>();
            var col = new ListViewColumn("Größe", 120, 2);
            // The umlaut header appears as literal text inside its element, and both the string
            // round trip and the file round trip keep all three fields.
            Assert.Contains("<header>Größe</header>", xml.SerializeObject(col));
            Assert.Equal(("Größe", 120, 2), Fields(xml.DeserializeObject(xml.SerializeObject(col))));
            Assert.True(xml.SaveObject(col, TempFile("col.xml")));
            Assert.Equal(("Größe", 120, 2), Fields(xml.LoadObject(TempFile("col.xml"))));
        }

        [Fact]
        public void XmlSerializationSkipsUnknownElementsAndKeepsDefaults()
        {
            var xml = new XMLSerialization<ListViewColumn>();
            // An unknown element is skipped instead of failing, and the missing width and order
            // keep the values a new column has, expected here as 10 and 0.
            Assert.Equal(("H", 10, 0), Fields(xml.DeserializeObject("<ListViewColumn><header>H</header><extra /></ListViewColumn>")));
        }

        [Fact]
        public void XmlSerializationFailures()
        {
            var xml = new XMLSerialization<ListViewColumn>();
            // Failures differ by direction: bad XML gives null and a save into a missing folder
            // gives false, but loading a missing file throws.
            Assert.Null(xml.DeserializeObject("<not xml"));
            Assert.False(xml.SaveObject(new ListViewColumn(), TempFile("no/dir/col.xml")));
            Assert.ThrowsAny<IOException>(() => xml.LoadObject(TempFile("missing.xml")));
        }

        [Fact]
        public void FileUtilityAppendsThenReplacesAsAscii()
        {
            string file = TempFile("a.txt");
            FileUtility.AppendFileString(file, "one");
            FileUtility.AppendFileString(file, "two");
            Assert.Equal("onetwo", FileUtility.GetFileString(file));
            // Writing replaces the whole content; é is outside ASCII, so it reads back as '?'.
            FileUtility.WriteFileString(file, "x\u00e9");
            Assert.Equal("x?", FileUtility.GetFileString(file));
        }

        [Fact]
        public void GetUniqueFilenameCountsUpFromOne()
        {
            string file = TempFile("report.txt");
            // With true, an unused name comes back as it is; with false, an index starting at (1)
            // is added anyway. Once report.txt and report (1).txt both exist, the count moves on
            // to (2).
            Assert.Equal(file, FileUtility.GetUniqueFilename(file, true));
            Assert.Equal(TempFile("report (1).txt"), FileUtility.GetUniqueFilename(file, false));
            File.WriteAllText(file, "");
            File.WriteAllText(TempFile("report (1).txt"), "");
            Assert.Equal(TempFile("report (2).txt"), FileUtility.GetUniqueFilename(file, true));
        }

        [Fact]
        public void GetIndexedFilenamePutsIndexBeforeExtension()
        {
            Assert.Equal(Path.Combine("dir", "report (2).txt"), FileUtility.GetIndexedFilename(Path.Combine("dir", "report.txt"), "(2)"));
            Assert.Equal(Path.Combine("dir", "report (2)"), FileUtility.GetIndexedFilename(Path.Combine("dir", "report"), "(2)"));
            Assert.Null(FileUtility.GetIndexedFilename(null, "(2)"));
        }

        [Fact]
        public void FileSizeStringFormatsInPowersOf1024()
        {
            // Exactly 1024 still prints in bytes, while 2048 is 2 KB and 1572864, which is 1.5 ×
            // 1024 × 1024, is 1.5 MB.
            Assert.Equal("1024 Bytes", FileSizeString.FormatFileByteSize(1024));
            Assert.Equal("2 KB", FileSizeString.FormatFileByteSize(2048));
            Assert.Equal("1.5 MB", FileSizeString.FormatFileByteSize(1572864));
        }

        [Fact]
        public void FileSizeStringParsesInPowersOf1024()
        {
            Assert.Equal(14868, FileSizeString.GetFileByteSize("14868 Bytes"));
            Assert.Equal(2048, FileSizeString.GetFileByteSize("2 KB"));
            Assert.Equal(1572864, FileSizeString.GetFileByteSize("1.5 MB"));
            // Unreadable text gives 0 rather than an exception.
            Assert.Equal(0, FileSizeString.GetFileByteSize("junk"));
        }

        static string Order(ListView list)
        {
            return string.Concat(list.Items.Cast<ListViewItem>().Select(i => i.Text));
        }

        /// <summary>
        /// Each typed column sorts c, b, a, unlike the text of its cells.
        /// </summary>
        [Theory]
        [InlineData(0, "abc")]
        [InlineData(1, "cba")]
        [InlineData(2, "cba")]
        [InlineData(3, "cba")]
        [InlineData(4, "bac")]
        public void ListViewUtilitySortsByColumnType(int column, string ascending)
        {
            var list = new ListView();
            list.Columns.AddRange(new ColumnHeader[] {
                new TypedColumnHeader(), new TypedColumnHeader(typeof(int)), new TypedColumnHeader(typeof(DateTime)),
                new TypedColumnHeader(typeof(FileSizeString)), new ColumnHeader() });
            // Column 1 compares numbers, 9 < 10 < 100; column 2 compares dates, 2019-12-31 before
            // 2020-03-01 before 2021-01-15; column 3 compares byte sizes, 900 < 2048 < 1572864.
            // All three give c, b, a. Column 0 and the plain header in column 4 sort as text, and
            // "10" < "100" < "9" gives b, a, c.
            list.Items.Add(new ListViewItem(new[] { "b", "10", "3/1/2020", "2 KB", "10" }));
            list.Items.Add(new ListViewItem(new[] { "c", "9", "12/31/2019", "900 Bytes", "9" }));
            list.Items.Add(new ListViewItem(new[] { "a", "100", "1/15/2021", "1.5 MB", "100" }));

            var utility = new ListViewUtility(list) { SortColumnIndex = column };
            utility.SortListView();
            Assert.Equal(ascending, Order(list));
            // Sorting again after flipping Ascending must give the exact reverse order.
            utility.Ascending = false;
            utility.SortListView();
            Assert.Equal(new string(ascending.Reverse().ToArray()), Order(list));
        }

        static string Layout(ListView list)
        {
            return string.Join(" ", list.Columns.Cast<ColumnHeader>().OrderBy(c => c.Text)
                .Select(c => c.Text + ":" + c.Width + ":" + c.DisplayIndex));
        }

        [Fact]
        public void ListViewSettingsRestoresWidthsAndOrderByHeader()
        {
            var saved = new ListView();
            saved.Columns.Add("A", 111);
            saved.Columns.Add("B", 60);
            saved.Columns.Add("C", 70);
            saved.Columns[2].DisplayIndex = 0;
            string data = new ListViewSettings(saved).SerializeColumnData();

            var restored = new ListView();
            // The widths and the add order differ from the saved view, so the match below proves
            // that layout is restored by header text, not by position.
            restored.Columns.Add("C", 10);
            restored.Columns.Add("A", 10);
            restored.Columns.Add("B", 10);
            var settings = new ListViewSettings(restored);
            settings.DeserializeColumnData(data);
            Assert.Equal("A:111:1 B:60:2 C:70:0", Layout(restored));

            // Null and malformed data leave the layout unchanged.
            settings.DeserializeColumnData(null);
            settings.DeserializeColumnData("<bad");
            Assert.Equal("A:111:1 B:60:2 C:70:0", Layout(restored));
        }
    }
}
