namespace Torrimex.Obdatra.UDPChannelDataListener
{
    /// <summary>
    /// State of a received state variable (VALID, sValid, Updated and Good are one state)
    /// </summary>
    public enum UDPStateVariableState
    {
        Invalid,
        VALID,
        sValid = VALID,
        Updated = VALID,
        Good = VALID
    }

    public delegate void UDPStateDataEventHandler(object sender, UDPStateVariableData args);

    /// <summary>
    /// One received state variable
    /// </summary>
    public class UDPStateVariableData
    {
        public UDPStateVariableData(string name, string value, UDPStateVariableState state)
        {
            UDPStateVariableName = name;
            UDPStateVariableValue = value;
            UDPStateVariableState = state;
        }

        public string UDPStateVariableName { get; private set; }
        public string UDPStateVariableValue { get; private set; }
        public UDPStateVariableState UDPStateVariableState { get; private set; }
    }
}
