/*
 * Internal interface with one parameterless Invalidate method for implementers to supply.
 */
using System.Windows.Forms;

namespace Aras.Client.Controls
{
    internal interface IInvaldatingControl
    {
        void Invalidate();
    }
}
