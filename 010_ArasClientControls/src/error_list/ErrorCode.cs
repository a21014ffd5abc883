namespace Aras.Client.Controls.error_list
{
	/// <summary>
	/// The codes of the errors that the server method VerifyWSConfiguration reports for a WSConfiguration
	/// (the server stand-in in stubs/ builds this file too).
	/// </summary>
	internal enum ErrorCode
	{
		/// <summary>The type, or the property, is gone.</summary>
		NotExists,
		/// <summary>The property's data type changed.</summary>
		DifferentType,
		/// <summary>The item property's data source changed.</summary>
		DifferentDataSource,
		/// <summary>The type linked under an item property is not that property's data source.</summary>
		HasDifferentRelated,
		/// <summary>The relationship type is linked under a type that is not its source.</summary>
		HasDifferentSource
	}
}
