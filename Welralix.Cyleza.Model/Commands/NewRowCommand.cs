/*
 * An undoable command for a newly added data row; it keeps the row's values so the row can be
 * removed and then added again.
 */
using System.Data;

namespace Welralix.Cyleza.Model.Commands
{
    public class NewRowCommand : DataRowCommand
    {
        private readonly object[] items;

        public NewRowCommand(DataRow data)
            : base(data)
        {
            // These values are taken at construction, so Redo still has them after Undo has
            // deleted the row.
            items = data.ItemArray;
        }

        public override void Undo()
        {
            if (Data != null)
                Data.Delete();
        }

        public override void Redo()
        {
            // This adds a new row built from the saved values; Data is not replaced by it.
            Data.Table.Rows.Add(items);
        }

        public override string ToString()
        {
            return "New row " + Data;
        }
    }
}
