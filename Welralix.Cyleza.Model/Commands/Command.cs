/*
 * Base for undoable edits: each command can reverse and reapply itself.
 */
namespace Welralix.Cyleza.Model.Commands
{
    public abstract class Command
    {
        public abstract void Undo();

        public abstract void Redo();
    }
}
