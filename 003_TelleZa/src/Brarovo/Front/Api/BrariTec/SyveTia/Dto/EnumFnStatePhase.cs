namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    public enum EnumFnStatePhase
    {
        /// <summary>
        /// Values are sparse bit patterns, so adding or renumbering a member changes which raw
        /// state byte it matches.
        /// </summary>
        Setup = 0x00, // «настройка»
        ReadyTo = 0x01, // «готов к фискализации»
        Fiscal = 0x03, // «фискальный режим»
        PostFiscal = 0x07, // «постфискальный режим»
        ArchiveMode = 0x0f // «Архивный режим»
    }
}
