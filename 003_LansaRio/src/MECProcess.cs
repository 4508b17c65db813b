/*
 * Holds one command with its argument, and a flag that, when 1, makes MECProcesses.Resolve rewrite
 * the argument with a product folder.
 */
namespace LansaRio
{
    public class MECProcess
    {
        private string command;

        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        private string argument;

        public string Argument
        {
            get { return argument; }
            set { argument = value; }
        }
        private int resolveArg;

        public int ResolveArg
        {
            get { return resolveArg; }
            set { resolveArg = value; }
        }

    }
}
