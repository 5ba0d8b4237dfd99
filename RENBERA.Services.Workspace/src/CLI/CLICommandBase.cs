using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RENBERA.Services.CLI
{
    /// <summary>
    /// A command given on the command line: its name comes first, then its options, each
    /// optionally followed by a value ("StartTools -f drive.dpd -p 9998"). A derived command
    /// registers its options in FillOptionSet and does its work in RunCommand, after the options
    /// were parsed.
    /// </summary>
    public abstract class CLICommandBase : ICLICommand
    {
        private readonly List<CLIOption> options = new List<CLIOption>();
        private bool optionSetFilled;

        protected CLICommandBase(string name, string description, string usage)
        {
            Name = name;
            Description = description;
            Usage = usage;
        }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string Usage { get; private set; }

        /// <summary>
        /// The registered options, in the order they were added.
        /// </summary>
        public IList<CLIOption> Options
        {
            get
            {
                EnsureOptionSet();
                return options.AsReadOnly();
            }
        }

        /// <summary>
        /// Registers the options of the command.
        /// </summary>
        protected abstract void FillOptionSet();

        /// <summary>
        /// Does the command's work with the parsed option values.
        /// </summary>
        protected abstract void RunCommand();

        /// <summary>
        /// An option registered again under the same name replaces the earlier one.
        /// </summary>
        protected void AddOption(string name, string help, Action<string> setValue)
        {
            options.RemoveAll(o => o.Matches(name));
            options.Add(new CLIOption(name, help, setValue));
        }

        /// <summary>
        /// Hands each option's value to its setter. An option without a value gets an empty
        /// string; a token that is neither an option of this command nor a value is rejected.
        /// A command without options reads its arguments itself.
        /// </summary>
        public void Parse(IList<string> arguments)
        {
            EnsureOptionSet();
            if (options.Count == 0)
            {
                return;
            }
            CLIOption pending = null;
            foreach (string argument in arguments)
            {
                CLIOption option = options.Find(o => o.Matches(argument));
                if (option != null)
                {
                    if (pending != null)
                    {
                        pending.SetValue(string.Empty);
                    }
                    pending = option;
                }
                else if (pending != null)
                {
                    pending.SetValue(argument);
                    pending = null;
                }
                else
                {
                    throw new CLIException(string.Format("{0}: unknown option '{1}'.", Name, argument));
                }
            }
            if (pending != null)
            {
                pending.SetValue(string.Empty);
            }
        }

        /// <summary>
        /// Parses the arguments that follow the command name and runs the command.
        /// </summary>
        public void Execute(IList<string> arguments)
        {
            Parse(arguments);
            Debug("Running command {0}", Name);
            RunCommand();
        }

        protected void Debug(string format, params object[] args)
        {
            Trace.WriteLine(args.Length == 0 ? format : string.Format(format, args), Name);
        }

        private void EnsureOptionSet()
        {
            if (!optionSetFilled)
            {
                optionSetFilled = true;
                FillOptionSet();
            }
        }
    }
}
