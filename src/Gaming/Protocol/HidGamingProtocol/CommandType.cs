/*
 * The three kinds of command: set, get and in-game.
 */
namespace Gaming.Protocol.HidGamingProtocol
{
    public enum CommandType
    {
        SetCommand,
        GetCommand,
        InGameCommand
    }
}
