namespace WelmeRen.Core.BIM
{
    /// An enumeration for CircuitTypeEnums that Electrical BIM Connectors could have
    public enum BIMElectricalSystemTypeEnum
    {
        /// &lt;p&gt;A circuit that is for telecommunication.&lt;/p&gt;
        kCommunicationElectricalSystemType,

        /// &lt;p&gt;A circuit that is for controls.&lt;/p&gt;
        kControlsElectricalSystemType,
        /// &lt;p&gt;A circuit that is for data.&lt;/p&gt;
        kDataElectricalSystemType,
        /// &lt;p&gt;A circuit for a fire alarm system.&lt;/p&gt;
        kFireAlarmElectricalSystemType,
        /// &lt;p&gt;A circuit for a nurse call system.&lt;/p&gt;
        kNurseCallElectricalSystemType,
        /// &lt;p&gt;A circuit that is an balanced alternating current (AC) power circuit.&lt;/p&gt;
        kPowerBalancedElectricalSystemType,
        /// &lt;p&gt;A circuit that is an alternating current of power.&lt;/p&gt;
        kPowerUnbalancedElectricalSystemType,
        /// &lt;p&gt;A circuit that is a security system.&lt;/p&gt;
        kSecurityElectricalSystemType,
        /// &lt;p&gt;A circuit that is a telephone circuit.&lt;/p&gt;
        kTelephoneElectricalSystemType
    }
}
