namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    /// <summary>
    /// Numbering starts at 1, so zero matches no method.
    /// </summary>
    public enum EnumCalculationMetod
    {
        Prepayment100 = 1, // предоплата 100%
        Prepayment = 2, // предоплата
        AdvancePayment = 3, // аванс
        FullPayment = 4, // полный расчет
        PartialPaymentOrCredit = 5, // частичный расчет и кредит
        TransferOnCredit = 6, // передача в кредит
        CreditPayment = 7 // оплата кредита
    }
}
