using System.Collections;
using System.Collections.Generic;
using Welralix.Cyleza.Model;

namespace Welralix.Cyleza.Model.Styles
{
	public class IconSet : IEnumerable<IconGroup>
	{
		private readonly List<IconGroup> groups = new List<IconGroup>();

		public IconSet()
		{
		}

		public IconSet(Map map)
		{
			AddIcons(map);
		}

		public List<IconGroup> Groups
		{
			get { return groups; }
		}

		public void Refresh(Map map)
		{
			groups.Clear();
			AddIcons(map);
		}

		private void AddIcons(Map map)
		{
			//Keep list of added nodes to make sure a node is added only once
			List<string> addedIds = new List<string>();

			//Select all groups
			Filter filter = new Filter(null, null, new FilterItem(Map.IconGroupTypeId), new FilterItem(Map.SystemSpaceId), null);
			ResultSet groupSet = map.GetResultSetByFilter(filter);
			foreach (MapData.NodesRow group in groupSet.Nodes)
			{
				IconGroup iconGroup = new IconGroup(group.Name, group.Id);

				//Select all icons that are linked to this group
				filter = new Filter(new Selection(group.Id), null, null, new FilterItem(Map.SystemSpaceId), null);
				ResultSet iconSet = map.GetResultSetByFilter(filter);
				foreach (MapData.NodesRow iconNode in iconSet.Nodes)
				{
					//If this node was already added to another group, don't add it again
					if (iconNode.HasImage && !addedIds.Contains(iconNode.Id))
					{
						Icon icon = new Icon(iconNode.Id, iconGroup, map.GetNodeResourceStream(iconNode.Id), iconNode.Name);
						iconGroup.Add(icon);
						addedIds.Add(iconNode.Id);
					}
				}
				Groups.Add(iconGroup);
			}
		}

		IEnumerator<IconGroup> IEnumerable<IconGroup>.GetEnumerator()
		{
			return Groups.GetEnumerator();
		}

		public IEnumerator GetEnumerator()
		{
			return Groups.GetEnumerator();
		}

		internal Icon GetIconById(string id)
		{
			foreach (IconGroup group in this.Groups)
			{
				foreach (Icon icon in group)
				{
					if (icon.NodeId == id) return icon;
				}
			}
			return null;
		}

		internal IconGroup GetGroupById(string id)
		{
			foreach (IconGroup group in this.Groups)
			{
				if (group.NodeId == id) return group;
			}
			return null;
		}
	}
}
