/*
 * A contract for a microphone that can be started, stopped and polled for float arrays.
 */
namespace Oculus.Platform
{
  public interface IMicrophone
  {
    void Start();

    void Stop();

    float[] Update();
  }
}
