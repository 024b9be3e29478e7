/*
 * The typed DataSet behind every map, written by hand in the style of a generated one. Nodes and
 * Links are its two tables; the relations FromLinks and ToLinks join a link's ends to their nodes,
 * and their foreign-key constraints remove a node's links with the node. NodesRow reads the Style
 * and ParamList columns as objects and resolves its Has Icon links through the owning map's
 * IconSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Welralix.Cyleza.Model.Parameters;
using Welralix.Cyleza.Model.Styles;

namespace Welralix.Cyleza.Model
{
    public class MapData : DataSet
    {
        /// <summary>
        /// Shared by every row's NodeStyle getter and setter, so stored style text is written and
        /// read the same way.
        /// </summary>
        private static readonly XmlSerializer styleSerializer = new XmlSerializer(typeof(Style));

        private readonly NodesDataTable tableNodes;
        private readonly LinksDataTable tableLinks;
        /// <summary>
        /// Null when the public constructor is used; NodesRow.Icons then finds no icons, because
        /// icons are looked up through the owner's IconSet.
        /// </summary>
        private readonly Map owner;

        public MapData()
        {
            DataSetName = "MapData";
            tableNodes = new NodesDataTable();
            tableLinks = new LinksDataTable();
            Tables.Add(tableNodes);
            Tables.Add(tableLinks);
            // These relations also add foreign-key constraints. A link whose From or To names no
            // existing node cannot be added, though a null end is allowed. GetLinksRowsByFromLinks
            // and GetLinksRowsByToLinks look the relations up by these exact names.
            Relations.Add("FromLinks", tableNodes.IdColumn, tableLinks.FromColumn);
            Relations.Add("ToLinks", tableNodes.IdColumn, tableLinks.ToColumn);
        }

        internal MapData(Map owner) : this()
        {
            this.owner = owner;
        }

        public NodesDataTable Nodes
        {
            get { return tableNodes; }
        }

        public LinksDataTable Links
        {
            get { return tableLinks; }
        }

        /// <summary>
        /// GetString and SetString translate between DBNull and null, so every string property
        /// reads null for an unset column and accepts null to clear it.
        /// </summary>
        private static string GetString(DataRow row, DataColumn column)
        {
            return row.IsNull(column) ? null : (string)row[column];
        }

        private static void SetString(DataRow row, DataColumn column, string value)
        {
            row[column] = (object)value ?? DBNull.Value;
        }

        public class NodesDataTable : TypedTableBase<NodesRow>
        {
            public NodesDataTable()
            {
                TableName = "Nodes";
                // The nine-argument AddNodesRow passes its values positionally to Rows.Add, so
                // they must stay in this column order.
                IdColumn = Columns.Add("Id", typeof(string));
                NameColumn = Columns.Add("Name", typeof(string));
                NoteColumn = Columns.Add("Note", typeof(string));
                BodyTypeColumn = Columns.Add("BodyType", typeof(string));
                BodySizeColumn = Columns.Add("BodySize", typeof(int));
                SpaceColumn = Columns.Add("Space", typeof(string));
                StyleColumn = Columns.Add("Style", typeof(string));
                TypeColumn = Columns.Add("Type", typeof(string));
                ParamListColumn = Columns.Add("ParamList", typeof(string));
                // The key on Id makes Rows.Find work and makes adding a second row with the same
                // id throw.
                PrimaryKey = new[] { IdColumn };
            }

            public DataColumn IdColumn { get; private set; }
            internal DataColumn NameColumn { get; private set; }
            internal DataColumn NoteColumn { get; private set; }
            internal DataColumn BodyTypeColumn { get; private set; }
            internal DataColumn BodySizeColumn { get; private set; }
            internal DataColumn SpaceColumn { get; private set; }
            public DataColumn StyleColumn { get; private set; }
            internal DataColumn TypeColumn { get; private set; }
            public DataColumn ParamListColumn { get; private set; }

            public NodesRow FindById(string id)
            {
                // Returns null when no row has the id.
                return (NodesRow)Rows.Find(id);
            }

            public NodesRow AddNodesRow(string id, string name, string space, string type)
            {
                // BodySize is stored as 0 rather than null, and HasImage treats 0 as having no
                // resource.
                return AddNodesRow(id, name, null, null, 0, space, null, type, null);
            }

            public NodesRow AddNodesRow(string name, string note, string bodyType, int bodySize, string space, string style, string type, string paramList)
            {
                // This overload gives the node a new GUID as its id.
                return AddNodesRow(Guid.NewGuid().ToString(), name, note, bodyType, bodySize, space, style, type, paramList);
            }

            public NodesRow AddNodesRow(string id, string name, string note, string bodyType, int bodySize, string space, string style, string type, string paramList)
            {
                // A null argument makes Rows.Add use the column default, which is DBNull here, so
                // it reads back as null.
                return (NodesRow)Rows.Add(id, name, note, bodyType, bodySize, space, style, type, paramList);
            }

            public void RemoveNodesRow(NodesRow row)
            {
                // Removing a node also removes its links through the cascading foreign keys.
                Rows.Remove(row);
            }

            protected override Type GetRowType()
            {
                return typeof(NodesRow);
            }

            /// <summary>
            /// Makes the table build NodesRow objects, so rows taken from Rows, Find or relations
            /// can be cast to NodesRow.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new NodesRow(builder);
            }

            /// <summary>
            /// DataTable uses this when cloning or copying, so copies keep the typed table.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new NodesDataTable();
            }
        }

        public class LinksDataTable : TypedTableBase<LinksRow>
        {
            public LinksDataTable()
            {
                TableName = "Links";
                IdColumn = Columns.Add("Id", typeof(string));
                FromColumn = Columns.Add("From", typeof(string));
                ToColumn = Columns.Add("To", typeof(string));
                TypeColumn = Columns.Add("Type", typeof(string));
                PrimaryKey = new[] { IdColumn };
            }

            internal DataColumn IdColumn { get; private set; }
            internal DataColumn FromColumn { get; private set; }
            public DataColumn ToColumn { get; private set; }
            internal DataColumn TypeColumn { get; private set; }

            public LinksRow FindById(string id)
            {
                return (LinksRow)Rows.Find(id);
            }

            public LinksRow AddLinksRow(string id, NodesRow from, NodesRow to, string type)
            {
                // Rows are passed in but only their ids are stored. A null row gives a null end.
                return (LinksRow)Rows.Add(id, from == null ? null : from.Id, to == null ? null : to.Id, type);
            }

            public void RemoveLinksRow(LinksRow row)
            {
                Rows.Remove(row);
            }

            protected override Type GetRowType()
            {
                return typeof(LinksRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new LinksRow(builder);
            }

            protected override DataTable CreateInstance()
            {
                return new LinksDataTable();
            }
        }

        public class NodesRow : DataRow
        {
            /// <summary>
            /// Cached once, since every property needs this table's column objects.
            /// </summary>
            private readonly NodesDataTable table;
            /// <summary>
            /// Style, ParamList and the icon links are parsed lazily into these caches. Writing
            /// those columns or links directly does not clear them, so callers must then call
            /// SetNodeStyleNull, SetNodeParamListNull or SetIconsNull.
            /// </summary>
            private Style nodeStyle;
            private ParametersList nodeParamList;
            private List<string> iconIds;

            internal NodesRow(DataRowBuilder builder) : base(builder)
            {
                table = (NodesDataTable)Table;
            }

            public string Id
            {
                get { return GetString(this, table.IdColumn); }
                set { SetString(this, table.IdColumn, value); }
            }

            public string Name
            {
                get { return GetString(this, table.NameColumn); }
                set { SetString(this, table.NameColumn, value); }
            }

            public string Note
            {
                get { return GetString(this, table.NoteColumn); }
                set { SetString(this, table.NoteColumn, value); }
            }

            public string BodyType
            {
                get { return GetString(this, table.BodyTypeColumn); }
                set { SetString(this, table.BodyTypeColumn, value); }
            }

            public int BodySize
            {
                // A null BodySize reads as 0.
                get { return IsBodySizeNull() ? 0 : (int)this[table.BodySizeColumn]; }
                set { this[table.BodySizeColumn] = value; }
            }

            public string Space
            {
                get { return GetString(this, table.SpaceColumn); }
                set { SetString(this, table.SpaceColumn, value); }
            }

            public string Style
            {
                get { return GetString(this, table.StyleColumn); }
                set { SetString(this, table.StyleColumn, value); }
            }

            public string Type
            {
                get { return GetString(this, table.TypeColumn); }
                set { SetString(this, table.TypeColumn, value); }
            }

            public string ParamList
            {
                get { return GetString(this, table.ParamListColumn); }
                set { SetString(this, table.ParamListColumn, value); }
            }

            public bool IsBodySizeNull()
            {
                return IsNull(table.BodySizeColumn);
            }

            public void SetBodySizeNull()
            {
                this[table.BodySizeColumn] = DBNull.Value;
            }

            public void SetBodyTypeNull()
            {
                this[table.BodyTypeColumn] = DBNull.Value;
            }

            public LinksRow[] GetLinksRowsByFromLinks()
            {
                // The cast succeeds because GetChildRows builds its array from the child table's
                // GetRowType, which for the Links table is LinksRow.
                return (LinksRow[])GetChildRows("FromLinks");
            }

            public LinksRow[] GetLinksRowsByToLinks()
            {
                return (LinksRow[])GetChildRows("ToLinks");
            }

            public NodesRow TypeNode
            {
                // Type and Space hold ids of other rows in this table. Each gives null when unset
                // or when no such node exists.
                get { return Type == null ? null : table.FindById(Type); }
            }

            public NodesRow SpaceNode
            {
                get { return Space == null ? null : table.FindById(Space); }
            }

            public string SpaceName
            {
                // Space must name an existing node, or SpaceNode is null and this throws.
                get { return SpaceNode.Name; }
            }

            public bool IsSpaceEmpty
            {
                // The empty space is itself a node, so a node is in it exactly when Space equals
                // that node's id.
                get { return Space == Map.EmptySpaceId; }
            }

            public bool IsInTable
            {
                // A row is Detached before it is added and after it is removed.
                get { return RowState != DataRowState.Detached; }
            }

            public bool HasImage
            {
                get { return !IsBodySizeNull() && BodySize != 0; }
            }

            public void CloneTo(NodesRow row)
            {
                // Copies every column, Id included, so the target gets this node's id. The
                // target's cached style, parameters and icons are not cleared.
                row.ItemArray = ItemArray;
            }

            public Style NodeStyle
            {
                get
                {
                    if (nodeStyle == null)
                        nodeStyle = string.IsNullOrEmpty(Style) ? new Style() : (Style)styleSerializer.Deserialize(new StringReader(Style));
                    return nodeStyle;
                }
                set
                {
                    StringWriter writer = new StringWriter();
                    // Written without an XML declaration or namespace attributes, so the column
                    // holds just the style element.
                    using (XmlWriter xml = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
                        styleSerializer.Serialize(xml, value, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
                    Style = writer.ToString();
                    // Clearing the cache makes the next get parse the stored text again, rather
                    // than handing back the object that was passed in.
                    nodeStyle = null;
                }
            }

            public ParametersList NodeParamList
            {
                get
                {
                    // Null or empty ParamList text parses to an empty list.
                    if (nodeParamList == null) nodeParamList = ParametersList.Parse(ParamList);
                    return nodeParamList;
                }
                set
                {
                    // ToString gives ParametersList's XML form. Edits made to a list obtained from
                    // the getter are stored only when it is assigned back this way.
                    ParamList = value.ToString();
                    nodeParamList = null;
                }
            }

            public Icon[] Icons
            {
                get
                {
                    if (iconIds == null)
                    {
                        iconIds = new List<string>();
                        // Icon ids are the To ends of this node's outgoing links whose type is the
                        // has-icon link type. They are cached, but resolved on each call, so ids
                        // missing from the IconSet are simply left out.
                        foreach (LinksRow link in GetLinksRowsByFromLinks())
                            if (link.Type == Map.HasIconLinkTypeId) iconIds.Add(link.To);
                    }
                    List<Icon> icons = new List<Icon>();
                    MapData data = (MapData)Table.DataSet;
                    foreach (string id in iconIds)
                    {
                        Icon icon = data.owner == null ? null : data.owner.IconSet.GetIconById(id);
                        if (icon != null) icons.Add(icon);
                    }
                    return icons.ToArray();
                }
            }

            public void SetNodeStyleNull()
            {
                nodeStyle = null;
            }

            public void SetNodeParamListNull()
            {
                nodeParamList = null;
            }

            public void SetIconsNull()
            {
                iconIds = null;
            }
        }

        public class LinksRow : DataRow
        {
            private readonly LinksDataTable table;

            internal LinksRow(DataRowBuilder builder) : base(builder)
            {
                table = (LinksDataTable)Table;
            }

            public string Id
            {
                get { return GetString(this, table.IdColumn); }
                set { SetString(this, table.IdColumn, value); }
            }

            public string From
            {
                get { return GetString(this, table.FromColumn); }
                set { SetString(this, table.FromColumn, value); }
            }

            public string To
            {
                get { return GetString(this, table.ToColumn); }
                set { SetString(this, table.ToColumn, value); }
            }

            public string Type
            {
                get { return GetString(this, table.TypeColumn); }
                set { SetString(this, table.TypeColumn, value); }
            }

            public bool IsFromNull()
            {
                return IsNull(table.FromColumn);
            }

            public void CloneTo(LinksRow row)
            {
                row.ItemArray = ItemArray;
            }
        }
    }
}
