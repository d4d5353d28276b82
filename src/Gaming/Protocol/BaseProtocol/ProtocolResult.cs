/*
 * Tracks the outcome of one command across three error layers (host protocol, Avnera and STM8),
 * plus a caller-facing SendError and SendState. Each layer's SetError keeps only the first
 * non-None code it receives. The private SetError then marks the result failed and derives Error
 * again, checking the protocol code first, then Avnera, then STM8. SetSuccess does nothing once an
 * error is recorded, so error and success calls end in failure whatever their order. ClearErrors
 * and SetRetry reopen the result.
 */
using System.Diagnostics.CodeAnalysis;
using NLog;

namespace Gaming.Protocol.BaseProtocol
{
    public abstract class ProtocolResult : IProtocolResult
    {
        /// <summary>
        /// A single logger named "Protocol", shared by every result instance.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("Protocol");

        public SendState State { get; private set; }
        public SendError Error { get; private set; }


        public Stm8ErrorCode Stm8ErrorCode { get; private set; }
        public AvneraErrorCode AvneraErrorCode { get; private set; }
        public ProtocolErrorCode ProtocolErrorCode { get; private set; }

        /// <summary>
        /// Set by any recorded error and cleared only by ClearErrors or SetRetry; while it is set,
        /// SetSuccess has no effect.
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// The first STM8 code wins until ClearErrors. Ack is 0, the same as None, so it is dropped
        /// too. For example, Busy followed by PacketLength keeps Busy.
        /// </summary>
        public void SetError(Stm8ErrorCode error)
        {
            if (Stm8ErrorCode != Stm8ErrorCode.None)
            {
                return;
            }

            // NoError (0xF0) is the STM8's own success reply, so it is no error to record.
            if (error == Stm8ErrorCode.None || error == Stm8ErrorCode.NoError)
            {
                return;
            }

            Stm8ErrorCode = error;
            SetError();
        }

        /// <summary>
        /// The same first-wins rule applies to Avnera codes; NoLink and NoLinkError are one value,
        /// so either one blocks the other.
        /// </summary>
        public void SetError(AvneraErrorCode error)
        {
            if (AvneraErrorCode != AvneraErrorCode.None)
            {
                return;
            }

            if (error == AvneraErrorCode.None)
            {
                return;
            }

            AvneraErrorCode = error;
            SetError();
        }

        /// <summary>
        /// The same first-wins rule applies to host-side protocol codes.
        /// </summary>
        public void SetError(ProtocolErrorCode error)
        {
            if (ProtocolErrorCode != ProtocolErrorCode.None)
            {
                return;
            }

            if (error == ProtocolErrorCode.None)
            {
                return;
            }

            ProtocolErrorCode = error;
            SetError();
        }

        /// <summary>
        /// Records a caller-facing error directly, without the layer mapping. Only the first
        /// non-None value is kept here, but a layer code recorded later still overwrites Error. For
        /// example, NoHidDevice followed by AvneraErrorCode.Busy leaves HeadsetCommunicationError.
        /// </summary>
        public void SetError(SendError error)
        {
            if (Error == SendError.None && error != SendError.None)
            {
                HasError = true;
                State = SendState.SendFailed;
                Error = error;
            }
        }

        /// <summary>
        /// Marks the result failed and derives Error from all three stored codes, so a code added
        /// later can change it. For example, STM8 Busy gives HeadsetCommunicationError, and adding
        /// NoUsbDeviceConnected afterwards turns it into NoDongleConnected.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void SetError()
        {
            HasError = true;
            State = SendState.SendFailed;

            // Protocol codes take precedence; NoUsbDeviceConnected and unhandled values such as
            // FlowControlTimeout end the mapping, the latter as UnknownError.
            switch (ProtocolErrorCode)
            {
                case ProtocolErrorCode.None:
                    break;

                case ProtocolErrorCode.NoUsbDeviceConnected:
                    logger.Debug($"ProtocolErrorCode {ProtocolErrorCode}");
                    logger.Debug($"SendError {SendError.NoDongleConnected}");
                    Error = SendError.NoDongleConnected;
                    return;

                case ProtocolErrorCode.ReplyTimeout:
                    logger.Debug($"ProtocolErrorCode {ProtocolErrorCode}");
                    logger.Debug($"SendError {SendError.ReplyTimeOut}");
                    Error = SendError.ReplyTimeOut;
                    break;

                default:
                    logger.Error($"Missing handling for ProtocolErrorCode {ProtocolErrorCode}");
                    logger.Debug($"SendError {SendError.UnknownError}");
                    Error = SendError.UnknownError;
                    return;
            }

            // Reached only when the protocol code is None or ReplyTimeout; any Avnera value
            // without its own case is logged as unhandled.
            switch (AvneraErrorCode)
            {
                case AvneraErrorCode.None:
                    break;

                case AvneraErrorCode.Busy:
                    logger.Info($"AvneraErrorCode {AvneraErrorCode}");
                    logger.Debug($"SendError {SendError.HeadsetCommunicationError}");
                    Error = SendError.HeadsetCommunicationError;
                    return;

                case AvneraErrorCode.NoLinkError:
                    logger.Debug($"AvneraErrorCode {AvneraErrorCode}");
                    logger.Debug($"SendError {SendError.NoHeadsetConnected}");
                    Error = SendError.NoHeadsetConnected;
                    return;

                case AvneraErrorCode.UnknownError:
                    logger.Debug($"AvneraErrorCode {AvneraErrorCode}");
                    logger.Debug($"SendError {SendError.UnknownError}");
                    Error = SendError.UnknownError;
                    return;

                default:
                    logger.Error($"Missing handling for AvneraErrorCode {AvneraErrorCode}");
                    logger.Debug($"SendError {SendError.UnknownError}");
                    Error = SendError.UnknownError;
                    return;
            }

            // STM8 codes are checked last; the four listed failure codes all map to
            // HeadsetCommunicationError.
            switch (Stm8ErrorCode)
            {
                case Stm8ErrorCode.None:
                case Stm8ErrorCode.NoError:
                    return;

                case Stm8ErrorCode.Busy:
                case Stm8ErrorCode.PacketLength:
                case Stm8ErrorCode.LedMcuFail:
                case Stm8ErrorCode.MainMcuFail:
                    logger.Error($"Stm8ErrorCode {Stm8ErrorCode}");
                    logger.Debug($"SendError {SendError.HeadsetCommunicationError}");
                    Error = SendError.HeadsetCommunicationError;
                    return;
            }

            // IllegalParameter, BKP_READ_WRITE_ERROR, BTS_FW_UPDATE_ERROR and any unlisted byte
            // end here as UnknownError.
            logger.Error($"Missing handling for Stm8ErrorCode {Stm8ErrorCode}");
            logger.Debug($"SendError {SendError.UnknownError}");
            Error = SendError.UnknownError;
        }

        /// <summary>
        /// A new result starts unsent with no error, and every layer code stays at zero.
        /// </summary>
        public ProtocolResult() : base()
        {
            State = SendState.NotSend;
            Error = SendError.None;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // Only the parts that are set are appended, for example "State SendFailed - Error
            // [HeadsetCommunicationError] - Avnera error [Busy]".
            var error = Error != SendError.None ? $" - Error [{Error}]" : "";
            var protErr = ProtocolErrorCode != ProtocolErrorCode.None ? $" - Protocol error [{ProtocolErrorCode}]" : "";
            var avneraErr = AvneraErrorCode != AvneraErrorCode.None ? $" - Avnera error [{AvneraErrorCode}]" : "";
            var stmErr = Stm8ErrorCode != Stm8ErrorCode.None ? $" - STM8 error [{Stm8ErrorCode}]" : "";
            return $"State {State}{error}{protErr}{avneraErr}{stmErr}";
        }

        /// <summary>
        /// Ignored after any error, so a failed result is not turned back into success.
        /// </summary>
        public void SetSuccess()
        {
            if (HasError)
            {
                return;
            }

            logger.Trace("Result SetSuccess");
            State = SendState.SendSucces;
            Error = SendError.None;
        }

        /// <summary>
        /// Resets every field, which also reopens the first-wins guards so that new codes can be
        /// recorded.
        /// </summary>
        public void ClearErrors()
        {
            logger.Trace("Result ClearErrors");
            State = SendState.NotSend;
            Error = SendError.None;
            Stm8ErrorCode = Stm8ErrorCode.None;
            AvneraErrorCode = AvneraErrorCode.None;
            ProtocolErrorCode = ProtocolErrorCode.None;
            HasError = false;
        }

        /// <summary>
        /// Because HasError is false after clearing, a later SetSuccess takes effect on the retried
        /// result.
        /// </summary>
        public void SetRetry()
        {
            logger.Trace("Result SetRetry");
            ClearErrors();
            State = SendState.Retry;
        }
    }
}
