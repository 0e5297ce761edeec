/*
 * Five warning states, numbered 0 to 4, in order of rising fill band.
 */
namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    public enum EnumWarningState
    {
        NoticeFillLess50 = 0,
        NoticeFill50to80 = 1,
        NoticeFill80to90 = 2,
        NoticeFillMore90 = 3,
        NoticeFullFill = 4
    }
}
