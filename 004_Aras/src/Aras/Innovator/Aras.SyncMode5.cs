namespace Aras.Innovator
{
	/// <summary>
	/// How often the browser checks for newer versions of stored pages (its SyncMode5 registry
	/// value). Never, OnIEStart, EveryVisit and Automatically carry the browser's own numbers,
	/// because they are written to the registry as they are. Off through CheckIfUpdatedAtMostDaysAgo
	/// is the range script may set: Off is the same number as Never, and CheckIfUpdatedAtMostDaysAgo,
	/// the browser's check by the age of the page, the same as Automatically. LeaveAsIs and
	/// IsAbsent lie outside that range; IsAbsent is -1 like the other registry enums' IsAbsent.
	/// </summary>
	public enum SyncMode5
	{
		LeaveAsIs = -2,
		IsAbsent = -1,
		Off = 0,
		Never = 0,
		OnIEStart = 2,
		EveryVisit = 3,
		Automatically = 4,
		CheckIfUpdatedAtMostDaysAgo = 4
	}
}
