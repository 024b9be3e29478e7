/*
 * Records one cell change as an old and a new value. Undo and Redo write them through Data, so
 * they still reach a row that was re-added under the same key.
 */
using System.Data;

namespace Welralix.Cyleza.Model.Commands
{
    public class UpdateColumnCommand : DataRowCommand
    {
        readonly DataColumn column;
        readonly object newValue;
        readonly object oldValue;

        public UpdateColumnCommand(DataRow data, DataColumn column, object newValue)
            : base(data)
        {
            this.column = column;
            this.newValue = newValue;
            // This is read at creation, so build the command before changing the cell. The
            // constructor itself never writes newValue; Redo does.
            this.oldValue = data[column];
        }

        public override void Undo()
        {
            Data[column] = oldValue;
        }

        public override void Redo()
        {
            Data[column] = newValue;
        }

        public override string ToString()
        {
            return "Update column " + column.ColumnName
                + ": old value: "
                + oldValue
                + ", new value: "
                + newValue;
        }
    }
}
