namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    public enum EnumShiftState
    {
        Closed = 0x0, // «смена закрыта»
        Opened = 0x1, // «смена открыта»
        /// <summary>
        /// Expired is 0x9 rather than 2, so values are not consecutive and casting a raw byte must
        /// keep this gap.
        /// </summary>
        Expiried = 0x9 // «смена истекла»
    }
}
