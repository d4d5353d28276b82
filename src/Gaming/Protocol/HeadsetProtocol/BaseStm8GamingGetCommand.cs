/*
 * Base for STM8 get commands: each subclass must supply reply parsing and matching, and the
 * command starts with a GetProtocolResult to hold the decoded value.
 */
using Gaming.Protocol.BaseProtocol;
using System;

namespace Gaming.Protocol.HeadsetProtocol
{
    public abstract class BaseStm8GamingGetCommand : BaseStm8GamingCommand, IStm8GamingGetCommand
    {
        public abstract object Deserialize(byte[] bytes);
        public abstract bool Match(byte[] bytes);

        protected BaseStm8GamingGetCommand(byte functionCommand, byte length,Guid commandId) : 
            base(functionCommand, length, commandId)
        {
            ProtocolResult = new GetProtocolResult();
        }
    }
}
