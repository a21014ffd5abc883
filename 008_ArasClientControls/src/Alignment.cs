namespace Aras.Client.Controls
{
	/// <summary>
	/// Describes cell alignment style
	/// </summary>
	internal enum Alignment
	{
		/// <summary>
		/// Values are numeric codes; keep them stable if they are stored or exchanged as integers.
		/// </summary>
		Center = 0,
		Left = 1,
		Right = 2,
		Top = 3,
		Bottom = 4
	}
}
