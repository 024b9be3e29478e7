/*
 * A command whose undo and redo both do nothing.
 */
namespace Welralix.Cyleza.Model.Commands
{
	public class NullCommand : Command
	{
		public override void Undo()
		{
		}

		public override void Redo()
		{
		}
	}
}
