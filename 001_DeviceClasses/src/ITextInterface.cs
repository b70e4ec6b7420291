namespace DeviceClasses
{
    public interface ITextInterface
    {
        /// <summary>
        /// Appended by WriteLine and expected by ReadLine; both ends must agree.
        /// </summary>
        public string LineTerminator { get; set; }

        public string ReadLine();
        public void WriteLine(string text);
    }
}
