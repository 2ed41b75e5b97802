/*
 * Lists the supported pipe connection kinds as plain enum values, numbered from zero in
 * declaration order, with the undefined kind last.
 */
namespace WelmeRen.Core.BIM
{
    /// <summary>
    /// An enumeration of supported pipe connections types
    /// </summary>
    public enum BIMPipeConnectionTypeEnum
    {
        kBrazedPipeConnectionType,
        kButtWeldedPipeConnectionType,
        kCapillaryPipeConnectionType,
        kCompressionPipeConnectionType,
        kCouplingPipeConnectionType,
        kCrimpedPipeConnectionType,
        kFlangePipeConnectionType,
        kFusionPipeConnectionType,
        kGluedPipeConnectionType,
        kGroovedPipeConnectionType,
        kSlipJointPipeConnectionType,
        kSocketWeldedPipeConnectionType,
        kSolderedPipeConnectionType,
        kThreadedPipeConnectionType,
        /// <summary>
        /// As the last member, the undefined kind has the highest value; inserting a member above
        /// any entry shifts the numbers of every entry below it.
        /// </summary>
        kUndefinedPipeConnectionType
    }
}
