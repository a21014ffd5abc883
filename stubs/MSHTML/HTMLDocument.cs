// Stand-in for the browser's HTML type library (MSHTML), which can't be had here. The program names no MSHTML type:
// its files only say `using MSHTML;`, and a namespace exists for another assembly only while it holds a public type.
namespace MSHTML
{
	/// <summary>The page's document; the program reaches it only as HtmlDocument.DomDocument (an object).</summary>
	public interface HTMLDocument
	{
	}
}
