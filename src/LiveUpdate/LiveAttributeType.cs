/*
 * Categorizes live-update attributes into supports with or without springs, arbitrary or
 * parametric sections, and point, line or area loadings.
 */
namespace pelrora.LiveUpdate
{
    enum LiveAttributeType
    {
        Undefined,
        SupportNoSprings,
        SupportWithSpringsPoint,
        SupportWithSpringsLine,
        SupportWithSpringsArea,
        SectionArbitrary,
        SectionParametric,
        LoadingConcentratedPoint,
        LoadingDistributedLine,
        LoadingDistributedArea,
        LoadingDistributedNotSupported
    }
}
