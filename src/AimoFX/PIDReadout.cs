/*
 * Runs a WMI query over Win32_USBControllerDevice and collects the four-character product IDs of
 * devices whose vendor ID is 1E7D into a static list. Each public accessor calls Generate on first
 * use and then serves the cached list. Because the flag is only ever set to true, later hardware
 * changes appear only when Generate is called directly.
 */
using System.Collections.Generic;
using System.Management;
using System.Text;

namespace AimoFX
{
	/// <summary>
	/// read roccat pid, ignore others pids
	/// </summary>
	static class PIDReadout
	{
		/// <summary>
		/// No product ID is added twice, and Generate appends without clearing.
		/// </summary>
		private static List<string> ROCPids = new List<string>();
		private static bool generated = false;

		/// <summary>
		/// generates PID String in the form pid1,pid2...
		/// </summary>
		/// <returns></returns>
		public static string GetPIDsAsString()
		{
			if (!generated)
				Generate();
			StringBuilder sb = new StringBuilder();
			foreach (string s in ROCPids)
			{
				sb.Append(s);
				sb.Append(',');
			}
			// Drops the trailing comma, so IDs A and B give "A,B"; an empty list gives an empty
			// string.
			if (sb.Length > 0)
				sb.Remove(sb.Length - 1, 1);
			return sb.ToString();
		}

		public static bool IsConnected(string pid)
		{
			if (!generated)
				Generate();
			return ROCPids.Contains(pid);
		}

		public static List<string> GetConnectedRoccatPIDs()
		{
			Logger.Write(Logger.Level.Debug, "PIDReadout.GetConnectedRoccatPIDs");
			if (!generated)
				Generate();
			// Hands back the cached list itself, not a copy.
			return ROCPids;
		}

		public static void Generate()
		{
			Logger.Write(Logger.Level.Debug, "PIDReadout.Generate");
			// grab devices
			ManagementObjectCollection collection;
			using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBControllerDevice"))
				collection = searcher.Get();

			// find aimo devices
			using (collection)
			foreach (var device in collection)
			{
				string input;
				using (device)
					input = ((ManagementObject)device).ToString();
				// The device text holds "VID_" followed by the four-character vendor ID, which the
				// next line reads.
				int index = input.IndexOf("VID_");
				string vid = input.Substring(index + 4, 4);
				if (vid == "1E7D")
				{
					int indexOfName = input.IndexOf("PID_");
					string name = input.Substring(indexOfName + 4, 4);
					if (!ROCPids.Contains(name))
						ROCPids.Add(name);
				}
			}
			generated = true;
		}
	}
}
