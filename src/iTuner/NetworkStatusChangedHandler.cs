/*
 * Signature for network availability handlers, such as MainWindow.DoAvailabilityChanged.
 */
namespace iTuner
{
    public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);
}
