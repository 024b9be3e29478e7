/*
 * Base for commands that edit one DataRow. It snapshots the row's primary key values at
 * construction, so Data can still find the row once the held object has been detached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Welralix.Cyleza.Model.Commands
{
    public abstract class DataRowCommand : Command
    {
        private readonly DataRow data;

        public DataRow Data
        {
            get
            {
                // A detached row falls back to the table row with the captured key. Otherwise the
                // held object is returned as is.
                if (data.RowState == DataRowState.Detached && data.Table.Rows.Contains(primaryKey.ToArray()))
                    return data.Table.Rows.Find(primaryKey.ToArray());
                else
                    return data;
            }
        }
        
        private readonly List<object> primaryKey = new List<object>();
        public DataRowCommand(DataRow data)
        {
            AssertUtils.ArgumentNotNull(data);
            this.data = data;
            foreach (DataColumn column in data.Table.PrimaryKey)
                primaryKey.Add(data[column]);
        }
    }

}
