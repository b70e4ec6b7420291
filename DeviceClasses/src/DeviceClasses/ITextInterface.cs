/*
 * Exchanges text line by line; the line terminator can be set.
 */
using System;

namespace DeviceClasses
{
  public interface ITextInterface
  {
    string LineTerminator { get; set; }

    /// <exception cref="ArgumentNullException">text</exception>
    void WriteLine(string text);

    string ReadLine();
  }
}
