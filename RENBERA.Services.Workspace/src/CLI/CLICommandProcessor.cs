using System;
using System.Collections.Generic;
using System.Linq;

namespace RENBERA.Services.CLI
{
    /// <summary>
    /// Picks the command named by the first argument and runs it with the remaining arguments.
    /// </summary>
    public class CLICommandProcessor
    {
        private readonly List<ICLICommand> commands = new List<ICLICommand>();

        public CLICommandProcessor(params ICLICommand[] commands)
        {
            this.commands.AddRange(commands);
        }

        public IList<ICLICommand> Commands
        {
            get { return commands; }
        }

        /// <summary>
        /// The command the first argument names, or null when it names none.
        /// </summary>
        public ICLICommand Find(IList<string> arguments)
        {
            if (arguments == null || arguments.Count == 0)
            {
                return null;
            }
            return commands.FirstOrDefault(c => string.Equals(c.Name, arguments[0], StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Runs the named command; false when the arguments name no command.
        /// </summary>
        public bool Execute(IList<string> arguments)
        {
            ICLICommand command = Find(arguments);
            if (command == null)
            {
                return false;
            }
            command.Execute(arguments.Skip(1).ToList());
            return true;
        }
    }
}
