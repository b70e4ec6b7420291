namespace DeviceClasses
{
    public interface IZioLinkProtocol
    {
        public string ReadString(int commandCode);
        public int ReadInt(int commandCode);
        /// <summary>
        /// Returns an int; the reply is written into the caller-supplied replyBuffer.
        /// </summary>
        public int SendReceiveMessage(byte[] sendMessge, byte[] replyBuffer);
         
        public void Close();
    }
}
