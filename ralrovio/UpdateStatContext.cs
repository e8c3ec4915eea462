/*
 * Holds the current and previous periods plus the cancellation source and task of one update-stat
 * job; the constructor sets only the periods.
 */
using System.Threading.Tasks;
using System.Threading;

namespace ralrovio
{
    public class UpdateStatContext
    {
        public CancellationTokenSource UpdStatTokenSource;
        public Task UpdStatTask;
        public int period;
        public int prev_period;

        public UpdateStatContext(int p, int pp)
        {
            period = p;
            prev_period = pp;
        }
    }
}
