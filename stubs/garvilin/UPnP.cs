// Stand-in for the UPnP router port mapping (a device, not rebuilt): keeps the mappings in memory and logs them.
using System.Collections.Generic;
using com.garvilin.Common.Log;

namespace com.garvilin.Common.Net
{
	public class UPnP
	{
		private Dictionary<int, string> _mappings = new Dictionary<int, string>();

		public void AddPortMapping(int port, string name)
		{
			_mappings[port] = name;
			LogWriter.Instance.Out("UPnP stand-in: map " + port + " " + name, LogWriter.LogLevel.INFO);
		}
		public void DeletePortMapping(int port)
		{
			_mappings.Remove(port);
			LogWriter.Instance.Out("UPnP stand-in: unmap " + port, LogWriter.LogLevel.INFO);
		}
	}
}
