using System;

namespace RENBERA.Services.CLI
{
    /// <summary>
    /// One option of a command. It is given as its name, with or without leading '-' or '/';
    /// names compare without case.
    /// </summary>
    public class CLIOption
    {
        private readonly Action<string> setValue;

        public CLIOption(string name, string help, Action<string> setValue)
        {
            Name = name;
            Help = help;
            this.setValue = setValue;
        }

        public string Name { get; private set; }

        public string Help { get; private set; }

        public bool Matches(string argument)
        {
            return argument != null && argument.Length > 0
                && string.Equals(Trim(argument), Trim(Name), StringComparison.OrdinalIgnoreCase)
                && Trim(argument).Length > 0;
        }

        public void SetValue(string value)
        {
            setValue(value);
        }

        private static string Trim(string text)
        {
            return text.TrimStart('-', '/');
        }
    }
}
