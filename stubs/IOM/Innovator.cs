// Replacement for the server object model's Innovator (Aras.IOM), which can't be had here: only the members this
// program calls. applyMethod sends <Item type="Method" action="name">body</Item> through the connection (action
// "ApplyMethod"); its dom is the server's <Result> document.
using System;

namespace Aras.IOM
{
    public class Innovator
    {
        readonly IServerConnection connection;

        public Innovator(IServerConnection connection)
        {
            this.connection = connection;
        }

        public Item newItem(string itemTypeName, string action)
        {
            return new Item(connection, itemTypeName, action);
        }

        public Item newItem()
        {
            return new Item(connection, null, null);
        }

        /// <summary>32 upper-case hex digits, as the server's ids.</summary>
        public string getNewID()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        public Item applyMethod(string methodName, string body)
        {
            ArasXmlDocument request = new ArasXmlDocument();
            request.LoadXml("<Item type=\"Method\" action=\"" + System.Security.SecurityElement.Escape(methodName) + "\">" + body + "</Item>");
            ArasXmlDocument response = new ArasXmlDocument();
            connection.CallAction("ApplyMethod", request, response);
            return Item.FromResponse(connection, response);
        }
    }
}
