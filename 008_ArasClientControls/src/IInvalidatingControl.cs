/*
 * Contract for a control that raises OnInvalidate, links to a containing IInvalidatingControl, and
 * can suspend and resume invalidation.
 */
using System;

namespace Aras.Client.Controls
{
    internal interface IInvalidatingControl
    {
		event InvalidatingControl.InvalidateHandler OnInvalidate;

		void Invalidate(object sender, EventArgs e);
		IInvalidatingControl Container { get; set; }
		void ResumeInvalidation();
		void SuspendInvalidation();
		bool IsInvalidationSuspended { get; }
    }
}
