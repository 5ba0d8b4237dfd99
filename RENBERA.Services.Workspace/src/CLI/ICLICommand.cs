using System.Collections.Generic;

namespace RENBERA.Services.CLI
{
    public interface ICLICommand
    {
        string Name { get; }

        string Description { get; }

        string Usage { get; }

        void Execute(IList<string> arguments);
    }
}
