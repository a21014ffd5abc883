/*
 * Declares the managed contract shared by menu items and containers: identity, kind tests, label
 * and enabled state.
 */
namespace Aras.Client.Controls
{
	public interface IMenuElement
	{
		bool IsItem();
		void SetItemName(string name);
		string GetItemName();
		string GetId();
		bool IsMenubar();
		bool IsMenu();

		void SetEnableFlag(bool isEnabled);
		void SetEnabled(bool b);
		void SetLabel(string label);
	}
}
