/*
 * Carries one parsed line to subscribers: the listener creates one of these per line, shares it
 * among every handler of that name and passes itself as sender; the properties can be set only by
 * the constructor.
 */
namespace Torrimex.Obdatra.UDPChannelDataListener
{
    /// <summary>
    /// State of a received state variable
    /// </summary>
    public enum UDPStateVariableState
    {
        /// <summary>
        /// First member, so INVALID is 0, the default.
        /// </summary>
        INVALID,
        VALID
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
