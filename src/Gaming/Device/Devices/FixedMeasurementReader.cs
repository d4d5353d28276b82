/*
 * Serves measurement tables from memory instead of files. Tables are supplied through the
 * constructor or the chainable AddMeasurements, and each one is copied into a new list when
 * stored.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace Gaming.Device.Devices
{
    public sealed class FixedMeasurementReader : IMeasurementReader
    {
        private IDictionary<string, List<Measurement>> measurementsByName;

        public FixedMeasurementReader(params KeyValuePair<string, IEnumerable<Measurement>>[] allMeasurements)
        {
            this.measurementsByName = new Dictionary<string, List<Measurement>>();
            foreach (var item in allMeasurements)
            {
                // Dictionary.Add throws ArgumentException for a name given twice, both here and in
                // AddMeasurements.
                this.measurementsByName.Add(item.Key, new List<Measurement>(item.Value));
            }
        }

        public List<Measurement> readMeasurements(string name)
        {
            List<Measurement> result = null;
            if (!this.measurementsByName.TryGetValue(name, out result))
            {
                throw new Exception("No measurements configured for provided name - did you forget to call AddMeasurements?");
            
            }

            // The stored list itself is returned, so every caller for a name gets the same
            // instance.
            return result;
        }

        public FixedMeasurementReader AddMeasurements(string name, IEnumerable<Measurement> data)
        {
            this.measurementsByName.Add(name, new List<Measurement>(data));
            return this;
        }

        private static NLog.Logger log = LogManager.GetLogger("FixedMeasurementReader");
    }
}
