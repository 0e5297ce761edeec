/*
 * Five mark states, numbered 0 to 4 in declaration order.
 */
namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    public enum EnumMarkState
    {
        KmTableOverLoad = 0,
        NoKmOnValidate = 1,
        B1H = 2,
        B5H = 3,
        B6H = 4
    }
}
