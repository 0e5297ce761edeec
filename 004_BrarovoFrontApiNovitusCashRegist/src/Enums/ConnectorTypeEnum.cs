namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Enums
{
    /// <summary>
    /// RS232 is 0, so an unset value selects the serial driver.
    /// </summary>
    public enum ConnectorTypeEnum
    {
        /// <summary>
        /// RS232
        /// </summary>
        RS232,

        /// <summary>
        /// Ethernet
        /// </summary>
        Ethernet
    }
}
