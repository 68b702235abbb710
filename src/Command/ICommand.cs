namespace ELNEVAN.MagicalBallSort.Command
{
    /// <summary>
    /// Undo must reverse Execute. CommandManager undoes commands newest first.
    /// </summary>
    interface ICommand
    {
        void Execute();
        void Undo();
    }
}
