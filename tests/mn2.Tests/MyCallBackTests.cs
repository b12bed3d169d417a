/*
 * Checks that MyCallBack forwards each driver call, ComDataReady or IpDataReady, to every
 * subscribed handler of SampleEvent or IPSampleEvent. It also checks that a call with no
 * subscribers does not throw.
 */
using System.Collections.Generic;
using System.Threading;
using MDSerialTypeLib;
using Xunit;

namespace mn2.Tests
{
    public class MyCallBackTests
    {
        [Fact]
        public void data_ready_raises_to_every_handler_and_none_is_no_fault()
        {
            MyCallBack cb = new MyCallBack();
            // no handler attached yet: the driver's call must not throw
            cb.ComDataReady(3);
            cb.IpDataReady(0x0A000001, 502);

            List<string> got = new List<string>();
            // There is one count per handler. The 5 s Wait leaves room for handlers that run on
            // another thread, and the lock guards the shared list.
            CountdownEvent done = new CountdownEvent(4);
            cb.SampleEvent += (s, com) => { lock (got) got.Add("a COM" + com); done.Signal(); };
            cb.SampleEvent += (s, com) => { lock (got) got.Add("b COM" + com); done.Signal(); };
            cb.IPSampleEvent += (s, ip, port) => { lock (got) got.Add("a " + ip + ":" + port); done.Signal(); };
            cb.IPSampleEvent += (s, ip, port) => { lock (got) got.Add("b " + ip + ":" + port); done.Signal(); };
            cb.ComDataReady(3);
            cb.IpDataReady(0x0A000001, 502);

            Assert.True(done.Wait(5000));
            // Sorting makes the check independent of the order in which handlers run. 0x0A000001
            // shows up as its decimal 167772161, so the IP reaches the handler as a plain number.
            got.Sort();
            Assert.Equal(new[] { "a 167772161:502", "a COM3", "b 167772161:502", "b COM3" }, got);
        }
    }
}
