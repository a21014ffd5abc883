/*
 * A row seen as an array of equatable cell values plus a RowState.
 */
using System;

namespace Aras.Client.Controls
{
	internal interface IComparableRow
	{
		IEquatable<object>[] GetCellsArray();
		RowState State { get; set; }
	}
}
