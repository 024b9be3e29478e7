/*
 * Records edits made to a DataSet's tables as undoable commands and keeps them on an undo/redo
 * stack. The constructor subscribes to row and column events of each table present at
 * construction. Changes are collected only between Begin and Commit, which wraps them into one
 * CompositeCommand and pushes it. Undo and Redo replay commands while isChanging suppresses
 * recording, and each stack change raises CommandsStackChanged.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Welralix.Cyleza.Model.Commands
{
	public class CommandManager
	{
		List<Command> commands = new List<Command>();
		List<Command> currentTransaction = null;
		readonly DataSet dataSet;
		/// <summary>
		/// Index of the most recently applied command; -1 means nothing can be undone.
		/// </summary>
		int currentIndex = -1;
		private bool isChanging = false;

		public CommandManager(DataSet dataSet)
		{
			this.dataSet = dataSet;
			foreach (DataTable table in dataSet.Tables)
			{
				table.RowDeleting += new DataRowChangeEventHandler(table_RowChanged);
				table.RowChanged += new DataRowChangeEventHandler(table_RowChanged);
				table.ColumnChanging += new DataColumnChangeEventHandler(table_ColumnChanging);
			}
		}

		/// <summary>
		/// Captures each proposed column value; outside a Begin/Commit pair the command is built
		/// but dropped.
		/// </summary>
		void table_ColumnChanging(object sender, DataColumnChangeEventArgs e)
		{
			if (isChanging) return;
			Command command = new UpdateColumnCommand(e.Row, e.Column, e.ProposedValue);
			if (currentTransaction != null) currentTransaction.Add(command);
		}

		void table_RowChanged(object sender, DataRowChangeEventArgs e)
		{
			if (isChanging) return;
			// Any action other than Add or Delete records a NullCommand; value edits arrive
			// through table_ColumnChanging instead.
			Command command = new NullCommand();
			switch (e.Action)
			{
				case DataRowAction.Add:
					command = new NewRowCommand(e.Row);
					break;
				case DataRowAction.Delete:
					command = new DeleteRowCommand(e.Row);
					break;
			}

			if (currentTransaction != null) currentTransaction.Add(command);
		}

		public void Begin()
		{
			if (currentTransaction != null) throw new InvalidOperationException();

			currentTransaction = new List<Command>();
		}

		public void Commit()
		{
			if (currentTransaction == null) throw new InvalidOperationException();
			CompositeCommand command = new CompositeCommand(currentTransaction);
			PushCommand(command);
			currentTransaction = null;
		}

		private void PushCommand(Command command)
		{
			// Inserting after the current position and trimming the tail discards redo history:
			// with [A,B,C] and index 0, pushing D gives [A,D,B,C] and index 1, then RemoveRange(2,
			// 2) leaves [A,D].
			commands.Insert(++currentIndex, command);
			commands.RemoveRange(currentIndex + 1, commands.Count - currentIndex - 1);
			OnCommandsStackChanged(CommandStackAction.Push);
		}

		public bool CanUndo()
		{
			return currentIndex >= 0;
		}

		public bool CanRedo()
		{
			return currentIndex < commands.Count - 1;
		}

		public void Undo()
		{
			if (CanUndo())
			{
				isChanging = true;
				// Constraint checking is off while the command reverts rows, and the finally block
				// turns it back on even if Undo throws.
				dataSet.EnforceConstraints = false;

				try
				{
					commands[currentIndex].Undo();
					currentIndex--;
					OnCommandsStackChanged(CommandStackAction.Undo);
				}
				finally
				{
					dataSet.EnforceConstraints = true;
					isChanging = false;
				}
			}
		}

		public void Redo()
		{
			if (CanRedo())
			{
				isChanging = true;

				try
				{
					commands[++currentIndex].Redo();
					OnCommandsStackChanged(CommandStackAction.Redo);
				}
				finally
				{
					isChanging = false;
				}
			}
		}

		protected void OnCommandsStackChanged(CommandStackAction action)
		{
			if (CommandsStackChanged != null) CommandsStackChanged(this, new CommandStackEventArgs(action));
		}

		public event CommandEventHandler CommandsStackChanged;
	}
}
