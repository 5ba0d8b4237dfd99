/*
 * Module kinds; NoModule comes first, so it is the zero default.
 */
namespace FileHandler
{
    public enum MicroModuleType
    {
        NoModule, Application, System, Option
    }
}
