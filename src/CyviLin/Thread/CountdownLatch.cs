/*
 * Makes Wait block until Signal has been called as many times as the constructor's count; the
 * manual-reset event then stays set, so later waits return at once.
 */
using System.Threading;

namespace CyviLin.Thread
{
    public class CountdownLatch
	{
    	private int remain;
    	private EventWaitHandle latch;
    	
    	public CountdownLatch(int count)
    	{
        	remain = count;
        	latch = new ManualResetEvent(false);
    	}

    	public void Signal()
    	{
        	// The last thread to signal also sets the event.
        	if (Interlocked.Decrement(ref remain) == 0)
        	{
            	latch.Set();
			}
    	}

    	public void Wait()
    	{
        	latch.WaitOne();
    	}
	}
}
