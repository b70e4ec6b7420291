namespace DeviceClasses
{
    public interface IAutoExposure
    {
        public bool AutoExposure { get; set; }
        /// <summary>
        /// Exposure time paired with the AutoExposure switch above.
        /// </summary>
        public float AutoExposureTime { get; set; }
    }
}
