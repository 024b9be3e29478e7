/*
 * Event data telling which command-stack action happened, set in the constructor.
 */
using System;

namespace Welralix.Cyleza.Model.Commands
{
    public class CommandStackEventArgs : EventArgs
    {
        private CommandStackAction action;

        public CommandStackAction Action
        {
            get { return action; }
        }

        public CommandStackEventArgs(CommandStackAction action)
        {
            this.action = action;
        }
    }
}
