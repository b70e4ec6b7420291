namespace DeviceClasses
{
    public interface ICalibrationSpectra
    {
        public bool SubtractDark { get; set; }
        public SpectrIntensityUnits IntensityUnit { get; set; }
        /// <summary>
        /// Dark spectrum is what SubtractDark removes from later measurements.
        /// </summary>
        public void TakeDarkSpectrum();
        public void TakeReferenceSpectrum();
    }
}
