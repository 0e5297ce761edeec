namespace Brarovo.Front.Api.StCashRegisterPlugin.ShtrikhFactory.GlobalResponses
{
    /// <summary>
    /// Key-update status byte: bit 0 update needed, bit 1 urgent, bits 2..7 keys updated.
    /// </summary>
    internal sealed class KeyUpdateStatus : IKeyUpdateStatus
    {
        public bool RequiresUpdate { get; }
        public bool RequiresUrgentUpdate { get; }
        public byte UpdatedKeysCount { get; }

        public KeyUpdateStatus(byte status)
        {
            RequiresUpdate = (status & 0x01) != 0;
            RequiresUrgentUpdate = (status & 0x02) != 0;
            UpdatedKeysCount = (byte)(status >> 2);
        }
    }
}
