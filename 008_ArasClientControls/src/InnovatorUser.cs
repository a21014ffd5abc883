using Aras.IOM;

namespace Aras.Client.Controls
{
    /// <summary>The signed-in session: the host sets Current when the user signs in.</summary>
    public class InnovatorUser
    {
        public static InnovatorUser Current { get; set; }

        public IServerConnection ISConnection { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DatabaseName { get; set; }
    }
}
