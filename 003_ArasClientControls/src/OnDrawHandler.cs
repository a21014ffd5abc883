/*
 * Internal callback signature that receives the sending Task and its OnDrawEventArgs.
 */
namespace Aras.Client.Controls
{
    internal delegate void OnDrawHandler(Task sender, OnDrawEventArgs e);
}
