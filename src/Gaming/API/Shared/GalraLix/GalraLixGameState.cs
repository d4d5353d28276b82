/*
 * Two real states: every other name equals Started (0) or NotStarted (1).
 */
namespace Gaming.API.Shared.GalraLix
{
    public enum GalraLixGameState
    {
        Started,
        NotStarted,
        GameControl = Started,
        Normal = NotStarted,
        Active = NotStarted,
        Connected = NotStarted
    }
}
