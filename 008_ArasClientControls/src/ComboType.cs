namespace Aras.Client.Controls
{
	// cell edit type constants
	internal enum ComboType
	{
		/// <summary>
		/// Numeric values may be passed as integers, so they must not be renumbered.
		/// </summary>
		Bound = 0,
		Unbound = 1
	}
}
