/*
 * Loads a voltage-to-level table from '<name>.csv' under the base path, one 'voltage;level' pair
 * per line, in file order and without sorting. Missing files and files with no usable rows are
 * logged as fatal and throw; malformed lines are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NLog;

namespace Gaming.Device.Devices
{
    public class MeasurementFileReader : IMeasurementReader
    {
        private string basePath;

        public MeasurementFileReader(string basePath)
        {
            this.basePath = basePath;
        }

        public List<Measurement> readMeasurements(string name)
        {
            var result = new List<Measurement>();
            var fileName = Path.Combine(basePath, $"{name}.csv");
            string[] lines;
            try
            {
                // All carriage returns, tabs and spaces are removed before splitting, so '3.7 ;
                // 40' reads as '3.7;40'. Trim also drops leading and trailing blank lines.
                lines = File.ReadAllText(fileName).Replace("\r", "").Replace("\t", "").Replace(" ","").Trim().Split('\n');
            }
            catch (FileNotFoundException)
            {
                log.Fatal($"Could not find data file '{fileName}'.");
                // Only these two errors are logged before rethrowing; other errors, such as access
                // errors, pass up unlogged.
                throw;
            }
            catch (DirectoryNotFoundException)
            {
                log.Fatal($"Could not find data file '{fileName}'.");
                throw;
            }

            int lineCount = 0;
            foreach (String lnOrg in lines)
            {
                var ln = lnOrg.Replace("\"", "");

                // remove comments
                var startComment = ln.IndexOf("#");
                if (startComment >= 0)
                {
                    ln = ln.Substring(0, startComment);
                }

                // check for danish comma
                if (ln.Contains(','))
                {
                    // Comments are cut first, so commas after '#' are allowed; any comma left in
                    // the data throws.
                    throw new Exception($"Danish komma (,) not allowed in '{fileName}' line# {lineCount}. Use english comma.");
                }

                // process line
                if (ln.Length > 0)
                {
                    string[] fields = ln.Split(';');
                    double voltage;
                    double level;
                    // Parsed with the en-US culture, so '.' is the decimal mark. Fields after the
                    // second are ignored, so '3.7;40;x' gives (3.7, 40).
                    if (fields.Length >= 2
                        && Double.TryParse(fields[0], NumberStyles.Any, new CultureInfo("en-US"), out voltage)
                        && Double.TryParse(fields[1], NumberStyles.Any, new CultureInfo("en-US"), out level))
                    {
                        result.Add(new Measurement(voltage, level));
                    }
                    else
                    {
                        log.Error($"Data error in '{fileName}' line# {lineCount}. Voltage;Level expected. Line ignored.");
                    }
                }
                // lineCount is a zero-based index into the trimmed text and counts blank and
                // comment lines too.
                lineCount++;
            }

            if (result.Count == 0)
            {
                log.Fatal($"No voltage/level measurement data in '{fileName}'.");
                throw new Exception($"No voltage/level measurement data in '{fileName}'.");
            }
            return result;
        }

        private static NLog.Logger log = LogManager.GetLogger("MeasurementReader");
    }
}
