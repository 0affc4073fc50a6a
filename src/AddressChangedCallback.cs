namespace Welmelio.SimNet
{
    /// <summary>
    /// Callback function declaration used when the device address on the Simnet is changed.
    /// </summary>
    /// <param name="simnetAddress">The new address that was allocated to the device.</param>
    public delegate void AddressChangedCallback(byte simnetAddress);
}
