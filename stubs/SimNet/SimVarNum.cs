// Stand-in for the NMEA 2000 (SimNet) bus interface, a device: bus variables whose values a caller sets.
using System;

namespace Torrimex.Obdatra.SimNetInterface
{
    /// <summary>
    /// A bus variable; setting its value or validity raises the matching event
    /// </summary>
    public class SimVar<T>
    {
        private T _Value;
        private bool _Valid;

        public event EventHandler ValueChanged;
        public event EventHandler ValidChanged;

        public T Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Valid
        {
            get { return _Valid; }
            set
            {
                _Valid = value;
                ValidChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// A numeric bus variable
    /// </summary>
    public class SimVarNum : SimVar<double>
    {
        public SimVarNum(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The stand-in's scale never changes
        /// </summary>
        public event EventHandler ScaleChanged
        {
            add { }
            remove { }
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// One instance (engine, battery, tank, transmission, rudder) of a bus variable
    /// </summary>
    public class SimVarNumMultyInstance : SimVarNum
    {
        public static readonly SimVarNumMultyInstance Empty = new SimVarNumMultyInstance(string.Empty);

        public SimVarNumMultyInstance(string name)
            : base(name)
        {
        }

        public bool IsEmpty()
        {
            return Name.Length == 0;
        }
    }

    /// <summary>
    /// The satellites in view
    /// </summary>
    public class SimVarSatellites : SimVar<object[]>
    {
    }
}
