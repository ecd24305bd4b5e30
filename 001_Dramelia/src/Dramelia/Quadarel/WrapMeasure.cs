/*
 * Measures elapsed time and memory growth between a start() call and a stop() call, using
 * Environment.TickCount and the current process's working set. start() clears the end values, so
 * usedTime and usedMemory return zero until stop() has run.
 */
namespace Dramelia.Quadarel
{
    public class WrapMeasure
    {
        private int startTick;
        private int endTick;
        private ulong startMemory;
        private ulong endMemory;

        public WrapMeasure() 
        {
            this.startTick = 0;
            this.endTick = 0;
            this.startMemory = 0L;
            this.endMemory = 0L;
        }

        /// <summary>Records the start tick and the process working set.</summary>
        public void start()
        {
            this.startTick = System.Environment.TickCount;
            this.startMemory = (ulong)System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;
            this.endTick = 0;
            this.endMemory = 0L;
        }

        /// <summary>Records the end tick and the peak working set reached since the process began.</summary>
        public void stop()
        {
            System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
            process.Refresh();
            this.endTick = System.Environment.TickCount;
            // Taking the larger value keeps endMemory at or above startMemory, so the unsigned
            // subtraction in usedMemory never wraps.
            this.endMemory = System.Math.Max((ulong)process.PeakWorkingSet64, this.startMemory);
        }

        public double usedTime(ref double min, ref double sec)
        {
            sec = 0.0;
            min = 0.0;
            int start = this.startTick;
            if (start != 0 && this.endTick != 0) {
                // min is fractional, not floored: a 125500 ms gap gives 125.5 s, min about 2.09
                // and sec 5.5.
                double elapsed = (this.endTick - start) / 1000.0;
                min = elapsed / 60.0;
                sec = elapsed % 60.0;
                return elapsed;
            }
            return 0.0;
        }

        public ulong usedMemory() {
            ulong end = this.endMemory;
            if (end != 0L && this.startMemory != 0L) {
                // Shifting right by 20 turns bytes into whole mebibytes, e.g. 3145728 bytes gives
                // 3.
                return (end - this.startMemory) >> 20;
            }
            return 0L;
        }
    }
}
