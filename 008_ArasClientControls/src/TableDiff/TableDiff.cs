// GridContainer.cs imports this namespace; the table-diff types themselves live in Aras.Client.Controls.
namespace Aras.Client.Controls.TableDiff
{
}
