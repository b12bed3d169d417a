using System.Runtime.InteropServices;

namespace MDSerialTypeLib
{
  public delegate void ComPortEventHandler (object sender, byte com_num);
  [ComVisible (true)]
  internal class MyCallBack : IMDSerialEvents
  {  
    public MyCallBack()
    {
      
    }
   
    public event ComPortEventHandler SampleEvent;
    public event IP_EventHandler     IPSampleEvent;

    public void ComDataReady(byte com_num)
    {
      // Raised with BeginInvoke so the COM callback returns without waiting for subscribers. No
      // master object is passed, only the port number. BeginInvoke takes a single target, so each
      // handler is started on its own; with no handler attached nothing is raised.
      if (SampleEvent != null)
        foreach (ComPortEventHandler handler in SampleEvent.GetInvocationList())
          handler.BeginInvoke(null, com_num, null, null);
    }

    public void IpDataReady(uint ip_num, ushort port_num)
    {
      // Same asynchronous raise for network data, carrying the IP and port but no master object.
      if (IPSampleEvent != null)
        foreach (IP_EventHandler handler in IPSampleEvent.GetInvocationList())
          handler.BeginInvoke(null,ip_num,port_num, null, null);
    }
  }
}
