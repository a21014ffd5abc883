/*
 * Marker for request extras; consumers test for HeaderClientData or CookieClientData.
 */
namespace Aras.Utils
{
    public interface IClientData
    {
        string Name { get; }
    }
}
