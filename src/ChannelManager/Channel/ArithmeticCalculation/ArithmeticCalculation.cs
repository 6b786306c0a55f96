/*
 * Declares OperatorType, naming the four arithmetic operations: addition, subtraction,
 * multiplication and division.
 */
using Torrimex.Obdatra.Common.UnitConversion;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Obdatra.ChannelManager.Channel.ArithmeticCalculation
{
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum OperatorType
    {
        Addition,
        Subtraction,
        Multiplication,
        Division
    };
}
