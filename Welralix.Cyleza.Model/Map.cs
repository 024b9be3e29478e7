/*
 * Keeps a whole map in one MapData dataset: ordinary nodes, clouds (spaces), node types, link
 * types, icon groups, icons and bookmarks are all rows of the Nodes table, joined by links whose
 * Type is itself a node id. Both public constructors chain to the private one, which sets up a
 * per-instance temp folder, then fill the dataset, add or reset the mandatory system nodes, merge
 * the built-in icons and hook the dataset events. Edits are meant to run between Begin and Commit,
 * which bracket CommandManager commands and record selections in ChangesHistory so Undo and Redo
 * restore data and selection together. Column and row handlers collect the ids of touched nodes in
 * changedNodes, and OnDataChanged passes them to subscribers after every commit, undo or redo.
 * Copy and paste export a selection to a separate MapData plus attached files in a shared buffer
 * folder, then import it under fresh ids and unique names.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.IO;
using Welralix.Cyleza.Model.Commands;
using Welralix.Cyleza.Model.Parameters;
using Welralix.Cyleza.Model.Styles;
using Welralix.Cyleza.Model.Properties;
using System.Text;
using System.Xml;

namespace Welralix.Cyleza.Model
{
    /// <summary>
    /// <para>
    /// Представляет карту.
    /// </para>
    /// </summary>
    public class Map
    {
        #region Declarations
        /// <summary>
        /// Делегат для обработки событий, в результате обновления карты.
        /// </summary>
        public event DataChangedEventHandler DataChanged
        {
            // Handlers are combined and removed under a lock on the map instance; the combined
            // delegate is invoked from OnDataChanged.
            add { lock (this) { mapDataChanged += value; } }
            remove { lock (this) { mapDataChanged -= value; } }
        }

        /// <summary>
        /// Имя атрибута версии формата файла карты.
        /// </summary>
        public const String VersionAttrName = "version";
        /// <summary>
        /// Stamped onto the root element of Map.xml by SaveFileVersion each time the map is saved;
        /// the Version property below is separate and is not set from it.
        /// </summary>
        private const String CurrentVersion = "0.1.13";

        /// <summary>
        /// Название новой карты по умолчанию.
        /// </summary>
        private const String DefaultMapName = "New Map";

        /// <summary>
        /// Идентификатор главного узла.
        /// </summary>
        public const string MainNodeId = "$MAIN";
        /// <summary>
        /// Идентификатор пустого типа ссылок.
        /// </summary>
        public const string EmptyLinkTypeId = "$EMPTY_LINK_TYPE";
        /// <summary>
        /// Идентификатор типа ссылок наличия иконки.
        /// </summary>
        public const string HasIconLinkTypeId = "$HAS_ICON";
        /// <summary>
        /// Идентификатор типа ссылок наличия закладки.
        /// </summary>
        public const string InBookmarkLinkTypeId = "$IN_BOOKMARK";
        /// <summary>
        /// Идентификатор типа узла пустого типа.
        /// </summary>
        public const string EmptyNodeTypeId = "$EMPTY_NODE_TYPE";
        /// <summary>
        /// Идентификатор типа узла группы иконок.
        /// </summary>
        public const string IconGroupTypeId = "$ICON_GROUP";
        /// <summary>
        /// Идентификатор типа узла закладки.
        /// </summary>
        public const string BookmarkTypeId = "$BOOKMARK";

        /// <summary>
        /// Идентификатор пустого пространства.
        /// </summary>
        public const string EmptySpaceId = "$NO_SPACE";
        /// <summary>
        /// Идентификатор пространства системных узлов.
        /// </summary>
        public const string SystemSpaceId = "$SYSTEM_SPACE";
        /// <summary>
        /// Идентификатор пространства узлов-типов узлов.
        /// </summary>
        public const string NodeTypeSpaceId = "$NODE_TYPE";
        /// <summary>
        /// Идентификатор пространства узлов-типов ссылок.
        /// </summary>
        public const string LinkTypeSpaceId = "$LINK_TYPE";
        /// <summary>
        /// Идентификатор пространства узлов-пространств.
        /// </summary>
        public const string SpacesSpaceId = "$SPACE";

        /// <summary>
        /// Display names of the system nodes. CheckSystemNode writes them back on every
        /// construction, so a loaded file cannot keep other names for these ids. ChangeLinkType
        /// also gives this name for a blank type name.
        /// </summary>
        private const String EmptyLinkType = "?";

        private const String HasIconLinkType = "Has Icon";

        private const String InBookmarkLinkType = "In bookmark";

        private const String EmptyNodeType = "No type";

        private const string IconGroupType = "Icon group";

        private const string BookmarkType = "Bookmark";

        /// <summary>
        /// Besides naming EmptySpaceId, this name is what AddNode(name) passes as its cloud, and
        /// the fallback GetSpaceNodeByName uses for a blank cloud name.
        /// </summary>
        private const String EmptySpace = "No cloud";

        /// <summary>
        /// The space of icons and of bookmarks, because AddBookmark creates bookmarks here. Being a
        /// system space, it keeps them out of GetNodesByName results.
        /// </summary>
        private const String SystemSpace = "Icons";

        private const String NodeTypeSpace = "Node types";

        private const String LinkTypeSpace = "Link types";

        private const String SpacesSpace = "Clouds";  

        /// <summary>
        /// Stays null for a map created from scratch until Save assigns the target path.
        /// </summary>
        private String url;

        /// <summary>
        /// The single dataset behind the map; every method here reads or edits it, and
        /// CommandManager is built on it.
        /// </summary>
        private MapData map;

        /// <summary>
        /// Rebuilt by ImportIcons after the merge, and refreshed against this map on every
        /// OnDataChanged.
        /// </summary>
        private IconSet iconSet;

        private NavigationHistory navigationHistory;

        /// <summary>
        /// Moves in step with commandsManager: Begin and Commit record selections here, and Undo
        /// and Redo walk it back and forward.
        /// </summary>
        private ChangesHistory changesHistory;

        private CommandManager commandsManager;
        /// <summary>
        /// Set by Commit and cleared by Save. Undo and Redo leave it untouched.
        /// </summary>
        private bool isChanged = false;

        /// <summary>
        /// Map.xml inside tempPath. The load constructor reads it after unpacking, and Save writes
        /// it before packing.
        /// </summary>
        private String mapDoc;
        /// <summary>
        /// Folder of attached files, one per node, each named by the node id.
        /// </summary>
        private String binPath;
        /// <summary>
        /// Static, so every Map in the process shares one clipboard folder. Files in it are named
        /// by the id of the node in the map they were copied from.
        /// </summary>
        private static String bufferPath = Path.GetTempPath() + "Buffer/";

        private string version = String.Empty;

        /// <summary>
        /// Per-instance working folder named after mapGUID, so two open maps never share Map.xml or
        /// attachments; DeleteTempFiles removes it.
        /// </summary>
        private String tempPath;

        private DataChangedEventHandler mapDataChanged;

        /// <summary>
        /// List of changed nodes.
        /// </summary>
        private List<String> changedNodes = new List<String>();
        /// <summary>
        /// Map unique identifier. Used as arhive namespace.
        /// </summary>
        private readonly String mapGUID;

        /// <summary>
        /// "Mandatory" node identifiers. The collection does not contains bookmark identifiers.
        /// </summary>
        public static readonly List<String> MandatoryIds = new List<String>(new[]{ 
            MainNodeId, EmptyLinkTypeId, HasIconLinkTypeId, InBookmarkLinkTypeId, EmptyNodeTypeId, IconGroupTypeId, BookmarkTypeId, EmptySpaceId, 
            SystemSpaceId, NodeTypeSpaceId, LinkTypeSpaceId, SpacesSpaceId});

        /// <summary>
        /// Link types that GetLinks leaves out when GetResultSetByFilter collects the neighbours of
        /// a selection.
        /// </summary>
        public static readonly List<String> SystemLinkTypesIds = new List<String>(new[] {
            HasIconLinkTypeId, InBookmarkLinkTypeId});

        /// <summary>
        /// "System" spaces identifiers. These spaces can't be changed by the user interaction, only by the link operations.
        /// </summary>
        public static readonly List<String> SystemSpacesIds = new List<String>(new[] {
            SystemSpaceId, NodeTypeSpaceId, LinkTypeSpaceId, SpacesSpaceId });
        #endregion Declarations

        #region Properties
        /// <summary>
        /// Uri to the Map file.
        /// </summary>
        public string Url
        {
            get { return url; }
        }

        public NavigationHistory NavigationHistory
        {
            get { return navigationHistory; }
        }

        public IconSet IconSet
        {
            get { return iconSet; }
        }

        public bool IsChanged
        {
            // True after any Commit, Undo or Redo until the next Save.
            get { return isChanged; }
        }

        public String Version 
        { 
            get { return version; } 
            set { version = value; } 
        }
        #endregion Properties



        #region PublicMethods

        #region Transaction
        /// <summary>
        /// Shorthand that records the current navigation selection as the selection to return to on
        /// undo.
        /// </summary>
        public void Begin(Change change)
        {
            Begin(navigationHistory.GetCurrent(), change);
        }

        /// <summary>
        /// Сигнализирует о начале транзакции.
        /// </summary>
        public void Begin(Selection selection, Change change)
        {
            // The list is emptied first so that the DataChanged event at Commit reports only the
            // nodes touched inside this transaction.
            changedNodes.Clear();
            commandsManager.Begin();
            changesHistory.AddBeginJump(selection, change);
        }

        /// <summary>
        /// Сигнализирует о завершении транзакции.
        /// </summary>
        public void Commit()
        {
            Commit(navigationHistory.GetCurrent());
        }

        /// <summary>
        /// Сигнализирует о завершении транзакции.
        /// </summary>
        public void Commit(Selection selection)
        {
            // The commands are closed before the commit jump is recorded. isChanged and the event
            // come last, so subscribers see the finished transaction and the nodes collected since
            // Begin.
            commandsManager.Commit();
            changesHistory.AddCommitJump(selection);

            isChanged = true;
            OnDataChanged();
        }
        #endregion Transaction

        #region Undo/Redo
        public Boolean CanUndo()
        {
            return commandsManager.CanUndo();
        }

        public Boolean CanRedo()
        {
            return commandsManager.CanRedo();
        }

        /// <summary>
        /// The undone commands fire the dataset handlers, which refill changedNodes before the
        /// event. The event is raised before changesHistory.Back, so it reports CurrentChange as it
        /// stands before stepping back. The selection returned by Back is the one to restore.
        /// </summary>
        public Selection Undo()
        {
            changedNodes.Clear();
            if (CanUndo()) isChanged = true;
            commandsManager.Undo();
            OnDataChanged();
            return changesHistory.Back();
        }

        public Selection Redo()
        {
            changedNodes.Clear();
            if (CanRedo()) isChanged = true;
            // Unlike Undo, the history is moved forward before the event, so CurrentChange is read
            // after Forward.
            commandsManager.Redo();
            Selection selection = changesHistory.Forward();
            OnDataChanged();
            return selection;
        }
        #endregion Undo/Redo

        #region DataChanged
        protected void OnDataChanged()
        {
            // Icons are refreshed before any handler runs, so subscribers already see icon changes
            // made by the change. The handlers receive a copy of changedNodes as an array.
            iconSet.Refresh(this);
            if (mapDataChanged != null)
            {
                mapDataChanged(this, new ChangeEventArgs(changesHistory.CurrentChange, changedNodes.ToArray())
                );
            }
        }
        #endregion DataChanged

        #region Initialization
        /// <summary>
        /// Constructor. Creates new map.
        /// </summary>
        internal Map()
            : this(true)
        {
            // A null url marks a map that has never been saved.
            url = null;

            // CreateDirectory also creates tempPath, the parent of binPath, which the private
            // constructor does not create.
            Directory.CreateDirectory(binPath);

            // Mandatory data comes before InitializeMap, so a new map already has its clouds,
            // types and main node when the icons are merged.
            CheckMandatoryData();

            InitializeMap();
        }

        /// <summary>
        /// Constructor. Creates map loaded from file.
        /// </summary>
        /// <param name="url"> Buffer file name. </param>
        internal Map(String url)
            : this(true)
        {
            // The package must be unpacked into tempPath before Map.xml can be read from mapDoc.
            // binPath may be missing when the package holds no attachments, so it is created if
            // absent.
            PackageUtils.Unzip(url, tempPath);

            if (!Directory.Exists(binPath))
            {
                Directory.CreateDirectory(binPath);
            }

            map.ReadXml(mapDoc);

            this.url = url;

            // Runs after ReadXml, so a file lacking some system node gets it added, and renamed
            // system nodes get their names back.
            CheckMandatoryData();

            InitializeMap();
        }

        /// <summary>
        /// Merges the built-in icon library into this map. A throwaway Map is built with the
        /// private constructor only, because the public ones call InitializeMap, which would call
        /// ImportIcons again without end. The resource package is unpacked into the throwaway map's
        /// temp folder and read. Every icon group and icon is then selected and exported without
        /// copying images. The export's Namespace is the throwaway map's GUID, so Merge finds the
        /// icon attachments in its bin folder.
        /// </summary>
        private void ImportIcons()
        {
            Map subMap = new Map(true);

            MemoryStream stream = new MemoryStream(Resources.Icons);
            PackageUtils.Unzip(stream, subMap.tempPath);
            subMap.map.ReadXml(subMap.mapDoc);
            subMap.iconSet = new IconSet(subMap);
            Selection selection = new Selection();
            foreach (IconGroup group in subMap.IconSet)
            {
                selection.Add(group.NodeId);
                foreach (Icon icon in group) selection.Add(icon.NodeId);
            }

            // copyImages is false here, so the shared clipboard folder is left untouched.
            // Attachments travel through Merge instead.
            MapData temp = subMap.GetDataSetBySelection(selection, false);
            Merge(temp);
            // The IconSet is rebuilt on this map because the merge added group and icon rows that
            // the old set, if any, did not contain.
            iconSet = new IconSet(this);
            // Every group also present in the built-in library is flagged as default. Groups that
            // came only from the loaded map are not flagged.
            foreach (IconGroup group in IconSet) if (subMap.IconSet.GetGroupById(group.NodeId) != null) group.SetAsDefault();

            // Deleted only after Merge has copied the attachments out of this folder.
            Directory.Delete(subMap.tempPath, true);
        }



        /// <summary>
        /// Отработка изменения колонки.
        /// </summary>
        void Nodes_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // A change to the raw Style or ParamList column resets the row's NodeStyle or
            // NodeParamList value through its Set...Null method.
            if (e.Column == map.Nodes.StyleColumn) ((MapData.NodesRow)e.Row).SetNodeStyleNull();
            else if (e.Column == map.Nodes.ParamListColumn) ((MapData.NodesRow)e.Row).SetNodeParamListNull();
            // Only rows already in the table are recorded, so a row still being built does not
            // show up in the change event. Each id is recorded once per transaction.
            if (((MapData.NodesRow)e.Row).IsInTable)
            {
                String id = ((MapData.NodesRow)e.Row).Id;
                if (!changedNodes.Contains(id)) changedNodes.Add(id);
            }
        }

        /// <summary>
        /// Отработка удаления ссылки.
        /// </summary>
        void Links_RowDeleting(object sender, DataRowChangeEventArgs e)
        {
            // Handled while the row still exists, so its From value can be read to find the source
            // node.
            NullNodeProperties(e.Row);
        }


        /// <summary>
        /// Отработка добавления или удаления ссылки.
        /// </summary>
        void Links_RowChanged(object sender, DataRowChangeEventArgs e)
        {
            // A new link, for example a Has Icon link, can change the icons of its source node, so
            // that node's icons are reset.
            if (e.Action == DataRowAction.Add || e.Action == DataRowAction.Delete) NullNodeProperties(e.Row);
        }


        /// <summary>
        /// Отработка изменения колонки.
        /// </summary>
        void Links_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // Retargeting a link, as ChangeNodeIcon and AddNodeIcon do, changes which icon the
            // source node shows, so its icons are reset as well.
            if (e.Column == map.Links.ToColumn) NullNodeProperties(e.Row);
        }

        /// <summary>
        /// Сбрасывает иконки узла, из которого выходит ссылка.
        /// </summary>
        /// <param name="row">Строчка ссылки.</param>
        private void NullNodeProperties(DataRow row)
        {
            // Resets the Icons value of the link's source node and adds that node to changedNodes.
            // A link without From, or with an unknown From, is ignored.
            MapData.LinksRow linksRow = (MapData.LinksRow)row;
            if (linksRow != null && !linksRow.IsFromNull())
            {
                MapData.NodesRow nodesRow = map.Nodes.FindById(linksRow.From);
                if (nodesRow != null)
                {
                    nodesRow.SetIconsNull();
                    if (!changedNodes.Contains(nodesRow.Id)) changedNodes.Add(nodesRow.Id);
                }
            }
        }

        private void InitializeMap()
        {
            // The icons are merged before the histories, the CommandManager and the dataset
            // handlers below exist, so the merge happens outside all of them.
            ImportIcons();

            navigationHistory = new NavigationHistory();

            changesHistory = new ChangesHistory();

            commandsManager = new CommandManager(map);

            // Hooked last. From here on every edit of Nodes or Links feeds changedNodes and resets
            // icons through the handlers above.
            map.Nodes.ColumnChanged += new DataColumnChangeEventHandler(Nodes_ColumnChanged);
            map.Links.ColumnChanged += new DataColumnChangeEventHandler(Links_ColumnChanged);
            map.Links.RowChanged += new DataRowChangeEventHandler(Links_RowChanged);
            map.Links.RowDeleting += new DataRowChangeEventHandler(Links_RowDeleting);
        }

        private void CheckMandatoryData()
        {
            // Clouds are created first, then link types, node types and the main node. Each later
            // node refers to a cloud id by its Space value, and the main node refers to
            // EmptySpaceId and EmptyNodeTypeId.
            CheckSpaces();

            CheckLinkTypes();

            CheckNodeTypes();

            if (!map.Nodes.Rows.Contains(MainNodeId))
            {
                // Only a map without a main node gets one, named "New Map" with a random fill
                // colour. A loaded map keeps its own name and colour.
                map.Nodes.AddNodesRow(MainNodeId, DefaultMapName, EmptySpaceId, EmptyNodeTypeId);
                ChangeNodeFillColor(MainNodeId, Style.GetRandomColor().ToString());
            }

            map.Nodes.IdColumn.AutoIncrementSeed = 100;
        }
#endregion Initialization

        #region Nodes and Links
        #region NodesAndLinks
            #region NodesCommon

        private void CheckNodeTypes()
        {
            CheckSystemNode(EmptyNodeTypeId, EmptyNodeType, NodeTypeSpaceId);
            CheckSystemNode(IconGroupTypeId, IconGroupType, NodeTypeSpaceId);
            CheckSystemNode(BookmarkTypeId, BookmarkType, NodeTypeSpaceId);
        }

        private void CheckLinkTypes()
        {
            CheckSystemNode(EmptyLinkTypeId, EmptyLinkType, LinkTypeSpaceId);
            CheckSystemNode(HasIconLinkTypeId, HasIconLinkType, LinkTypeSpaceId);
            CheckSystemNode(InBookmarkLinkTypeId, InBookmarkLinkType, LinkTypeSpaceId);
        }

        private void CheckSpaces()
        {
            CheckSystemNode(SpacesSpaceId, SpacesSpace, SpacesSpaceId);
            CheckSystemNode(LinkTypeSpaceId, LinkTypeSpace, SpacesSpaceId);
            CheckSystemNode(NodeTypeSpaceId, NodeTypeSpace, SpacesSpaceId);
            CheckSystemNode(SystemSpaceId, SystemSpace, SpacesSpaceId);
            CheckSystemNode(EmptySpaceId, EmptySpace, SpacesSpaceId);
        }

        /// <summary>
        /// Adds a missing system node. An existing one has its name, space and type forced back to
        /// the built-in values. For example, a loaded file in which "Clouds" was renamed ends up
        /// with "Clouds" again.
        /// </summary>
        private void CheckSystemNode(string id, string name, string space)
        {
            if (!map.Nodes.Rows.Contains(id)) map.Nodes.AddNodesRow(id, name, space, EmptyNodeTypeId);
            else
            {
                MapData.NodesRow node = map.Nodes.FindById(id);
                node.Name = name;
                node.Space = space;
                node.Type = EmptyNodeTypeId;
            }
        }

        public MapData.NodesRow AddNode()
        {
            // Several calls in a row give "New Node", "New Node 2" and so on, because
            // CreateNodesRow makes names unique within a cloud.
            return AddNode("New Node");
        }

        public MapData.NodesRow AddNode(String name)
        {
            return AddNode(name, EmptySpace);
        }

        public MapData.NodesRow AddNode(String name, String spaceName)
        {
            // The cloud is looked up by display name and created, with a random colour, if no such
            // cloud exists yet. A blank name means "No cloud".
            MapData.NodesRow spaceRow = GetSpaceNodeByName(spaceName);
            MapData.NodesRow newRow = CreateNodesRow(name, String.Empty, String.Empty, 0, spaceRow.Id, string.Empty, EmptyNodeTypeId, String.Empty);
            return newRow;
        }

        public MapData.NodesRow GetNodeById(string id)
        {
            return map.Nodes.FindById(id);
        }

        /// <summary>
        /// Checks node existence in current map.
        /// </summary>
        public bool IsNodeInTable(MapData.NodesRow node)
        {
            // Deleted rows still count as present, because only Detached rows are rejected.
            if (node == null) return false;
            else if (node.RowState == DataRowState.Detached) return false;
            else return true;
        }

        public void RemoveNode(string id)
        {
            // Mandatory nodes cannot be removed and raise ArgumentException. An unknown
            // non-mandatory id is ignored.
            if (!MandatoryIds.Contains(id))
            {
                MapData.NodesRow node = map.Nodes.FindById(id);
                if (node == null) return;

                // Removing a cloud moves all of its member nodes to "No cloud", each made unique
                // there as ChangeNodeSpace does. Removing a node type resets every node of that
                // type to "No type".
                if (node.Space == SpacesSpaceId)
                {
                    foreach (MapData.NodesRow assocRow in map.Nodes.Select("Space='" + id + "'"))
                    {
                        assocRow.Name = GetUniqueNodeName(assocRow.Name, EmptySpaceId);
                        assocRow.Space = EmptySpaceId;
                    }

                }
                else if (node.Space == NodeTypeSpaceId)
                {
                    foreach (MapData.NodesRow assocRow in map.Nodes.Select("Type='" + id + "'"))
                        assocRow.Type = EmptyNodeTypeId;
                }
                map.Nodes.RemoveNodesRow(node);
            }
            else
                throw new ArgumentException("Can't delete mandatory node");
        }

        public void ChangeNodeType(string id, string typeName)
        {
            // Mandatory nodes other than the main node are silently skipped.
            if (MandatoryIds.Contains(id))
                if (id != MainNodeId)
                    return;

            // A blank name means "No type". An unknown name creates a new node type with a random
            // colour, so a typo makes a new type. The id must name an existing node.
            if (typeName == String.Empty) typeName = EmptyNodeType;
            MapData.NodesRow typeRow = GetNodeByNameAndSpaceId(typeName, NodeTypeSpaceId);
            if(typeRow == null) typeRow = AddNodeType(typeName);

            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            nodeRow.Type = typeRow.Id;
        }

        private MapData.NodesRow GetNodeByNameAndSpaceId(String name, String spaceId)
        {
            // The name is escaped for the filter expression, while spaceId is inserted as given.
            // When several rows match, the first one returned by Select wins.
            MapData.NodesRow[] nodeRows = map.Nodes.Select("Name='" + EscapeText(name) + "' AND Space='" + spaceId + "'") as MapData.NodesRow[];
            if (nodeRows == null || nodeRows.Length == 0) return null;
            else return nodeRows[0];
        }

        public MapData.NodesRow GetNodeByName(String name)
        {
            // Looks in every space, so an icon or type with the same name can be returned.
            MapData.NodesRow[] nodeRows = map.Nodes.Select("Name='" + EscapeText(name) + "'") as MapData.NodesRow[];
            if (nodeRows == null || nodeRows.Length == 0) return null;
            else return nodeRows[0];
        }

        private static String EscapeText(string textToEscape)
        {
            // Doubles single quotes, the DataTable expression escape: Bob's becomes Bob''s inside
            // the quoted literal.
            return textToEscape.Replace("'", "''");
        }

        public void ChangeNodeSpace(string id, string spaceName)
        {
            // Same rule as ChangeNodeType: mandatory nodes other than the main node cannot change
            // cloud.
            if (MandatoryIds.Contains(id))
                if (id != MainNodeId)
                    return;

            MapData.NodesRow spaceRow = GetSpaceNodeByName(spaceName);
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            // A move to the cloud the node is already in does nothing, and does not rename the
            // node.
            if (nodeRow.Space == spaceRow.Id) return;

            map.EnforceConstraints = false; //временное решение проблемы с constraint и dependance
            // The name is made unique in the target cloud before the move: moving "Task" into a
            // cloud that already has "Task" gives "Task 2". When EnforceConstraints is set back to
            // true, the dataset checks all constraints again and throws if one is violated.
            nodeRow.Name = GetUniqueNodeName(nodeRow.Name, spaceRow.Id);
            nodeRow.Space = spaceRow.Id;
            map.EnforceConstraints = true;
        }

        private MapData.NodesRow GetSpaceNodeByName(string spaceName)
        {
            // The cloud is found by display name among the nodes of the Clouds space, and is
            // created when missing.
            if (spaceName == String.Empty) spaceName = EmptySpace;
            MapData.NodesRow spaceRow = GetNodeByNameAndSpaceId(spaceName, SpacesSpaceId);
            if (spaceRow == null) spaceRow = AddNodeSpace(spaceName);
            return spaceRow;
        }

        /// <summary>
        /// Adds new space node. Ensures name uniqueness.
        /// </summary>
        private MapData.NodesRow AddNodeSpace(String name)
        {
            // Cloud nodes live in the Clouds space and get a random fill colour, as node types do.
            MapData.NodesRow newRow = AddNode(name, SpacesSpace);
            ChangeNodeFillColor(newRow.Id, Style.GetRandomColor().ToString());
            return newRow;
        }
        #endregion NodesCommon
            #region LinksCommon
        public MapData.LinksRow AddLink(string from, string to)
        {
            // Self-links are refused with null. An existing link between the two nodes, in either
            // direction and of any type, is returned instead of adding a second one. A new link
            // gets a GUID id and the empty "?" type.
            if (from == to) return null;
            MapData.NodesRow fromNode = map.Nodes.FindById(from);
            MapData.NodesRow toNode = map.Nodes.FindById(to);
            MapData.LinksRow newLink = GetLink(fromNode, toNode);
            if (newLink == null)
            {
                newLink = map.Links.AddLinksRow(Guid.NewGuid().ToString(), fromNode, toNode, EmptyLinkTypeId);
            }
            return newLink;
        }

        private MapData.LinksRow AddLink(string from, string to, string typeId)
        {
            // The link type must already exist as a node, otherwise ArgumentException is thrown.
            // The type is then applied by name, so an existing link between the pair is retyped
            // rather than duplicated.
            if (!map.Nodes.Rows.Contains(typeId)) throw new ArgumentException("No such link type: " + typeId);
            MapData.LinksRow newLink = AddLink(from, to);
            if (newLink == null) return null;
            ChangeLinkType(newLink.Id, map.Nodes.FindById(typeId).Name);
            return newLink;
        }

        /// <summary>
        /// Checks the links leaving node1 first, then the links entering it, so direction does not
        /// matter.
        /// </summary>
        private static MapData.LinksRow GetLink(MapData.NodesRow node1, MapData.NodesRow node2)
        {
            if (node1 == null || node2 == null) return null;

            foreach (MapData.LinksRow linkRow in node1.GetLinksRowsByFromLinks())
            {
                if (linkRow.To == node2.Id)
                    return linkRow;
            }

            foreach (MapData.LinksRow linkRow in node1.GetLinksRowsByToLinks())
            {
                if (linkRow.From == node2.Id)
                    return linkRow;
            }

            return null;
        }

        public void RemoveLink(string id)
        {
            MapData.LinksRow linkRow = map.Links.FindById(id);
            // An unknown id is ignored.
            if (linkRow != null) map.Links.RemoveLinksRow(linkRow);
        }
        #endregion LinksCommon
        #endregion NodesAndLinks

        #region Nodes
        /// <summary>
        /// Gets map name.
        /// </summary>
        public string GetName()
        {
            // The map's name is the name of the main node, so renaming the main node renames the
            // map.
            return map.Nodes.FindById(MainNodeId).Name;
        }

        public string ChangeNodeName(string id, string newName)
        {
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            // Mandatory nodes other than the main node keep their name, which is returned
            // unchanged.
            if (MandatoryIds.Contains(id))
                if (id != MainNodeId)
                    return nodeRow.Name;


            string oldName = nodeRow.Name;
            // A clash in the same cloud adds a number: renaming to "Idea" when "Idea" exists gives
            // "Idea 2". The caller should use the returned name. The node's own name is no clash.
            nodeRow.Name = newName == oldName ? newName : GetUniqueNodeName(newName, nodeRow.Space);

            // Обновление закладок
            foreach (MapData.LinksRow linksRow in nodeRow.GetLinksRowsByToLinks())
            {
                // Bookmark names are built from the names of the nodes they mark, so the old name
                // is replaced inside each bookmark name. For example, "Alpha, Beta" becomes
                // "Alpha, Gamma" when Beta is renamed Gamma. The bookmark name itself is set
                // through this method again.
                if (linksRow.Type == InBookmarkLinkTypeId)
                {
                    String bookmark = map.Nodes.FindById(linksRow.From).Name;
                    ChangeNodeName(linksRow.From, bookmark.Replace(oldName, nodeRow.Name));
                }
            }
            return nodeRow.Name;
        }

        public void ChangeNodeNote(string id, string note)
        {
            map.Nodes.FindById(id).Note = note;
        }

        public string GetDefaultFocusNodeId()
        {
            return MainNodeId;
        }

        public void ChangeLinkType(string id, string typeName)
        {
            // A blank name maps to the empty link type. An unknown name creates a new link type,
            // which gets no colour, unlike node types. The link id must exist.
            if (typeName == String.Empty) typeName = EmptyLinkType;
            MapData.NodesRow typeRow = GetNodeByNameAndSpaceId(typeName, LinkTypeSpaceId);
            if (typeRow == null) typeRow = AddLinkType(typeName);
            map.Links.FindById(id).Type = typeRow.Id;
        }

        /// <summary>
        /// Получить набор узлов, удовлетворяющих выборке.
        /// </summary>
        public ResultSet GetResultSetByFilter(Filter filter)
        {
            // Builds one DataTable filter expression of the form "(FALSE OR (Id = selected)...) OR
            // (TRUE AND condition...)". Selected nodes are therefore always returned, and every
            // other node must pass every condition that is set. With a null filter the expression
            // is "(TRUE)", which returns all nodes. For example, Selection {A} with a single link
            // A–B gives "(FALSE OR (Id = 'A')) OR (TRUE AND (FALSE OR (Id = 'B') OR (Id = 'A')
            // ))", which returns A and B.
            if (filter == null) filter = new Filter(null, null, null, null, null);
            List<MapData.NodesRow> nodes = new List<MapData.NodesRow>();
            StringBuilder qb = new StringBuilder();
            if (filter.Selection != null)
            {
                qb.Append("(FALSE");
                foreach (string id in filter.Selection) qb.AppendFormat(" OR (Id = '{0}')", id);
                qb.Append(") OR ");
            }
            qb.Append("(TRUE");

            // Keeps only the ids matched by GetNodesByName. With no match this becomes "(FALSE)",
            // and only the selected nodes remain.
            if (filter.NameQuery != null && !String.IsNullOrEmpty(filter.NameQuery))
            {
                qb.Append(" AND (FALSE");
                foreach (string id in GetNodesByName(filter.NameQuery))
                    qb.AppendFormat(" OR (Id = '{0}')", id);
                qb.Append(")");
            } 

            // Limits the result to both ends of the links touching the selection, skipping Has
            // Icon and In bookmark links. A non-null but empty selection leaves "(FALSE)" here, so
            // nothing is returned.
            if (filter.Selection != null)
            {
                MapData.LinksRow[] linkRows = GetLinks(filter.Selection);
                qb.Append(" AND (FALSE");
                if (linkRows.Length > 0)
                    foreach (MapData.LinksRow link in linkRows)
                        qb.AppendFormat(" OR (Id = '{0}') OR (Id = '{1}') ", link.To, link.From);
                qb.Append(")");
            }

            // Include true keeps only the listed clouds. Include false wraps the list in NOT and
            // drops those clouds instead. The type filter below works the same way for node types.
            if (filter.SpaceFilter != null)
            {
                qb.Append(" AND (");
                if (!filter.SpaceFilter.Include) qb.Append(" NOT");
                qb.Append("(FALSE");
                foreach (string spaceId in filter.SpaceFilter.Items) qb.AppendFormat(" OR Space='{0}'", spaceId);
                qb.Append("))");
            }
            if (filter.TypeFilter != null)
            {
                qb.Append(" AND (");
                if (!filter.TypeFilter.Include) qb.Append(" NOT");
                qb.Append("(FALSE");
                foreach (string typeId in filter.TypeFilter.Items) qb.AppendFormat(" OR Type='{0}'", typeId);
                qb.Append("))");
            }
            if (filter.LinkTypeFilter != null)
            {
				// Keeps both ends of every link whose type passes the link-type filter.
				MapData.LinksRow[] linkRows = (MapData.LinksRow[])map.Links.Select(FilterLinkTypesQuery(filter.LinkTypeFilter));
                qb.Append(" AND (FALSE");
                foreach (MapData.LinksRow link in linkRows) qb.AppendFormat(" OR (Id = '{0}')  OR (Id = '{1}') ", link.From, link.To);
                qb.Append(")");
            }
            qb.Append(")");

            // The ids come from the map's own rows, but the ids in Selection are inserted into the
            // expression without escaping.
            foreach (MapData.NodesRow row in map.Nodes.Select(qb.ToString()))
                nodes.Add(row);

			

            // The links returned are only those with both ends inside the result nodes.
            return new ResultSet(filter.Selection, nodes.ToArray(), GetInnerLinks(nodes), null);
        }

        /// <summary>
        /// Search nodes by name.
        /// </summary>
        /// <param name="search">The search query.</param>
        /// <returns>A collection of node identifiers </returns>
        private IEnumerable<string> GetNodesByName(string search)
        {
            List<string> result = new List<string>();
            // Matching ignores case and works by word prefix: every query word must start some
            // word of the node name. "pro pl" matches "Project plan" but not "Project". Clouds,
            // types, icons and bookmarks are never matched, because their spaces are system
            // spaces.
            search = search.Trim().ToLower();
            string[] tokens = search.Split(' ');

            foreach (MapData.NodesRow row in map.Nodes.Rows)
            {
                if (SystemSpacesIds.Contains(row.Space)) continue;
                string name = row.Name.ToLower();
                string[] nameTokens = name.Split(' ');
                
                bool found = false;
                foreach (string token in tokens)
                {
                    // found is reset for each query word, and the loop stops at the first word
                    // with no match, so found is true only when all words matched.
                    found = false;
                    foreach (string nameToken in nameTokens)
                    {
                        if (nameToken.StartsWith(token)) found = true;
                    }
                    if (!found) 
                        break;
                }
                if (found) result.Add(row.Id);
            }
            return result;
        }

        private MapData.NodesRow AddLinkType(String name)
        {
            return AddNode(name, LinkTypeSpace);
        }

        private String GetUniqueNodeName(String name, String space)
        {
            // Tries the name itself, then appends a counter starting at 2 to the original name. If
            // "Task" and "Task 2" exist, the result is "Task 3".
            String checkedName = name;
            Int32 counter = 2;

            while (GetNodeByNameAndSpaceId(checkedName, space) != null)
            {
                checkedName = String.Format("{0} {1}", name, counter);
                counter++;
            }

            return checkedName;
        }

        private MapData.LinksRow[] GetLinks(IEnumerable<string> ids)
        {
            // Selects every link that has any of the ids at either end, then drops the Has Icon
            // and In bookmark types through an exclusion filter.
            StringBuilder qb = new StringBuilder("(FALSE");
            foreach (string id in ids) qb.AppendFormat(" OR (To = '{0}') OR (From = '{0}')", id);
            qb.Append(")");

            qb.Append(" AND " + FilterLinkTypesQuery(new FilterItem(SystemLinkTypesIds, false)));
            return (MapData.LinksRow[])map.Links.Select(qb.ToString());
        }

        /// <summary>
        /// Строит запрос по условиям выборки типов ссылок.
        /// </summary>
        private static String FilterLinkTypesQuery(FilterItem linksFilter)
        {
            AssertUtils.ArgumentNotNull(linksFilter);

            // With Include false the whole list is negated. An empty item list yields "(FALSE)":
            // it keeps nothing when including, and everything when excluding.
            StringBuilder qb = new StringBuilder();
            if (!linksFilter.Include) qb.Append(" NOT ");
            qb.Append("(FALSE");
            foreach (String linksTypeId in linksFilter.Items) qb.AppendFormat(" OR (Type = '{0}')", linksTypeId);
            qb.Append(")");

            return qb.ToString();
        }

        public MapData.LinksRow[] GetInnerLinks(IEnumerable<MapData.NodesRow> nodes)
        {
            List<String> ids = new List<String>();
            foreach (MapData.NodesRow row in nodes) ids.Add(row.Id);
            return GetInnerLinks(ids);
        }

        /// <summary>
        /// Keeps links whose two ends are both in ids. This scans every link and does a linear List
        /// lookup per end.
        /// </summary>
        private MapData.LinksRow[] GetInnerLinks(List<String> ids)
        {
            List<MapData.LinksRow> links = new List<MapData.LinksRow>();
            foreach (MapData.LinksRow row in map.Links)
                if ((ids.Contains(row.To) && ids.Contains(row.From)))
                    links.Add(row);
            return links.ToArray();
        }

        private MapData.NodesRow AddNodeType(String name)
        {
            // Node types get a random fill colour when created.
            MapData.NodesRow newRow = AddNode(name, NodeTypeSpace);
            ChangeNodeFillColor(newRow.Id, Style.GetRandomColor().ToString());
            return newRow;
        }

        public void ChangeNodeStyle(String id, Style style)
        {
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            // An unknown id or a null style is ignored.
            if (nodeRow != null && style != null) nodeRow.NodeStyle = style;
        }

        public void ChangeNodeFillColor(String id, String color)
        {
            // A new Style is built from the new fill colour and the current text colour and
            // assigned to NodeStyle. ChangeNodeTextColor does the reverse. An unknown id or a null
            // colour is ignored.
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            if (nodeRow != null && color != null)
                nodeRow.NodeStyle = new Style( color, nodeRow.NodeStyle.TextColor);
        }

        public void ChangeNodeTextColor(String id, String color)
        {
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            if (nodeRow != null && color != null)
                nodeRow.NodeStyle = new Style(nodeRow.NodeStyle.FillColor, color);
        }

        public void ChangeNodeParameters(String id, ParametersList pList)
        {
            MapData.NodesRow node = map.Nodes.FindById(id);
            if (node != null && pList != null) node.NodeParamList = pList;
        }

        public void ChangeNodeParameters(string id)
        {
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            // Повторное присваивание сохраняет изменения списка параметров в строке узла.
            if (nodeRow != null) nodeRow.NodeParamList = nodeRow.NodeParamList;
        }
#endregion Nodes
        #endregion Nodes and Links

        #region MapData
        /// <summary>
        /// Map.xml is written first, then stamped with the version, then the whole of tempPath,
        /// Map.xml and bin/, is packed to newUrl. url and isChanged are updated before writing
        /// starts.
        /// </summary>
        internal void Save(String newUrl)
        {
            url = newUrl;
            isChanged = false;

            map.WriteXml(mapDoc);
            SaveFileVersion();
            PackageUtils.Zip(tempPath, newUrl);
        }

        /// <summary>
        /// Reloads the Map.xml just written and sets the version attribute on the element named
        /// after the dataset. The file is rewritten only when exactly one such element exists;
        /// otherwise it stays unstamped.
        /// </summary>
        private void SaveFileVersion()
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(mapDoc);

            XmlNodeList list = xmlDocument.GetElementsByTagName(map.DataSetName);

            if (list.Count == 1)
            {
                XmlNode xmlNode = list[0];
                XmlAttribute attribute = xmlNode.Attributes[VersionAttrName];
                if (attribute == null)
                {
                    attribute = xmlDocument.CreateAttribute(VersionAttrName);
                    xmlNode.Attributes.Append(attribute);
                }

                attribute.Value = CurrentVersion;

                xmlDocument.Save(mapDoc);
            }
        }
        #endregion MapData

        #region NodeResource
        /// <summary>
        /// Stores the stream's contents under binPath plus the node id, replacing any earlier
        /// attachment, so each node holds at most one. BodySize is taken from stream.Length and
        /// cast to int, and BodyType is the caller's value. A null stream changes nothing. The id
        /// must name an existing node.
        /// </summary>
        public void SetNodeResource(string id, Stream stream, String bodyType)
        {
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);

            String nodeResourceLocation = binPath + id;

            if (stream != null)
            {
                FileStream fileStream = File.Open(nodeResourceLocation, FileMode.Create);
                PackageUtils.CopyStream(stream, fileStream);
                fileStream.Close();

                nodeRow.BodySize = (int)stream.Length;
                nodeRow.BodyType = bodyType;
            }
        }

        /// <summary>
        /// Gets attached resource by id.
        /// </summary>
        public String GetNodeResource(String id)
        {
            String fileLocation = binPath + id;
            String body = null;
            if (File.Exists(fileLocation))
            {
                using (StreamReader stream = new StreamReader(fileLocation))
                {
                    body = stream.ReadToEnd();
                }
            }
            return body;
        }

        /// <summary>
        /// Copies the file into memory so the file handle is closed on return. The copy is rewound
        /// to position 0. Returns null when there is no file.
        /// </summary>
        public System.IO.Stream GetNodeResourceStream(string id)
        {
            String fileLocation = binPath + id;

            if (File.Exists(fileLocation))
            {
                MemoryStream ms = new MemoryStream();
                using (Stream fileStream = File.OpenRead(fileLocation))
                {
                    PackageUtils.CopyStream(fileStream, ms);
                }
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                return ms;
            }
            else return null;
        }

        /// <summary>
        /// File.Delete does not throw for a missing file. The node's BodySize and BodyType are then
        /// cleared, so the id must exist.
        /// </summary>
        public void RemoveNodeResource(string id)
        {
            String fileLocation = binPath + id;
            File.Delete(fileLocation);
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            nodeRow.SetBodySizeNull();
            nodeRow.SetBodyTypeNull();
        }
        #endregion NodeResource

        #region NodeIcons
        /// <summary>
        /// Switches the node to the next icon of the same group by retargeting its Has Icon link.
        /// The To change fires Links_ColumnChanged, which resets the node's icons. Nothing happens
        /// when GetNext returns null.
        /// </summary>
        public void ChangeNodeIcon(string id, Icon icon)
        {
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            Icon next = icon.Parent.GetNext(icon);
            if (nodeRow != null && next != null)
            {
                foreach (MapData.LinksRow linkRow in nodeRow.GetLinksRowsByFromLinks())
                {
                    if (linkRow.To == icon.NodeId && linkRow.Type == HasIconLinkTypeId)
                        linkRow.To = next.NodeId;
                }
            }
        }

        /// <summary>
        /// A node holds at most one icon per group. If it already shows an icon of this icon's
        /// group, that Has Icon link is retargeted to the new icon and the method returns.
        /// Otherwise a new Has Icon link is added. For example, adding a second icon of one group
        /// replaces the first.
        /// </summary>
        public void AddNodeIcon(string id, Icon icon)
        {
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            if (nodeRow != null && icon != null)
            {
                IconGroup iconGroup = icon.Parent;
                if (iconGroup != null)
                    foreach (Icon nodeIcon in nodeRow.Icons)
                        if (iconGroup.Contains(nodeIcon))
                        {
                            foreach (MapData.LinksRow linkRow in nodeRow.GetLinksRowsByFromLinks())
                            {
                                if (linkRow.To == nodeIcon.NodeId && linkRow.Type == HasIconLinkTypeId)
                                    linkRow.To = icon.NodeId;
                            }
                            return;
                        }
                AddLink(nodeRow.Id, icon.NodeId, HasIconLinkTypeId);
            }
        }

        /// <summary>
        /// Deletes the node's Has Icon links to this icon. NullNodeProperties is called directly
        /// before each Delete, in addition to the handlers.
        /// </summary>
        public void RemoveNodeIcon(string id, Icon icon)
        {
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            if (nodeRow != null && icon != null)
                foreach (MapData.LinksRow linkRow in nodeRow.GetLinksRowsByFromLinks())
                {
                    if (linkRow.To == icon.NodeId && linkRow.Type == HasIconLinkTypeId)
                    {
                        NullNodeProperties(linkRow);
                        linkRow.Delete();
                    }
                }
        }

        /// <summary>
        /// Same as RemoveNodeIcon, but for every icon of the node.
        /// </summary>
        public void RemoveAllNodeIcons(string id)
        {
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            if (nodeRow != null)
                foreach (MapData.LinksRow linkRow in nodeRow.GetLinksRowsByFromLinks())
                {
                    if (linkRow.Type == HasIconLinkTypeId)
                    {
                        NullNodeProperties(linkRow);
                        linkRow.Delete();
                    }
                }
        }
        #endregion NodeIcons

        #region Copy/Paste Nodes

        /// <summary>
        /// Builds a standalone MapData with the selection, its links, the clouds and types it uses,
        /// and its icons. EnforceConstraints is off, so rows can be imported even though the rows
        /// they refer to are missing or come later. Namespace is set to this map's GUID so that
        /// Merge can locate the attachments in this map's bin folder.
        /// </summary>
        public MapData GetDataSetBySelection(Selection selection, bool copyImages)
        {
            
            MapData mapData = new MapData();
            mapData.EnforceConstraints = false;

            //system icon groups
            Dictionary<String, String> systemIconGroups = new Dictionary<string, string>();

            //Cleans buffer directory
            if (copyImages)
            {
                // The shared clipboard folder is emptied only when images are copied. Any other
                // map's earlier copy is discarded.
                foreach (String bufferFile in Directory.GetFiles(bufferPath)) File.Delete(bufferFile);
            }
            //Copy selected nodes
            foreach (String nodeId in selection)
            {
                MapData.NodesRow nodeRow = map.Nodes.FindById(nodeId);

                // && binds tighter than ||, so this skips unknown ids and mandatory ids other than
                // the main node.
                if (nodeRow == null || (MandatoryIds.Contains(nodeId)) && nodeId != MainNodeId)
                    continue;

                mapData.Nodes.ImportRow(nodeRow);

                MapData.NodesRow typeNode = nodeRow.TypeNode;
                // Custom types and clouds travel with the node, at most once each. Mandatory ones
                // are left out because every map already has them.
                if (typeNode != null && !MandatoryIds.Contains(typeNode.Id) &&
                    mapData.Nodes.FindById(typeNode.Id) == null)
                    mapData.Nodes.ImportRow(typeNode);
                MapData.NodesRow spaceNode = nodeRow.SpaceNode;
                if (spaceNode != null && !MandatoryIds.Contains(spaceNode.Id) &&
                    mapData.Nodes.FindById(spaceNode.Id) == null)
                    mapData.Nodes.ImportRow(spaceNode);
                foreach (Icon icon in nodeRow.Icons)
                {
                    // Icon groups are collected once each and exported after the loop.
                    if (!systemIconGroups.ContainsKey(icon.Parent.NodeId))
                        systemIconGroups.Add(icon.Parent.NodeId, String.Empty);
                }
                // Only attachments with a non-zero size are copied, from bin to the buffer under
                // the source node id.
                if (copyImages && !nodeRow.IsBodySizeNull() && nodeRow.BodySize != 0)
                    CopyAttachedFile(binPath + nodeRow.Id, bufferPath + nodeRow.Id);                
            }

            //Copy links
            foreach (MapData.LinksRow sourceLinksRow in GetInnerLinks(new List<string>(selection)))
            {
                mapData.Links.ImportRow(sourceLinksRow);
                // Each link's type node is exported too, unless it is mandatory, so a pasted link
                // keeps its custom type.
                MapData.NodesRow typeNode = map.Nodes.FindById(sourceLinksRow.Type);
                if (!MandatoryIds.Contains(typeNode.Id) && mapData.Nodes.FindById(typeNode.Id) == null)
                    mapData.Nodes.ImportRow(typeNode);
            }
            //Copy systemIconGroups
            foreach (KeyValuePair<String, String> pair in systemIconGroups)
            {
                MapData.NodesRow iconGroup = map.Nodes.FindById(pair.Key);
                if (mapData.Nodes.FindById(pair.Key) == null) mapData.Nodes.ImportRow(iconGroup);
                foreach( MapData.LinksRow linksRow in iconGroup.GetLinksRowsByFromLinks())
                {
                    MapData.NodesRow iconNode = map.Nodes.FindById(linksRow.To);
                    // Exports group links whose target has an image or is the IconGroupTypeId
                    // node, together with those targets, at most once per node.
                    if (iconNode.HasImage || linksRow.To == IconGroupTypeId)
                    {
                        if (mapData.Nodes.FindById(iconNode.Id) == null)
                        {
                            mapData.Nodes.ImportRow(iconNode);
                            mapData.Links.ImportRow(linksRow);
                        }
                    }
                    
                    // Adds every link from a selected node into this icon. This is how the
                    // selection's Has Icon links reach the copy.
                    foreach (MapData.LinksRow incLinksRow in iconNode.GetLinksRowsByToLinks())
                    {
                        if (selection.Contains(incLinksRow.From))
                            mapData.Links.ImportRow(incLinksRow);
                    }
                    
                }
            }
            mapData.Namespace = mapGUID;
            return mapData;
        }

        public Selection AddDataSet(MapData subMap, Selection bufferSelection)
        {
            return CopyDataSet(subMap, bufferSelection);
        }

        /// <summary>
        /// Pastes in two passes, nodes first, so that every link can be remapped through idTable.
        /// Nodes in system spaces (clouds, types, link types, icons) keep their ids and are added
        /// only when missing. Because of this, Space and Type values of pasted nodes stay valid
        /// without remapping. Every other node is added under a new id and a name unique in its
        /// cloud, and the old-to-new ids go into idTable.
        /// </summary>
        private Selection CopyDataSet(MapData subMap, Selection bufferSelection)
        {
            Dictionary<String, String> idTable = new Dictionary<String, String>();
            Selection result = new Selection();

            foreach (MapData.NodesRow sourceRow in subMap.Nodes)
            {
                if (SystemSpacesIds.Contains(sourceRow.Space))
                {
                    idTable.Add(sourceRow.Id, sourceRow.Id);
                    if (map.Nodes.FindById(sourceRow.Id) == null)
                    {
                        map.Nodes.AddNodesRow(sourceRow.Id, sourceRow.Name, sourceRow.Note, sourceRow.BodyType,
                                            sourceRow.BodySize, sourceRow.Space, sourceRow.Style, sourceRow.Type,
                                            sourceRow.ParamList);
                    }
                    // Attachments move from the buffer under the source id to bin under the target
                    // id. Files for nodes that had none are skipped.
                    CopyAttachedFile(bufferPath + sourceRow.Id, binPath + sourceRow.Id);
                    continue; 
                } 

               MapData.NodesRow nodesRow = CreateNodesRow(sourceRow.Name, sourceRow.Note, sourceRow.BodyType,
                                                               sourceRow.BodySize, sourceRow.Space, sourceRow.Style,
                                                               sourceRow.Type, sourceRow.ParamList);

               idTable.Add(sourceRow.Id, nodesRow.Id);
               // The returned selection holds the new ids of pasted nodes that were in
               // bufferSelection, for example so they can be selected after pasting.
               if (bufferSelection.Contains(sourceRow.Id)) result.Add(nodesRow.Id);
               CopyAttachedFile(bufferPath + sourceRow.Id, binPath + nodesRow.Id);
            }

            string from, to, type;
            foreach (MapData.LinksRow sourceLinksRow in subMap.Links)
            {
                // Ids not in idTable are kept as they are, so a link can still attach to a node
                // that already exists in this map.
                if (!idTable.TryGetValue(sourceLinksRow.From, out from)) from = sourceLinksRow.From;
                if (!idTable.TryGetValue(sourceLinksRow.To, out to)) to = sourceLinksRow.To;
                if (!idTable.TryGetValue(sourceLinksRow.Type, out type)) type = sourceLinksRow.Type;
                // A link is added only when its two ends and its type all exist. AddLink reuses
                // any existing link between the pair and applies the type to it.
                if (map.Nodes.Rows.Contains(from) && map.Nodes.Rows.Contains(to) && map.Nodes.Rows.Contains(type))
                    AddLink(from, to, type);
            }

            return result;
        }

        private static void CopyAttachedFile(string fromPath, string toPath)
        {
            // A missing source is skipped silently, and an existing target is overwritten.
            if (File.Exists(fromPath)) 
                File.Copy(fromPath, toPath, true);
        }

        private MapData.NodesRow CreateNodesRow(string name, string note, string bodyType, int bodySize, string space, string style, string type, string paramList)
        {
            // The name is made unique within the node's own cloud before the row is added. The
            // row's new Id is then available to CopyDataSet.
            string uniqueName = GetUniqueNodeName(name, space);

			return map.Nodes.AddNodesRow(uniqueName, note, bodyType, bodySize, space, style, type, paramList);
        }

        #endregion Copy/Paste Nodes

        #region Bookmarks
        /// <summary>
        /// Creates a bookmark node in the Icons space with the Bookmark type, links it to each
        /// selected node with an In bookmark link, and names it after them. For example, nodes
        /// Alpha and Beta give "Alpha, Beta". The selection must not be empty: the trim below would
        /// set Length to -2, which StringBuilder rejects with an exception.
        /// </summary>
        public void AddBookmark(Selection selection)
        {
            // Passing the display name "Icons" resolves to SystemSpaceId, so the bookmark never
            // appears in name searches.
            MapData.NodesRow bookmarkRow = AddNode("New bookmark", SystemSpace);
            ChangeNodeType(bookmarkRow.Id, BookmarkType);

            StringBuilder builder = new StringBuilder();
            foreach (string id in selection)
            {
                builder.Append(map.Nodes.FindById(id).Name + ", ");
                AddLink(bookmarkRow.Id, id, InBookmarkLinkTypeId);
            }
            builder.Length -= ", ".Length;
            // The name is set after the links exist. ChangeNodeName also makes it unique among the
            // bookmarks and icons of that space.
            ChangeNodeName(bookmarkRow.Id, builder.ToString());
        }

        public Selection GetBookmarkSelection(string id)
        {
            MapData.NodesRow nodeRow = map.Nodes.FindById(id);
            Selection selection = new Selection();


            // An unknown id, or a node that is not a bookmark, gives an empty selection.
            if (nodeRow != null && nodeRow.Type == BookmarkTypeId)
            {
                foreach (MapData.LinksRow linksRow in nodeRow.GetLinksRowsByFromLinks())
                {
                    if (linksRow.Type == InBookmarkLinkTypeId)
                        selection.Add(linksRow.To);
                }
            }
            return selection;
        }
        #endregion Bookmarks
        #endregion PublicMethods

        #region PrivateMethods
        /// <summary>
        /// Rows whose id already exists overwrite the existing row through CloneTo. A new node is
        /// imported only when no node with the same name exists in its cloud; otherwise it is
        /// skipped, and links that need it are dropped by the existence check below.
        /// </summary>
        private void Merge(MapData subMap)
        {
            string resourcePath;
            foreach (MapData.NodesRow row in subMap.Nodes)
            {
                if (map.Nodes.Rows.Contains(row.Id))
                {
                    row.CloneTo(map.Nodes.FindById(row.Id));
                }
                else
                {
                    if(GetNodeByNameAndSpaceId(row.Name, row.Space) == null)
						map.Nodes.ImportRow(row);
                }
                // The attachment is looked up in the temp folder of the map named by
                // subMap.Namespace, which GetDataSetBySelection sets to the exporting map's GUID.
                resourcePath = Path.GetTempPath() + subMap.Namespace + "/bin/" + row.Id;
				if(File.Exists(resourcePath))
					File.Copy(resourcePath, binPath + row.Id, true);
            }

            foreach (MapData.LinksRow row in subMap.Links)
            {
                if (map.Links.Rows.Contains(row.Id))
                {
                    row.CloneTo(map.Links.FindById(row.Id));
                }
                else if (map.Nodes.Rows.Contains(row.To) && map.Nodes.Rows.Contains(row.From) && map.Nodes.Rows.Contains(row.Type))
                {
					if (map.Links.Select("To='" + row.To + "' AND From='" + row.From + "' AND Type='" + row.Type + "'").Length == 0)
						map.Links.ImportRow(row);
                }
            }
        }

        internal void DeleteTempFiles()
        {
            // Removes Map.xml and every attachment of this map. Save and the resource methods have
            // no files to work with afterwards.
            if(Directory.Exists(tempPath)) Directory.Delete(tempPath, true);
        }
        #endregion PrivateMethods



        #region Constructor
        /// <summary>
        /// Sets up fields only: a new GUID per instance gives each map its own temp folder,
        /// mandatory data is not checked and no events are hooked. tempPath itself is created
        /// later, by unpacking or by creating binPath. The shared buffer folder is created once,
        /// when it is missing.
        /// </summary>
        Map(bool initVariables)
        {
            map = new MapData(this);
            mapGUID = Guid.NewGuid().ToString();
            tempPath = Path.GetTempPath() + mapGUID + "/";
            mapDoc = tempPath + "Map.xml";
            binPath = tempPath + "bin/";
            if (!Directory.Exists(bufferPath)) Directory.CreateDirectory(bufferPath);
        }

        #endregion Constructor
    }
}
