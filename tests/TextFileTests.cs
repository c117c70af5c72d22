/*
 * Writes two records to writefile's default path, expects readfile to return the first record, and
 * reads every record back from a named path with readall.
 */
using Xunit;

namespace okulZili.Tests
{
    public class TextFileTests : ProgramTest
    {
        [Fact]
        public void WritesAndReadsTheDefaultRecordFile()
        {
            Assert.Equal((0, "1\n"), run("writefile", "first"));
            Assert.Equal((0, "1\n"), run("writefile", "second"));

            Assert.Equal((0, "first\n"), run("readfile"));
            Assert.Equal((0, "\nfirst\nsecond\n"), run("readall", @"D:\roleTest.txt"));
        }
    }
}
