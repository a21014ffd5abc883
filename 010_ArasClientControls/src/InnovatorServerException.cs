/*
 * Defines a serializable exception whose four constructors pass their arguments straight to the
 * matching base Exception constructors, including the protected serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace Aras.Client.Controls
{
	[Serializable()]
	public class InnovatorServerException : Exception
	{
		public InnovatorServerException()
			: base()
		{ }

		public InnovatorServerException(string message)
			: base(message)
		{ }

		public InnovatorServerException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		protected InnovatorServerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
