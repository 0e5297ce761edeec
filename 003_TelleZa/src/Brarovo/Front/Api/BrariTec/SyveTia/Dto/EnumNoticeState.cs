namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    public enum EnumNoticeState
    {
        /// <summary>
        /// Zero is Idle, so an unset field reads as no notice running.
        /// </summary>
        Idle = 0x0, //простой
        Started = 0x1, //оповещение запущено
        Blocked = 0x2  // оповещение блокировано
    }
}
