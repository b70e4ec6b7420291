namespace DeviceClasses
{
    public enum SpectrStatus
    {
        Idle,
        WaitingForTrigger,
        TakingSpectrum,
        WaitingForTemperature,
        /// <summary>
        /// Values jump from 3 to 8, so stored or transmitted codes must keep these explicit
        /// numbers.
        /// </summary>
        PoweredOff = 8,
        SleepMode = 9,
        NotConnected = 10
    }
}
