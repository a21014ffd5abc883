namespace Aras.Client.Controls
{
    /// <summary>
    /// OnStartHandler event occurs on the end of the StartGantt function 
    /// </summary>
    public delegate void OnStartHandler();
}
