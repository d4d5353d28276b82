/*
 * These tests check the curve reader, which reads "<name>.csv" from a given directory as
 * voltage;level pairs. Each test first writes its file into a fresh temporary directory.
 */
using System;
using System.IO;
using Gaming.Device.Devices;
using Xunit;

namespace Gaming.Tests
{
    public class MeasurementFileReaderTests
    {
        /// <summary>
        /// A directory named by a new GUID keeps runs apart; the directory is returned, not the
        /// file path.
        /// </summary>
        private static string WriteCurve(string text)
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "curve.csv"), text);
            return dir;
        }

        [Fact]
        public void ReadsVoltageLevelLinesSkippingCommentsQuotesAndBadLines()
        {
            // Of the comment line, the quoted line with a trailing comment, the blank line, the
            // non-numeric line and the last line, only the second and the last give points.
            var dir = WriteCurve("# voltage, level\n\"3.5\" ; 0 # empty\r\n\r\nnot;a number\n4.2;100\n");

            var curve = new MeasurementFileReader(dir).readMeasurements("curve");

            Assert.Equal(2, curve.Count);
            Assert.Equal(3.5, curve[0].VBat);
            Assert.Equal(0, curve[0].Level);
            Assert.Equal(4.2, curve[1].VBat);
            Assert.Equal(100, curve[1].Level);
        }

        [Fact]
        public void RefusesDecimalCommaMissingFileAndEmptyCurve()
        {
            // A decimal comma fails, and so does a file that holds only a header and gives no
            // points; asking for a name with no file gives FileNotFoundException.
            Assert.Throws<Exception>(() => new MeasurementFileReader(WriteCurve("3,7;50\n")).readMeasurements("curve"));
            Assert.Throws<Exception>(() => new MeasurementFileReader(WriteCurve("voltage;level\n")).readMeasurements("curve"));
            Assert.Throws<FileNotFoundException>(() => new MeasurementFileReader(WriteCurve("")).readMeasurements("other"));
        }
    }
}
