// ReSharper disable once CheckNamespace
namespace Gaming.Device.Devices
{

    /// <summary>
    /// Pairs one battery voltage reading with a level; the constructor sets both properties.
    /// </summary>
    public struct Measurement
    {
        public double VBat { get; set; }
        public double Level { get; set; }

        public Measurement(double vBat, double level)
        {
            VBat = vBat;
            Level = level;
        }
    }


}
