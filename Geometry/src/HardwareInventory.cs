/*
 * Builds one hardware identity string by joining the network-configuration MAC, the
 * network-adapter MAC and the physical-media serial with hyphens, each read through a WMI query
 * inside a BackgroundWorker's DoWork handler. The constructor creates the list and then calls
 * StartWorker, which wires OnDoWork to a new worker and spins until the worker reports it is no
 * longer busy. Callers read the result through GetEntries. The two static helpers at the end pass
 * straight through to WPF members and do not read their integer arguments.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Management;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Input;



namespace Geometry
{
	public class HardwareInventory
	{ 

		/// <summary>
		/// Written from the worker's DoWork handler and read by callers; GetEntries hands out this
		/// same list, not a copy.
		/// </summary>
		private List<String> entries = default(List<String>);
		
		[global::System.Runtime.CompilerServices.SpecialName]
		public List<String> GetEntries()
		{
			return (List<String>)entries;
		}
		
		public HardwareInventory()
		{
			entries = new List<String>();
			// Must follow the list's creation, because OnDoWork adds to it.
			StartWorker();
		}
		
		private void StartWorker()
		{
			BackgroundWorker worker;
			
            worker = new BackgroundWorker();
            SlopedProfile.AttachWorkHandler(worker, OnDoWork, 709, 728);
            ValueConverter.Ⴐ(worker, 826, 849);
        
			// Busy-waits while IsBusy is true, calling BoundsMath.Ⴈ on each pass; if the worker
			// was never started, IsBusy is false and the loop exits at once.
			while (worker.IsBusy)
				BoundsMath.Ⴈ();
		}
		
		private void OnDoWork(object sender, DoWorkEventArgs e)
		{
			string macAddress = "MAC Missing";
			var adapterMac = "MAC Missing";
			
			string diskSerial = "HDD Missing";
			
			try
			{
				// Each returned object overwrites the value, so the last one with a non-null
				// address wins; a failed query is swallowed and the placeholder stays.
				foreach (ManagementObject config in new ManagementObjectSearcher("select * from Win32_NetworkAdapterConfiguration").Get())
	            {
	                macAddress = (string)config["MacAddress"] ?? macAddress;
	            }
			}
			catch
			{
			}
			
			try
			{
				foreach (ManagementObject adapter in new ManagementObjectSearcher("select * from Win32_NetworkAdapter").Get())
	            {
	                adapterMac = (string)adapter["MACAddress"] ?? adapterMac;
	            }
			}
			catch
			{
			}
			
			try
			{
				foreach (ManagementObject media in new ManagementObjectSearcher("Select * From Win32_PhysicalMedia").Get())
	            {
	                diskSerial = (string)media["SerialNumber"] ?? diskSerial;
	            }
			}
			catch
			{
			}
			
			// Trim strips surrounding whitespace from each part; for example, with no readable
			// disk serial the entry ends in "-HDD Missing".
			entries.Add(macAddress.Trim() + "-" + adapterMac.Trim() + "-" + diskSerial.Trim());
		}
		
		internal static Point GetBottomRight(ref Rect rect, int key1, int key2)
		{
			return rect.BottomRight;
		}
		
		internal static void HookPreviewKeyDown(UIElement element, KeyEventHandler handler, int key1, int key2)
        {
            element.PreviewKeyDown += handler;
        }
		
	}
}
