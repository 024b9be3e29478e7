/*
 * Declares the kinds of change reported by data-changed events, the navigation actions (back,
 * forward, recording a jump) and the handler signatures for both.
 */
namespace Welralix.Cyleza.Model
{
	public enum Change
	{
		AddNode = 0,
		RemoveNode = 1,
		AddLink = 2,
		RemoveLink = 3,
		ChangeNode = 4,
		ChangeNodeStyle = 5,
		ChangeLink = 6,
		ChangeFilter = 7,
		ChangeBookmarks = 8,
		Empty = 9,
	}

	public delegate void DataChangedEventHandler(object sender, ChangeEventArgs e);

	public enum NavigationAction
	{
		Back = 0,
		Forward = 1,
		AddJump = 2,
	}

	public delegate void NavigationEventHandler(object sender, NavigationEventArgs e);
}
