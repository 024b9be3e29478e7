/*
 * Defines the command-stack event handler and its push, undo and redo actions.
 */
namespace Welralix.Cyleza.Model.Commands
{
	public delegate void CommandEventHandler(object sender, CommandStackEventArgs e);

	public enum CommandStackAction
	{
		Push = 0,
		Undo = 1,
		Redo = 2,
	}
}
