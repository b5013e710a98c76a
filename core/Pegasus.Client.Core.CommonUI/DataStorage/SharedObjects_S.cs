namespace DataStorage.SharedObjects_S
{
    /// <summary>
    /// Fit of a standard curve, in the order of the standards editor's curve list.
    /// </summary>
    public enum CurveTypeEnum
    {
        Interpolation = 0,
        Linear = 1,
        LinearDefRange = Linear,
        LinearThroughZero = 2,
        SecondOrderPoly = 3,
        SecondOrderPolyThroughZero = 4,
        ThirdOrderPoly = 5,
        ThirdOrderPolyThroughZero = 6
    }
}
