/*
 * Base for STM8 set commands, which keep the default of expecting a reply and record their outcome
 * in a SetProtocolResult.
 */
using Gaming.Protocol.BaseProtocol;
using System;

namespace Gaming.Protocol.HeadsetProtocol
{
    public abstract class BaseStm8GamingSetCommand : BaseStm8GamingCommand, IStm8GamingSetCommand
    {
        protected BaseStm8GamingSetCommand(byte functionCommand, byte length,Guid commandId) : base(functionCommand, length,commandId)
        {
            ProtocolResult = new SetProtocolResult();
        }
    }
}
