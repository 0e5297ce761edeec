namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    public enum EnumClientType
    {
        /// <summary>
        /// Zero is Internal, so an unset value selects internal use.
        /// </summary>
        Internal = 0, // Применение внутренних или неизвестных ФН КМ, необходимо в случаях отсутствия на рынке ФН, поддерживающих новые КМ
        External = 1 // Применение только внешних ФН КМ внешняя организация
    }
}
