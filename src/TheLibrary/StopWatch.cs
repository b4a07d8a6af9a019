/*
 * Measures elapsed wall time in milliseconds from Environment.TickCount, either on a shared
 * Default instance or on separate instances.
 */
namespace Quanonor.PocketPC.TheLibrary
{
  public sealed class StopWatch
  {
    private static readonly StopWatch _default = new StopWatch();
    private int _startTick;

    public static StopWatch Default
    {
      get { return _default; }
    }

    public StopWatch()
    {
      this.Reset();
    }

    public void Reset()
    {
      this._startTick = System.Environment.TickCount;
    }

    public System.TimeSpan Current
    {
      get
      {
        // The difference counts milliseconds since the last Reset or since construction.
        return System.TimeSpan.FromMilliseconds(System.Environment.TickCount - this._startTick);
      }
    }
  }
}
