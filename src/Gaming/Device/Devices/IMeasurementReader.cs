/*
 * Yields the Measurement list for a given name.
 */
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Gaming.Device.Devices
{


    public interface IMeasurementReader
    {
        List<Measurement> readMeasurements(string name);
    }
    
}
