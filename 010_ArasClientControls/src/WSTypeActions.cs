/*
 * Converts action records between Aras IOM items and objects. ActionInfo pairs a name with a label
 * read from a Value item, and WSTypeAction adds an id, an alias and a custom action name. A
 * WSTypeAction comes either from Create, which assigns a fresh id and files the name by list
 * membership, or from IOM_FromItem, and IOM_ToItem writes it back as an add item. Both
 * IOM_FromItem methods reject null, error and wrong-type items before reading any property.
 */
using System;

namespace Aras.Client.Controls
{
	internal class ActionInfo
	{
		public const string Custom = "Custom";

		protected string m_name;

		private string _label;

		protected ActionInfo(string name, string label)
		{
			_label = label;
			m_name = name;
		}

		public string Name
		{
			get { return m_name; }
		}

		public string Label
		{
			get { return _label; }
		}

		/// <summary>
		/// Name is taken from the item's value property and Label from its label property.
		/// </summary>
		public static ActionInfo IOM_FromItem(Aras.IOM.Item item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			if (item.isError())
				throw new ArgumentException("Must be valid Value", "item");

			if (item.getType() != "Value")
				throw new ArgumentException("Must be Value", "item");

			return new ActionInfo(item.getProperty("value"), item.getProperty("label"));
		}

		public override string ToString()
		{
			return _label;
		}

	}

	internal class WSTypeAction : ActionInfo
	{
		private const string ITName = "WSTypeAction";

		public string Id
		{
			get { return m_id; }
		}

		public string Alias
		{
			get { return _alias; }
			set { _alias = value; }
		}

		public string Custom_action_name
		{
			get { return _custom_action_name; }
		}
		private string _custom_action_name = "";

		private string m_id = "";

		private string _alias = "";

		/// <summary>
		/// Label is always empty for this subclass, so ToString is overridden to show a name
		/// instead.
		/// </summary>
		private WSTypeAction(string id, string name, string custom_action_name)
			:base(name, "")
		{
			m_id = id;
			m_name = name;
			_custom_action_name = custom_action_name;
		}

		public static WSTypeAction Create(string name)
		{
			ItemTypeInfo.GetItemTypeActions();
			string action = null;
			string custom_action_name = null;
			// Exactly one of the two names is set and the other stays null; for example, a name
			// not in the list gives a null Name and a Custom_action_name holding that name.
			if (ItemTypeInfo.IsActionsInWSList(name))
			{
				action = name;
			}
			else
			{
				custom_action_name = name;
			}
			return new WSTypeAction(
				MyIomFactory.CreateInnovator().getNewID(),
				action, custom_action_name);
		}

		public static WSTypeAction IOM_FromItem(Aras.IOM.Item item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			if (item.isError())
				throw new ArgumentException("Must be valid WSTypeAction", "item");

			if (item.getType() != ITName)
				throw new ArgumentException("Must be WSTypeAction", "item");

			string id = item.getID();
			string name = item.getProperty("name");
			string custom_action_name = item.getProperty("custom_action_name");
			WSTypeAction wsType = new WSTypeAction(id, name, custom_action_name);
			// Alias falls back to an empty string when the item lacks the property.
			wsType.Alias = item.getProperty("alias", "");
			return wsType;
		}

		public Aras.IOM.Item IOM_ToItem()
		{
			Aras.IOM.Item item = MyIomFactory.CreateItem(ITName, "add");
			// The add item carries the same id this object was created or read with.
			item.setAttribute("id", m_id);
			item.setProperty("alias", _alias);
			item.setProperty("name", m_name);
			item.setProperty("custom_action_name", _custom_action_name);
			return item;
		}

		public override string ToString()
		{
			// A non-null custom name takes precedence over Name, which matches how Create stores
			// names not found in the list.
			if (_custom_action_name != null)
				return _custom_action_name;
			return m_name;
		}
	}

}
