namespace Aras.Client.Controls.Experimental
{
	/// <summary>
	/// Which properties of an item type are listed: all, only the system ones, or all but the system ones.
	/// </summary>
	internal enum PropTypeFilter
	{
		All,
		System,
		NonSystem
	}
}
