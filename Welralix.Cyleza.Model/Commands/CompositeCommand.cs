/*
 * Groups several commands into one undoable step: the given commands are copied into a list at
 * construction, undo runs them last to first and redo runs them first to last, so later changes
 * are rolled back before the earlier ones they were made on top of.
 */
using System.Collections.Generic;

namespace Welralix.Cyleza.Model.Commands
{
	public class CompositeCommand : Command
	{
		private List<Command> commands = new List<Command>();

		public CompositeCommand(IEnumerable<Command> commands)
		{
			this.commands.AddRange(commands);
		}

		public override void Undo()
		{
			for (int index = commands.Count - 1; index >= 0; index--)
				commands[index].Undo();
		}

		public override void Redo()
		{
			for (int index = 0; index < commands.Count; index++)
				commands[index].Redo();
		}

		public override string ToString()
		{
			return "CompositeCommand. Commands count: " + commands.Count;
		}
	}
}
