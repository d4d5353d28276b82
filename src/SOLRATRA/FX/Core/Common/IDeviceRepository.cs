/*
 * Lists device managers and raises notification events as devices connect or disconnect.
 */
namespace SOLRATRA.FX.Core.Common
{
    using System.Collections.Generic;

    public interface IDeviceRepository
    {
        IList<IDeviceManager> Devices { get; }

        event OnNotificationEvent DeviceConnected;

        event OnNotificationEvent DeviceDisconnected;
    }
}
