namespace Brarovo.Front.Api.BrariTec.SyveTia.Dto
{
    public enum EnumWaitingMarkingState
    {
        /// <summary>
        /// Values 5 to 254 are unnamed and 255 means no change, so a raw byte outside the named set
        /// must be handled separately.
        /// </summary>
        PiecesGoodSold = 1, // Штучный товар реализован
        MeasuredGoodUnderImplementation = 2, // Товар измерения реализован частично необходимо отправить код маркировки остатка
        PiecesGoodReturned = 3, // Штучный товар возвращен
        PartOfGoodReturned = 4, // Товар возвращен частично необходимо отправить код маркировки остатка
        ProductStatusNotChanged = 255, // Состояние товара не изменено
        UnitPercentCode = PiecesGoodSold,
        WeighPercentCode = MeasuredGoodUnderImplementation,
        RefundUnitPercentCode = PiecesGoodReturned,
        RefundWeighPercentCode = PartOfGoodReturned
    }
}
