namespace ELNEVAN.MagicalBallSort.Command
{
    /// <summary>
    /// Undo must reverse Excute. CommandManager undoes commands newest first.
    /// </summary>
    interface ICommand
    {
        void Excute();
        void Undo();
    }
}
