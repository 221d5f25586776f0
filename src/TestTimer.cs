using System.Diagnostics;

namespace DrawingItemGraphics
{
    /// <summary>
    /// Measures the seconds since the last Start.
    /// </summary>
    public class TestTimer
    {
        Stopwatch watch = new Stopwatch();

        public void Start()
        {
            watch.Reset();
            watch.Start();
        }

        public double GetElapsedTime()
        {
            return watch.Elapsed.TotalSeconds;
        }
    }
}
