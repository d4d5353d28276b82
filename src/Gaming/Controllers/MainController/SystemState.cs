/*
 * Holds the connection state of the dongle and headset and raises events when it changes. An
 * in-sync link report marks the link up and waits. On a first link it then runs the optional
 * HeadsetLinkInitialization callback, loads Settings from the shared start-up values and announces
 * completion. Losing the dongle resets headset presence and clears those values. Headset presence
 * follows link state and is forced to not present while the dongle is absent. Equalizer control
 * can be saved once and restored later, under a shared lock.
 */
using Gaming.API.GameSettings;
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;
using Gaming.Controllers.Shared;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using NLog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Gaming.Controllers.MainController 
{
    public class SystemState : ISystemState, IDeviceState
    {
        private GalraLixGameState galraLixGameState = GalraLixGameState.Active;
        [ExcludeFromCodeCoverage]
        public object HasLinkLock { get; private set; } = new object();
        /// <summary>
        /// Starts true so the first InSync after construction counts as a new connection and runs
        /// initialization; SetDonglePresence(NotPresent) sets it again.
        /// </summary>
        private bool hasDongleBeenDisconnectedSinceLastLink = true;
        private object lockObject = new object();
        private EqualizerControl equalizerControl;
        private EqualizerControl? equalizerControlSaved;
        /// <summary>
        /// Starting at KeySyncInit means an initial KeySyncInit report is dropped by the duplicate
        /// check in SetLinkStatus.
        /// </summary>
        private LinkStatus currentLinkStatus = LinkStatus.KeySyncInit;
        private static Logger logger = LogManager.GetLogger("MainController");
        private static Logger communicationLogger = LogManager.GetLogger("Communication");

        /// <summary>
        /// Chains to the other constructor, which already calls SetDefault, so SetDefault runs
        /// twice; no handler can be attached yet, so RestoreDefault reaches nobody.
        /// </summary>
        public SystemState() : this(new InitialValues())
        {
            SetDefault();
        }

        public SystemState(IInitialValues initialValues)
        {
            SetDefault();
            EqualizerControl = EqualizerControl.Status;
            InitialValues = initialValues;
            DonglePresence = DonglePresence.NotPresent;
            HeadsetPresence = HeadsetPresence.NotPresent;
            HasLink = false;
            HasInitializedLink = false;
        }
        

        public bool HasGamingDevice { get; set; }
        public bool HasHidDevice { get; private set; }

        public void SetHasHidDevice(bool hasHidDevice)
        {
            HasHidDevice = hasHidDevice;
            
            if (!hasHidDevice)
            {
                // A dongle plugged in again must report its link as a change.
                currentLinkStatus = LinkStatus.KeySyncInit;
                HasLink = false;
                HasInitializedLink = false;
            }
        }

        public void SetHasGamingDevice(bool hasDevice)
        {
            HasGamingDevice = hasDevice;
        }

        public HeadsetSettings Settings { get; private set; }
        public BatteryStatus BatteryStatus { get; private set; }

        public DonglePresence DonglePresence { get; private set; }
        public HeadsetPresence HeadsetPresence { get; private set; }

        public bool HasLink { get; private set; }
        public bool HasInitializedLink { get; private set; }

        [ExcludeFromCodeCoverage]
        public bool IsIngameLightingEnabled { get; set; }

        public GalraLixGameState GalraLixGameState
        {
            get => galraLixGameState; 
            set
            {
                // Assigning the current state again raises no event.
                if (value == galraLixGameState) return;
                galraLixGameState = value;
                GalraLixGameStateChanged?.Invoke(this, new GalraLixGameStateChangedEventArgs(galraLixGameState));
                logger.Info($"GalraLixGameState status changed ({galraLixGameState})");
            }
        }

        public IInitialValues InitialValues { get; private set; }

        public event EventHandler InitializationDone;
        public event EventHandler<HeadsetPresenceChangedEventArgs> HeadsetPresenceChanged;
        public event EventHandler<DonglePresenceChangedEventArgs> DonglePresenceChanged;
        public event EventHandler<GalraLixGameStateChangedEventArgs> GalraLixGameStateChanged;
        public event EventHandler RestoreDefault;
        public event EventHandler Reconnect;

        public EqualizerControl EqualizerControl
        {
            get
            {
                // Monitor locks are reentrant, so RestoreState can call this setter while already
                // holding lockObject.
                lock (lockObject)
                {
                    return equalizerControl;
                }
            }
            set
            {
                lock (lockObject)
                {
                    equalizerControl = value;
                }
            }
        }
        public Action HeadsetLinkInitialization { get; set; }

        /// <summary>
        /// Called only on a new connection. If the settings slot is unset because the data never
        /// arrived or failed, default settings are used. InitializationDone is raised with a null
        /// sender.
        /// </summary>
        private void SetInitializationDone()
        {
            if (InitialValues[ValueName.Settings].IsSet)
            {
                Settings = InitialValues[ValueName.Settings].GetValue<HeadsetSettings>();
            }
            else
            {
                Settings = new HeadsetSettings();
            }

            InitializationDone?.Invoke(null, EventArgs.Empty);
        }

        public void SetDefault()
        {
            IsIngameLightingEnabled = true;

            RestoreDefault?.Invoke(this, EventArgs.Empty);
        }

        public void SaveState()
        {
            lock (lockObject)
            {
                // Only one snapshot is kept; a second SaveState overwrites the first.
                equalizerControlSaved = EqualizerControl;
            }
        }

        public bool RestoreState()
        {
            lock (lockObject)
            {
                // Restoring consumes the snapshot, so a second RestoreState without a new
                // SaveState returns false and leaves EqualizerControl unchanged.
                if (equalizerControlSaved != null)
                {
                    EqualizerControl = equalizerControlSaved.Value;
                    equalizerControlSaved = null;

                    return true;
                }

                return false;
            }
        }

        public void SetBatteryStatus(BatteryStatus batteryStatus)
        {
            BatteryStatus = batteryStatus;
        }
    
        public void SetLinkStatus(LinkStatus linkStatus)
        {
            // Repeated reports of the same status are ignored, so the delay, initialization and
            // events below run once per change.
            if(linkStatus == currentLinkStatus ) { return; }
            currentLinkStatus = linkStatus;

            logger.Info($"LinkStatus changed ({linkStatus})");
            communicationLogger.Info($"LinkStatus changed ({linkStatus})");

            var hasLink = linkStatus == LinkStatus.InSync;
            HasLink = hasLink;
            if (hasLink)
            {
                var delay = 500;
                communicationLogger.Info($"HasLink - delay {delay}ms");
                // Blocks the calling thread for half a second, and then for any initialization,
                // before the link is acted upon.
                Task.Delay(delay).Wait();
                logger.Info($"HasLink changed ({linkStatus})");

                // isReconnect is true only when the dongle stayed attached since the last link.
                var isReconnect = !hasDongleBeenDisconnectedSinceLastLink;
                hasDongleBeenDisconnectedSinceLastLink = false;
                if (isReconnect)
                {
                    logger.Info("Reconnect");
                    HasInitializedLink = true;
                }
                else
                {
                    logger.Info("New connect");
                    // The callback runs synchronously, so SetInitializationDone reads the settings
                    // slot only after it returns.
                    if (HeadsetLinkInitialization != null)
                    {
                        logger.Info("HasLink - waiting for initialization");
                        HeadsetLinkInitialization();
                        logger.Info("HasLink - initialization done");
                        
                    }

                    HasInitializedLink = true;
                    SetInitializationDone();
                }

                // Raised on both new connects and reconnects, after HasInitializedLink is true.
                Reconnect?.Invoke(null, EventArgs.Empty);
            }
            else
            {
                HasInitializedLink = false;
            }

            // Any status other than InSync, e.g. KeySyncInit, reports the headset as not present.
            SetHeadsetPresence(hasLink ? HeadsetPresence.Present : HeadsetPresence.NotPresent);
        }
    
        public void SetDonglePresence(DonglePresence donglePresence)
        {
            if (DonglePresence == donglePresence) return;
            DonglePresence = donglePresence;
            DonglePresenceChanged?.Invoke(this, new DonglePresenceChangedEventArgs(donglePresence));
            logger.Info($"DonglePressence changed ({donglePresence})");

            // Losing the dongle makes the next link a new connect, drops the headset, and empties
            // every start-up value except queued ones.
            if (donglePresence == DonglePresence.NotPresent)
            {
                hasDongleBeenDisconnectedSinceLastLink = true;
                SetHeadsetPresence(HeadsetPresence.NotPresent);

                InitialValues.ClearAll();
            }
        }

        public void SetHeadsetPresence(HeadsetPresence headsetPresence)
        {
            // With no dongle the headset can't be present; an InSync report while DonglePresence
            // is NotPresent still gives NotPresent.
            if (DonglePresence == DonglePresence.NotPresent)
            {
                headsetPresence = HeadsetPresence.NotPresent;
            }
            
            if (HeadsetPresence == headsetPresence) return;
            HeadsetPresence = headsetPresence;
            HeadsetPresenceChanged?.Invoke(this, new HeadsetPresenceChangedEventArgs(headsetPresence));
            logger.Info($"HeadsetPressence changed ({headsetPresence})");
        }
    }
}
