/*
 * Keeps an undo history of up to ten executed commands and reverses them newest first.
 */
using System.Collections;

namespace ELNEVAN.MagicalBallSort.Command
{
    class CommandManager
    {
        /// <summary>
        /// The oldest command sits at index 0 and the newest at the end.
        /// </summary>
        private ArrayList undoArray = new ArrayList();

        public void ExecuteCommand(ICommand command)
        {
            //  The Operation Stack Maximum Capacity is Ten
            if (undoArray.Count >= 10)
            {
                // At ten entries the oldest is dropped, so the eleventh command pushes out the
                // first.
                undoArray.RemoveAt(0);
            }
            // A command is recorded only after Execute returns.
            command.Execute();
            undoArray.Add(command);
        }

        public void Undo()
        {
            // Undo on an empty history does nothing.
            if (undoArray.Count > 0)
            {
                ((ICommand) undoArray[undoArray.Count - 1]).Undo();
                undoArray.RemoveAt(undoArray.Count - 1);
            }
        }

        public void ClearAllStack()
        {
            undoArray.Clear();
        }

        public int GetCommandCount()
        {
            return undoArray.Count;
        }
    }
}
