namespace Zalvivo.Sim.Elements
{
    public enum ElementType
    {
        UNDEFINED = 0,
        GROUND = 100,
        VOLTAGE = 200,
        CURRENT = 300,
        WIRE = 400,
        CAPACITOR = 500,
        INDUCTOR = 600,
        TRANSFORMER = 700,
        RESISTOR = 800,
        RESISTOR_POWER = 801,
        SWITCH = 900
    }

    /// <summary>
    /// DC is 0, so a default-initialised Waveform reads as DC.
    /// </summary>
    public enum Waveform
    {
        DC,
        AC
    }
}
