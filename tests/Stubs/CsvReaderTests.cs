using System.IO;
using LumenWorks.Framework.IO.Csv;
using Xunit;

namespace Tests.Stubs
{
    /// <summary>
    /// The CSV rules that 004 and 010 rely on when they read the server's answers through the
    /// LumenWorks stand-in.
    /// </summary>
    public class CsvReaderTests
    {
        [Fact]
        public void ReadsQuotedFieldsAndHandlesShortRecords()
        {
            string csv = "ID2, SYMBOL ,NOTE\r\n"
                + "1,\"A,B\",\"said \"\"hi\"\"\nthen left\"\r\n"
                + "\r\n"
                + "2,MSFT\n";
            using (CsvReader reader = new CsvReader(new StringReader(csv), true))
            {
                reader.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;
                Assert.Equal(new[] { "ID2", "SYMBOL", "NOTE" }, reader.GetFieldHeaders());
                Assert.Equal(1, reader.GetFieldIndex("SYMBOL"));
                Assert.Equal(-1, reader.GetFieldIndex("PRICE"));

                Assert.True(reader.ReadNextRecord());
                Assert.Equal("A,B", reader["SYMBOL"]);
                Assert.Equal("said \"hi\"\nthen left", reader[2]);

                // The blank line is skipped; the short record gets an empty NOTE.
                Assert.True(reader.ReadNextRecord());
                string[] values = new string[3];
                reader.CopyCurrentRecordTo(values);
                Assert.Equal(new[] { "2", "MSFT", "" }, values);
                Assert.False(reader.ReadNextRecord());
            }

            // Without a missing-field action a short record is an error; so is an unclosed quote.
            CsvReader strict = new CsvReader(new StringReader("A,B\n1\n"), true);
            Assert.Throws<InvalidDataException>(() => strict.ReadNextRecord());
            CsvReader open = new CsvReader(new StringReader("A\n\"1\n"), true);
            Assert.Throws<InvalidDataException>(() => open.ReadNextRecord());
        }
    }
}
