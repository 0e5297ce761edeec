namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    public enum EnumT2004
    {
        /// <summary>
        /// Value 2 is skipped, so a raw 2 casts to an unnamed member.
        /// </summary>
        CantBeVerified = 0, // проверка не может быть выполнена
        CheckedFailed = 1, // проверен, не прошел
        CheckedOk = 3 // проверен, прошел
    }
}
