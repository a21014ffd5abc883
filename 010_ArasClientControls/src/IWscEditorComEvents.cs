using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	/// <summary>
	/// Defines events of the WscEditor.
	/// </summary>
	[ComVisible(true)]
	[Guid("7C0B2E4A-3D51-4F0E-9A6B-2E8D5C1F40A1")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWscEditorComEvents
	{
		/// <summary>
		/// Fires when the user asks to add a top-level type; the host answers with AddType.
		/// </summary>
		[DispId(1610743808)]
		void OnAdd();

		/// <summary>
		/// Fires when the user asks to find a custom action; the host answers with SetCustomAction.
		/// </summary>
		[DispId(1610743809)]
		void OnFindCustomAction();
	}

	/// <summary>
	/// Incoming interface implemented by WscEditor control.
	/// </summary>
	[ComVisible(true)]
	[Guid("0E4F6A2D-8B73-4C19-B5D2-6A9E1F3C7B58")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWscEditorComIncoming
	{
		/// <summary>
		/// Opens the form item (an IXMLDOMElement) for editing over the connector.
		/// </summary>
		void Init(object connector, object item);

		/// <summary>
		/// Adds a type to the tree.
		/// </summary>
		void AddType(string name);

		/// <summary>
		/// Puts the name of a custom action in its box.
		/// </summary>
		void SetCustomAction(string name);

		/// <summary>
		/// While true, changes are not written back into the form item.
		/// </summary>
		void SetInit(bool init);
	}

	/// <summary>
	/// OnAddEventHandler occurs when the add button is pressed.
	/// </summary>
	public delegate void OnAddEventHandler();

	/// <summary>
	/// OnFindCustomActionEventHandler occurs when the find button of the custom action is pressed.
	/// </summary>
	public delegate void OnFindCustomActionEventHandler();
}
