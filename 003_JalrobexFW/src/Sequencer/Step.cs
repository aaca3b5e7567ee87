/*
 * Holds one sequencer command with its argument and repeat count, and reports which commands take
 * an argument.
 */
namespace Jalrobex.FW.Sequencer
{
    internal class Step
    {
        internal Commands Command { get; set; }
        internal int Argument { get; set; } = 1;
        internal int RepeatCount { get; set; }
        internal bool HasArgument
        {
            get
            {
                // Only Delay and Goto use Argument; any other command ignores it, even though it
                // defaults to 1.
                return Command switch
                {
                    Commands.Delay or Commands.Goto => true,
                    _ => false,
                };
            }
        }

        internal Step()
        {

        }
    }
}
