namespace Agilent.InstrDiag.CommonApps
{
    /// <summary>Receives one log message of the game classes.</summary>
    public delegate void Logger(string message);
}
