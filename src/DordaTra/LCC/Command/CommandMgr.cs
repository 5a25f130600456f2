/*
 * Runs commands and keeps them in a history so the latest can be reversed. As a persistent
 * singleton, it shares one history with every caller.
 */
using System.Collections.Generic;

namespace DordaTra.LCC.Command
{
    public class CommandMgr : SingletonPersistent<CommandMgr>
    {
        private List<ICommand> _commandHistory = new();

        public void ExecuteCommand(ICommand command)
        {
            // Execute runs before the command is recorded, so a command whose Execute throws never
            // enters the history.
            command.Execute();
            _commandHistory.Add(command);
        }

        public void UndoLastCommand()
        {
            // Undo on an empty history is a silent no-op. Undo runs before removal, so a throwing
            // Undo leaves the command in place.
            if (_commandHistory.Count > 0)
            {
                _commandHistory[^1].Undo();
                _commandHistory.RemoveAt(_commandHistory.Count - 1);
            }
        }
    }
}
