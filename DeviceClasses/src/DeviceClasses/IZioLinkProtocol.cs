using System;

namespace DeviceClasses
{
  //Handles the zio link protocol at a low level
  public interface IZioLinkProtocol
  {
    string ReadString(int commandCode);

    /// <exception cref="ArgumentException">Received wrong data </exception>
    int ReadInt(int commandCode);

    /// <summary>
    /// Returns an int; the reply is written into the caller-supplied replyBuffer.
    /// </summary>
    /// <exception cref="ArgumentException">Received wrong data </exception>
    int SendReceiveMessage(byte[] sendMessage, byte[] replyBuffer);

    void Close();
  }
}
