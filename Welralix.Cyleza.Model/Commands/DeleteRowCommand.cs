using System.Data;

namespace Welralix.Cyleza.Model.Commands
{
	public class DeleteRowCommand : DataRowCommand
	{
		private readonly object[] items;

		public DeleteRowCommand(DataRow data) : base(data)
		{
			items = data.ItemArray;
		}

		public override void Undo()
		{
			//old delete commands have a detached datarow, so we cannot use the Data reference
			Data.Table.Rows.Add(items);
		}

		public override void Redo()
		{
			if (Data != null) Data.Delete();
		}

		public override string ToString()
		{
			return "Delete row " + Data;
		}
	}
}
