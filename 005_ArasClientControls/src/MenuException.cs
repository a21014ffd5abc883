/*
 * Exception type that menu classes throw for unsupported menu operations.
 */
using System;

namespace Aras.Client.Controls
{
	public class MenuException : Exception
	{
		internal MenuException()
		{
		}

		internal MenuException(System.String s):base(s)
		{
		}
	}
}
