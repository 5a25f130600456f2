namespace DordaTra.LCC.Command
{
    /// <summary>
    /// Reversible action: Undo is meant to reverse the effects of Execute.
    /// </summary>
    public interface ICommand
    {
        void Execute();
        void Undo();
    }
}
