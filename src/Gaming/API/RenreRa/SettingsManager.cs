/*
 * Keeps the most recent non-empty settings dictionary passed to ApplySettings while the device is
 * connected, and hands it back to ApplySettings whenever the DeviceManager raises Connected. The
 * subscription made in the constructor lasts until Dispose removes it.
 */
using NLog;
using System;
using System.Collections.Generic;

namespace Gaming.API.RenreRa
{
    public class SettingsManager : SOLRATRA.FX.Core.Settings.ISettingsManager, IDisposable
    {
        private static Logger logger = LogManager.GetLogger("SettingsManager");
        private readonly DeviceManager _deviceManager;
        /// <summary>
        /// Holds the caller's dictionary reference itself, so later changes the caller makes to it
        /// show up here; it stays null until a non-empty dictionary is applied while connected.
        /// </summary>
        private IDictionary<string, string> _lastAppliedSettings;

        /// <summary>
        /// Subscribes to Connected so that the last settings are replayed after a reconnect, until
        /// Dispose.
        /// </summary>
        public SettingsManager(DeviceManager deviceManager)
        {
            logger.Trace("Starting SettingsManager");
            _deviceManager = deviceManager;
            _deviceManager.Connected += _deviceManager_Connected;
        }

        /// <summary>
        /// Does nothing until some settings have been stored.
        /// </summary>
        private void _deviceManager_Connected(object sender)
        {
            if (_lastAppliedSettings != null)
            {
                ApplySettings(_lastAppliedSettings);
            }
        }

        /// <summary>
        /// Ignored entirely while disconnected; a null or empty dictionary leaves the stored one in
        /// place.
        /// </summary>
        public void ApplySettings(IDictionary<string, string> settings)
        {
            if (_deviceManager.IsConnected)
            {
                try
                {
                    if (settings != null && settings.Count > 0)
                    {
                        _lastAppliedSettings = settings;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void RestoreDefaults()
        {
        }

        public void Dispose()
        {
            // Unsubscribing stops the Connected handler from running on this instance after
            // disposal.
            _deviceManager.Connected -= _deviceManager_Connected;
        }
    }
}
