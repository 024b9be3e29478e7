/*
 * xUnit tests of the map model, driven through MapManager and Map. xUnit builds a new class
 * instance for each test, so each one starts from a fresh map created by the field initializer.
 * Names drops nodes in system spaces and sorts the rest, so assertions see only user nodes in a
 * fixed order. Bytes wraps text as a stream for attachments. Import tests write small FreeMind and
 * MindManager files on the fly, and save tests round-trip through .cyleza files in new folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Welralix.Cyleza.Model;
using Welralix.Cyleza.Model.Converters;
using Welralix.Cyleza.Model.Parameters;
using Welralix.Cyleza.Model.Styles;
using Xunit;

namespace Cyleza.Tests
{
    // MapManager keeps one current map and cleans the last one's temp files: these tests run one at a time.
    [Collection("maps")]
    public class MapTests
    {
        private readonly Map map = MapManager.NewMap();

        private static string[] Names(IEnumerable<MapData.NodesRow> nodes)
        {
            // Dropping system-space nodes removes helper nodes such as spaces, types and icons.
            // Sorting keeps comparisons independent of row order.
            return nodes.Where(n => !Map.SystemSpacesIds.Contains(n.Space)).Select(n => n.Name).OrderBy(n => n).ToArray();
        }

        private static MemoryStream Bytes(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        [Fact]
        public void NewMapHasSystemNodesAndBuiltInIcons()
        {
            Assert.Equal("New Map", map.GetName());
            // Every mandatory system node exists in a new map.
            foreach (string id in Map.MandatoryIds) Assert.NotNull(map.GetNodeById(id));
            IconGroup group = map.IconSet.Groups.Single();
            Assert.True(group.Count >= 2);
            // Each built-in icon's XAML holds a DrawingGroup.
            foreach (Icon icon in group) Assert.Contains("DrawingGroup", new StreamReader(icon.Xaml).ReadToEnd());
            // With no filter, the main node is the only user node in a new map.
            Assert.Equal(new[] { "New Map" }, Names(map.GetResultSetByFilter(null).Nodes));
        }

        [Fact]
        public void SavedMapOpensWithItsContent()
        {
            MapData.NodesRow idea = map.AddNode("Idea", "Work");
            MapData.NodesRow task = map.AddNode("Task");
            map.ChangeNodeNote(idea.Id, "a note");
            map.ChangeNodeFillColor(idea.Id, "#FF112233");
            map.ChangeLinkType(map.AddLink(idea.Id, task.Id).Id, "leads to");
            map.SetNodeResource(task.Id, Bytes("body"), ".txt");
            ParametersList parameters = new ParametersList();
            parameters.Add(new NumericParam("Cost"));
            parameters[0].ChangeValue("12.5");
            map.ChangeNodeParameters(idea.Id, parameters);
            // A map that was never saved has no file yet, so the one-argument SaveMap throws.
            Assert.Throws<ArgumentNullException>(() => MapManager.SaveMap(map));

            string file = Path.Combine(TestFiles.NewFolder(), "m.cyleza");
            MapManager.SaveMap(map, file);
            using (ZipArchive zip = new ZipArchive(File.OpenRead(file)))
                Assert.Contains("version=\"0.1.13\"", new StreamReader(zip.GetEntry("Map.xml").Open()).ReadToEnd());

            Map opened = MapManager.OpenMap(file);
            MapData.NodesRow idea2 = opened.GetNodeById(idea.Id);
            Assert.Equal("a note", idea2.Note);
            Assert.Equal("Work", idea2.SpaceName);
            Assert.Equal("#FF112233", idea2.NodeStyle.FillColor);
            // A numeric parameter comes back from the file as the double 12.5.
            Assert.Equal(12.5, idea2.NodeParamList.Single().Value);
            MapData.LinksRow link = idea2.GetLinksRowsByFromLinks().Single();
            Assert.Equal("leads to", opened.GetNodeById(link.Type).Name);
            Assert.Equal("body", opened.GetNodeResource(link.To));
            // Opening a file sets Url, which is why the final one-argument SaveMap succeeds.
            Assert.Equal(file, opened.Url);
            Assert.Single(opened.IconSet.Groups);
            MapManager.SaveMap(opened);
        }

        [Fact]
        public void FreeMindFileOpens()
        {
            string folder = TestFiles.NewFolder(), file = Path.Combine(folder, "f.mm");
            Directory.CreateDirectory(Path.Combine(folder, "pics"));
            File.WriteAllText(Path.Combine(folder, "pics", "x.png"), "png");
            // The cloud precedes "Alpha child", the arrowlink runs from "a" to "b", and b's TEXT
            // is escaped HTML holding only an image with a relative path.
            File.WriteAllText(file, @"<map version=""0.9.0""><node ID=""r"" TEXT=""Root"">
  <node ID=""a"" TEXT=""Alpha"" COLOR=""#ff0000"" BACKGROUND_COLOR=""#00ff00""><cloud/>
    <node ID=""a1"" TEXT=""Alpha child""/><arrowlink DESTINATION=""b""/></node>
  <node ID=""b"" TEXT=""&lt;html&gt;&lt;font face=&quot;&quot;&gt;&lt;img src=&quot;pics/x.png&quot;&gt;&lt;/font&gt;&lt;/html&gt;""/>
</node></map>");
            Map mm = MapManager.OpenMap(file);
            Assert.Equal("Root", mm.GetName());
            // Node "b" is named "x.png" because its HTML has no text of its own.
            MapData.NodesRow alpha = mm.GetNodeByName("Alpha"), child = mm.GetNodeByName("Alpha child"), image = mm.GetNodeByName("x.png");
            // Ordering by i == image.Id puts alpha first, since false sorts before true.
            Assert.Equal(new[] { alpha.Id, image.Id }, mm.GetNodeById(Map.MainNodeId).GetLinksRowsByFromLinks().Select(l => l.To).OrderBy(i => i == image.Id));
            Assert.Equal(child.Id, alpha.GetLinksRowsByFromLinks().Single(l => l.To != image.Id).To);
            // The image node has two incoming links: one from the main node as its parent, and one
            // from Alpha through the arrowlink.
            Assert.Equal(alpha.Id, image.GetLinksRowsByToLinks().Single(l => l.From != Map.MainNodeId).From);
            Assert.Equal("Alpha", alpha.SpaceName);
            Assert.Equal("Alpha", child.SpaceName);
            Assert.Equal("#FFFF0000", alpha.NodeStyle.TextColor);
            Assert.Equal("#FF00FF00", alpha.NodeStyle.FillColor);
            // The child inherits Alpha's fill colour, since it has no edge colour and is not
            // directly under the root.
            Assert.Equal("#FF00FF00", child.NodeStyle.FillColor);
            // The relative src is resolved against the map file's folder.
            Assert.Equal("Image path: " + Path.Combine(folder, "pics", "x.png"), image.Note);
            // The image file's content, "png", becomes the node's resource.
            Assert.Equal("png", mm.GetNodeResource(image.Id));
        }

        [Fact]
        public void MindManagerFileOpens()
        {
            string file = Path.Combine(TestFiles.NewFolder(), "m.mmap");
            using (ZipArchive zip = new ZipArchive(File.Create(file), ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry("Document.xml").Open()))
                writer.Write(@"<ap:Map xmlns:ap=""http://schemas.mindjet.com/MindManager/Application/2003""><ap:OneTopic>
  <ap:Topic OId=""p""><ap:Text PlainText=""Plan""/><ap:SubTopics>
    <ap:Topic OId=""d""><ap:Text PlainText=""Design""/></ap:Topic>
    <ap:Topic OId=""b""><ap:Text PlainText=""Build""/><ap:SubTopics><ap:Topic OId=""t""><ap:Text PlainText=""Test""/></ap:Topic></ap:SubTopics></ap:Topic>
  </ap:SubTopics></ap:Topic></ap:OneTopic>
  <ap:Relationships><ap:Relationship><ap:ConnectionGroup Index=""0""><ap:Connection><ap:ObjectReference OIdRef=""d""/></ap:Connection></ap:ConnectionGroup>
    <ap:ConnectionGroup Index=""1""><ap:Connection><ap:ObjectReference OIdRef=""t""/></ap:Connection></ap:ConnectionGroup></ap:Relationship></ap:Relationships></ap:Map>");

            Map mm = MapManager.OpenMap(file);
            Assert.Equal("Plan", mm.GetName());
            MapData.NodesRow design = mm.GetNodeByName("Design"), build = mm.GetNodeByName("Build"), test = mm.GetNodeByName("Test");
            Assert.Equal(new[] { "Build", "Design" }, mm.GetNodeById(Map.MainNodeId).GetLinksRowsByFromLinks().Select(l => mm.GetNodeById(l.To).Name).OrderBy(n => n));
            Assert.Equal(test.Id, build.GetLinksRowsByFromLinks().Single().To);
            Assert.Equal(test.Id, design.GetLinksRowsByFromLinks().Single().To);
            // Test copies the fill of Build, its parent; Build and Design got random fills as
            // children of the central topic.
            Assert.Equal(build.NodeStyle.FillColor, test.NodeStyle.FillColor);

            // A path whose extension OpenMap does not handle gives ApplicationException.
            Assert.Throws<ApplicationException>(() => MapManager.OpenMap(Path.ChangeExtension(file, ".txt")));
        }

        [Fact]
        public void NodesAreNamedMovedStyledAndRemoved()
        {
            Assert.Equal("New Node", map.AddNode().Name);
            // Duplicate names get " 2" appended.
            Assert.Equal("New Node 2", map.AddNode().Name);
            MapData.NodesRow a = map.AddNode("A"), b = map.AddNode("B");
            Assert.Equal("A 2", map.ChangeNodeName(b.Id, "A"));
            // Renaming a node to the name it already has keeps it unchanged.
            Assert.Equal("A 2", map.ChangeNodeName(b.Id, "A 2"));
            // A system node keeps its fixed name, and the call returns that name.
            Assert.Equal("Clouds", map.ChangeNodeName(Map.SpacesSpaceId, "X"));
            map.ChangeNodeNote(a.Id, "n");
            Assert.Equal("n", a.Note);

            map.ChangeNodeSpace(a.Id, "Cloud");
            // The space is given by name. The second call reuses the "Cloud" space made by the
            // first, and moving a node does not rename it.
            map.ChangeNodeSpace(b.Id, "Cloud");
            Assert.Equal("A 2", b.Name);
            map.ChangeNodeType(a.Id, "Kind");
            Assert.Equal("Kind", a.TypeNode.Name);
            map.ChangeNodeFillColor(a.Id, "#FF010203");
            map.ChangeNodeTextColor(a.Id, "#FF040506");
            // Styles compare equal by their fill and text colours.
            Assert.Equal(new Style("#FF010203", "#FF040506"), a.NodeStyle);
            map.ChangeNodeStyle(b.Id, new Style("#FF000001", "#FF000002"));
            Assert.Equal("#FF000002", b.NodeStyle.TextColor);

            map.AddLink(a.Id, b.Id);
            // Removing a space node moves its members to the empty space, and removing a type node
            // resets its nodes to the empty node type.
            map.RemoveNode(a.SpaceNode.Id);
            Assert.True(a.IsSpaceEmpty);
            map.RemoveNode(a.Type);
            Assert.Equal(Map.EmptyNodeTypeId, a.Type);
            string id = a.Id;
            map.RemoveNode(id);
            Assert.Null(map.GetNodeById(id));
            // Removing a node removes its links too.
            Assert.Empty(b.GetLinksRowsByToLinks());
            Assert.Throws<ArgumentException>(() => map.RemoveNode(Map.MainNodeId));
        }

        [Fact]
        public void LinksAreAddedOnceRetypedAndRemoved()
        {
            MapData.NodesRow a = map.AddNode("A"), b = map.AddNode("B");
            // A self-link is refused with null, and a link back between the same pair returns the
            // existing row.
            Assert.Null(map.AddLink(a.Id, a.Id));
            MapData.LinksRow link = map.AddLink(a.Id, b.Id);
            Assert.Same(link, map.AddLink(b.Id, a.Id));
            map.ChangeLinkType(link.Id, "depends");
            MapData.NodesRow type = map.GetNodeById(link.Type);
            // Link types are nodes in the link-type space. The same name reuses the same node, and
            // an empty name resets the type to the empty link type.
            Assert.Equal(Map.LinkTypeSpaceId, type.Space);
            map.ChangeLinkType(link.Id, "depends");
            Assert.Equal(type.Id, link.Type);
            map.ChangeLinkType(link.Id, "");
            Assert.Equal(Map.EmptyLinkTypeId, link.Type);
            map.RemoveLink(link.Id);
            Assert.Empty(a.GetLinksRowsByFromLinks());
        }

        [Fact]
        public void FilterSelectsNeighboursNamesCloudsTypesAndLinkTypes()
        {
            MapData.NodesRow a = map.AddNode("Project plan"), b = map.AddNode("Budget", "Money"), c = map.AddNode("Other");
            map.AddLink(a.Id, b.Id);
            map.ChangeLinkType(map.AddLink(b.Id, c.Id).Id, "pays");
            map.ChangeNodeType(c.Id, "Person");
            map.AddBookmark(new Selection(a.Id));
            map.AddNodeIcon(a.Id, map.IconSet.Groups[0].Icons[0]);

            ResultSet result = map.GetResultSetByFilter(Filter.GetSelectionFilter(new Selection(a.Id)));
            // The selection filter keeps the node and its direct neighbours. The ordering puts a
            // first, and c is left out because it only touches b.
            Assert.Equal(new[] { a.Id, b.Id }, result.Nodes.Select(n => n.Id).OrderBy(i => i != a.Id));
            Assert.Equal(b.Id, result.Links.Single().To);
            // Every word must appear, ignoring case, so "plan x" matches nothing.
            Assert.Equal(new[] { "Project plan" }, Names(map.GetResultSetByFilter(Filter.GetSearchFilter("pro PL")).Nodes));
            Assert.Empty(Names(map.GetResultSetByFilter(Filter.GetSearchFilter("plan x")).Nodes));
            Assert.Equal(new[] { "Budget" }, Names(map.GetResultSetByFilter(Filter.GetSpaceFilter(new FilterItem(b.Space))).Nodes));
            Assert.DoesNotContain("Budget", Names(map.GetResultSetByFilter(Filter.GetSpaceFilter(new FilterItem(new List<string> { b.Space }, false))).Nodes));
            Assert.Equal(new[] { "Other" }, Names(map.GetResultSetByFilter(Filter.GetTypeFilter(new FilterItem(c.Type))).Nodes));
            // The link-type filter keeps the nodes at either end of links of that type. Excluding
            // the type keeps the ends of the other links instead.
            Assert.Equal(new[] { "Budget", "Other" }, Names(map.GetResultSetByFilter(Filter.GetLinkTypeFilter(new FilterItem(map.GetNodeByName("pays").Id))).Nodes));
            Assert.Equal(new[] { "Budget", "Project plan" }, Names(map.GetResultSetByFilter(Filter.GetLinkTypeFilter(new FilterItem(new List<string> { map.GetNodeByName("pays").Id }, false))).Nodes));
        }

        [Fact]
        public void UndoAndRedoRestoreDataAndSelection()
        {
            List<ChangeEventArgs> events = new List<ChangeEventArgs>();
            map.DataChanged += (sender, e) => events.Add(e);
            Assert.False(map.CanUndo());
            Assert.Empty(map.Redo());
            Assert.False(map.IsChanged);
            Selection before = new Selection(Map.MainNodeId);
            // Begin and Commit group the changes between them into one undo step. Undo returns the
            // selection given to Begin, and Redo returns the one given to Commit.
            map.Begin(before, Change.AddNode);
            MapData.NodesRow node = map.AddNode("A");
            string id = node.Id;
            map.ChangeNodeName(id, "B");
            map.Commit(new Selection(id));
            Assert.Equal(Change.AddNode, events.Last().Change);
            // DataChanged fires on Commit, carrying the step's Change and the ids it touched.
            Assert.Contains(id, events.Last().NodeIds);
            Assert.True(map.IsChanged);

            map.Begin(new Selection(id), Change.ChangeNode);
            map.ChangeNodeNote(id, "note");
            map.Commit(new Selection(id));
            MapManager.SaveMap(map, Path.Combine(TestFiles.NewFolder(), "u.cyleza"));

            Assert.Equal(new Selection(id), map.Undo());
            // Saving does not stop IsChanged from turning true again after an undo.
            Assert.True(map.IsChanged);
            // After the undo the note reads back as an empty string, not null.
            Assert.Empty(map.GetNodeById(id).Note);
            Assert.Equal(before, map.Undo());
            Assert.Null(map.GetNodeById(id));
            Assert.False(map.CanUndo());
            Assert.True(map.CanRedo());
            Assert.Equal(new Selection(id), map.Redo());
            Assert.Equal("B", map.GetNodeById(id).Name);
            map.Redo();
            Assert.Equal("note", map.GetNodeById(id).Note);
            Assert.False(map.CanRedo());
        }

        [Fact]
        public void NavigationMovesBackAndForward()
        {
            NavigationHistory history = map.NavigationHistory;
            List<NavigationAction> actions = new List<NavigationAction>();
            history.Navigate += (sender, e) => actions.Add(e.Action);
            Assert.True(history.AddJump(new Selection("a")));
            // A jump to the selection that is already current is refused and raises no event.
            Assert.False(history.AddJump(new Selection("a")));
            history.AddJump(new Selection("b"));
            Assert.False(history.CanMoveForward());
            history.Back();
            Assert.Equal(new Selection("a"), history.GetCurrent());
            Assert.False(history.CanMoveBack());
            Assert.True(history.CanMoveForward());
            history.Forward();
            Assert.Equal(new Selection("b"), history.GetCurrent());
            Assert.Equal(new[] { NavigationAction.AddJump, NavigationAction.AddJump, NavigationAction.Back, NavigationAction.Forward }, actions.ToArray());
            Assert.Empty(Selection.FromString(new Selection().ToString()));
            // Selections round-trip through a braced, comma-separated string.
            Assert.Equal(new Selection("a", "b"), Selection.FromString("{a, b}"));
        }

        [Fact]
        public void AttachmentsAreStoredReadAndRemoved()
        {
            MapData.NodesRow node = map.AddNode();
            map.SetNodeResource(node.Id, Bytes("first"), ".txt");
            map.SetNodeResource(node.Id, Bytes("second"), ".txt");
            // A second resource replaces the first.
            Assert.Equal("second", map.GetNodeResource(node.Id));
            Assert.Equal("second", new StreamReader(map.GetNodeResourceStream(node.Id)).ReadToEnd());
            // Any stored resource counts as an image here, because HasImage only checks for a
            // non-zero body size.
            Assert.True(node.HasImage);
            map.RemoveNodeResource(node.Id);
            Assert.Null(map.GetNodeResource(node.Id));
            Assert.Null(map.GetNodeResourceStream(node.Id));
            Assert.False(node.HasImage);
        }

        [Fact]
        public void IconsAreAddedReplacedCycledAndRemoved()
        {
            MapData.NodesRow node = map.AddNode();
            map.Begin(null, Change.ChangeNodeStyle);
            IconGroup group = map.IconSet.Groups[0];
            map.AddNodeIcon(node.Id, group.Icons[0]);
            map.Commit(null);
            group = map.IconSet.Groups[0];
            // A second icon from the same group replaces the first, so the node still has one
            // icon.
            map.AddNodeIcon(node.Id, group.Icons[1]);
            Assert.Equal(group.Icons[1].NodeId, node.Icons.Single().NodeId);
            map.ChangeNodeIcon(node.Id, group.Icons[1]);
            // ChangeNodeIcon moves to the next icon in the group.
            Assert.Equal(group.Icons[2].NodeId, node.Icons.Single().NodeId);
            map.RemoveNodeIcon(node.Id, node.Icons.Single());
            Assert.Empty(node.Icons);
            map.AddNodeIcon(node.Id, group.Icons[0]);
            map.RemoveAllNodeIcons(node.Id);
            Assert.Empty(node.Icons);
        }

        [Fact]
        public void CopiedNodesPasteIntoAnotherMap()
        {
            MapData.NodesRow a = map.AddNode("A", "Cloud"), b = map.AddNode("B");
            map.ChangeNodeType(a.Id, "Kind");
            map.ChangeLinkType(map.AddLink(a.Id, b.Id).Id, "rel");
            map.AddLink(b.Id, Map.MainNodeId);
            map.SetNodeResource(a.Id, Bytes("file"), ".txt");
            map.AddNodeIcon(a.Id, map.IconSet.Groups[0].Icons[0]);
            MapData copy = map.GetDataSetBySelection(new Selection(a.Id, b.Id), true);

            Map other = MapManager.NewMap();
            other.AddNode("B");
            // Pasted nodes get new ids. The clashing name "B" becomes "B 2", while the space,
            // type, resource, icon and link type come across by name.
            Selection pasted = other.AddDataSet(copy, new Selection(a.Id, b.Id));
            MapData.NodesRow a2 = other.GetNodeById(pasted.Single(id => other.GetNodeById(id).Name == "A"));
            Assert.DoesNotContain(a.Id, pasted);
            Assert.Equal(2, pasted.Count);
            Assert.Equal("Cloud", a2.SpaceName);
            Assert.Equal("Kind", a2.TypeNode.Name);
            Assert.Equal("file", other.GetNodeResource(a2.Id));
            MapData.LinksRow link = a2.GetLinksRowsByFromLinks().Single(l => l.Type != Map.HasIconLinkTypeId);
            Assert.Equal("B 2", other.GetNodeById(link.To).Name);
            Assert.Equal(map.IconSet.Groups[0].Icons[0].NodeId, a2.Icons.Single().NodeId);
            Assert.Equal("rel", other.GetNodeById(link.Type).Name);
            // The link from B to the main node was not copied, because the main node was not in
            // the selection.
            Assert.Empty(other.GetNodeById(link.To).GetLinksRowsByFromLinks());
        }

        [Fact]
        public void BookmarksFollowTheirNodes()
        {
            MapData.NodesRow a = map.AddNode("Alpha"), b = map.AddNode("Beta");
            map.AddBookmark(new Selection(a.Id, b.Id));
            // The name follows the selection's order, which is that of the ids.
            MapData.NodesRow bookmark = map.GetResultSetByFilter(Filter.GetTypeFilter(new FilterItem(Map.BookmarkTypeId))).Nodes.Single();
            // A bookmark's name joins its nodes' names in the order of their ids.
            Assert.Equal(string.Compare(a.Id, b.Id) < 0 ? "Alpha, Beta" : "Beta, Alpha", bookmark.Name);
            Assert.Equal(new Selection(a.Id, b.Id), map.GetBookmarkSelection(bookmark.Id));
            map.ChangeNodeName(b.Id, "Gamma");
            // Renaming a bookmarked node renames the bookmark.
            Assert.Equal(string.Compare(a.Id, b.Id) < 0 ? "Alpha, Gamma" : "Gamma, Alpha", bookmark.Name);
            // A node that is not a bookmark gives an empty selection.
            Assert.Empty(map.GetBookmarkSelection(a.Id));
        }

        [Fact]
        public void NodeParametersOfEveryKindComeBack()
        {
            MapData.NodesRow node = map.AddNode();
            ParametersList parameters = new ParametersList();
            parameters.AddRange(new IParam[] { new StringParam("S"), new NumericParam("N"), new BooleanParam("B"), new DateParam("D"), new TimeParam("T"), new DateTimeParam("DT") });
            string[] values = { "text", "2.5", "True", "2024-03-05", "14:30", "2024-03-05 14:30" };
            for (int i = 0; i < values.Length; i++) parameters[i].ChangeValue(values[i]);
            map.ChangeNodeParameters(node.Id, parameters);
            node.NodeParamList[1].ChangeValue("7");
            // Called with no list, ChangeNodeParameters stores the edited cached list, so the
            // saved value is 7.
            map.ChangeNodeParameters(node.Id);

            string file = Path.Combine(TestFiles.NewFolder(), "p.cyleza");
            MapManager.SaveMap(map, file);
            ParametersList back = MapManager.OpenMap(file).GetNodeById(node.Id).NodeParamList;
            Assert.Equal(new[] { "S", "N", "B", "D", "T", "DT" }, back.Select(p => p.Name));
            // Each kind comes back with its own value type: string, double, bool, DateTime,
            // TimeSpan and DateTime.
            Assert.Equal(new object[] { "text", 7.0, true, new DateTime(2024, 3, 5), new TimeSpan(14, 30, 0), new DateTime(2024, 3, 5, 14, 30, 0) }, back.Select(p => p.Value));
            Assert.Equal(ParamType.Yes_No, back[2].Type);
        }

        [Fact]
        public void OldVersionSpacesBecomeClouds()
        {
            MapData.NodesRow node = map.AddNode("A");
            // Setting Space directly to a name imitates the old format. The converter turns that
            // name into a space node and sets the map's version.
            node.Space = "Old space";
            OldVersionsConverter.Convert(map);
            Assert.Equal("Old space", node.SpaceName);
            Assert.Equal("0.1.8", map.Version);
        }
    }
}
