namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    /// <summary>
    /// Уровень коррекции ошибок QR-кода (X команды ADD BAR="9")
    /// </summary>
    public enum EnumQrErrorCorrection
    {
        Low,
        Medium,
        High,
        Ultra
    }
}
