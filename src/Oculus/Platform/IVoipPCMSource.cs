/*
 * A contract for synchronously pulling PCM data into a caller's buffer, setting the sender ID
 * written into output messages, and peeking how much data is ready.
 */
namespace Oculus.Platform
{
  /// <summary>
  /// A synchronous interface for expunging PCM data from a source.
  /// </summary>
  public interface IVoipPCMSource
  {
    int GetPCM(float[] dest, int length);

    /// <summary>
    /// Sets the encoded SenderID in the output messages.
    /// </summary>
    void SetSenderID(ulong senderID);

    void Update();

    /// <summary>
    /// Peeks the size of data ready to be encoded into a message, or 0.
    /// </summary>
    int PeekSizeElements();
  }
}
