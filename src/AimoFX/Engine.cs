using SimpleJSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace AimoFX
{
	/// <summary>
	/// Lays the LEDs of the devices shown into the effect's frame and renders frames into each device's LED bytes.
	/// The devices' layouts are read from Layouts.json beside the program.
	/// </summary>
	public static class Engine
	{
		private const string _LAYOUT_FILE = "Layouts.json";

		/// <summary>
		/// A device shown: its LEDs' rects in the frame and the bytes last rendered for it
		/// </summary>
		private class Device
		{
			public string Pid;
			public ColorSpace ColorSpace;
			public RectList Leds;
			public byte[] LedData;
		}

		private static readonly object sync = new object();
		private static Size frameSize;
		private static JSONNode layouts;
		private static Dictionary<string, Device> devices = new Dictionary<string, Device>();

		/// <param name="size">Size of the effect's frame</param>
		/// <param name="flag">The effect passes true; the engine has no use for it</param>
		public static void InitEngine(Size size, bool flag)
		{
			lock (sync)
			{
				frameSize = size;
				// The file is read from the directory holding this assembly and throws if it is
				// missing. Shown devices are cleared, so InitDevices must follow.
				layouts = JSON.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Engine).Assembly.Location), _LAYOUT_FILE)));
				devices = new Dictionary<string, Device>();
			}
		}

		/// <summary>
		/// Shows the effect on these devices from now on, side by side, scaled so that all of them fit into the frame
		/// </summary>
		/// <param name="pids">Devices' PIDs; those without a layout are left out</param>
		/// <param name="gap">Frame pixels between two devices</param>
		/// <param name="flag">The effect passes true; the engine has no use for it</param>
		public static void InitDevices(int[] pids, int gap, bool flag)
		{
			lock (sync)
			{
				List<Device> shown = new List<Device>();
				double width = 0, height = 0;
				// Layouts are keyed by four uppercase hex digits, so PID 7 is looked up as 0007.
				foreach (string pid in pids.Select(p => p.ToString("X4")))
				{
					JSONNode layout = layouts[pid];
					if (layout == null)
						continue;

					// Each LED rect is read as [width, height, x, y], following ToRect.
					Device device = new Device { Pid = pid, ColorSpace = layout["colorSpace"].Value.ToColorSpace(), Leds = layout["leds"].AsArray.ToRectList() };
					// GetOutlineSize sorts Leds in place, so LED indices from here on, and the
					// order of LedData bytes, follow rows top to bottom and left to right.
					Size outline = device.Leds.GetOutlineSize();
					width += outline.Width;
					height = Math.Max(height, outline.Height);
					shown.Add(device);
				}

				// One factor fits both the total width less the gaps and the tallest device. Frame
				// 400x100 with devices 150 and 100 wide and gap 10 gives (400-10)/250 = 1.56 for
				// width.
				double factor = Math.Min((frameSize.Width - gap * (shown.Count - 1)) / width, frameSize.Height / height);
				double x = 0;
				foreach (Device device in shown)
				{
					// Resize scales in place, then the device is placed with its top-left at (x,
					// 0), left to right.
					device.Leds = device.Leds.Resize(factor).MoveIntoPosition(new Point(x, 0), frameSize);
					device.LedData = new byte[device.Leds.Count * device.ColorSpace.NumberOfChannels()];
					x += device.Leds.GetOutlineSize().Width + gap;
				}
				// A PID listed twice makes ToDictionary throw, and the previously shown devices
				// stay.
				devices = shown.ToDictionary(d => d.Pid);
			}
		}

		public static Size GetSizeOfActualFrame(string[] pids)
		{
			return GetRectOfActualFrame(pids).Size;
		}

		/// <summary>
		/// The part of the frame that the LEDs of these devices cover, where they are shown
		/// </summary>
		public static Rect GetRectOfActualFrame(string[] pids)
		{
			lock (sync)
			{
				Rect? covered = null;
				foreach (string pid in pids.Where(devices.ContainsKey))
				{
					RectList leds = devices[pid].Leds;
					Rect outline = new Rect(leds.GetOutlinePosition(), leds.GetOutlineSize());
					covered = covered.HasValue ? Rect.Union(covered.Value, outline) : outline;
				}
				// Unknown PIDs are ignored. If none is shown the result is an empty Rect at the
				// origin.
				return covered ?? new Rect();
			}
		}

		/// <summary>
		/// The frame point of the LED, or (-1, -1) where the device is not shown or has no such LED
		/// </summary>
		/// <param name="ledNum">Index of the LED in the device's layout</param>
		public static Point GetLedPoint(int ledNum, int pid)
		{
			lock (sync)
			{
				Device device;
				if (!devices.TryGetValue(pid.ToString("X4"), out device) || ledNum < 0 || ledNum >= device.Leds.Count)
					return new Point(-1, -1);
				return GetLedPoint(device.Leds[ledNum]);
			}
		}

		private static Point GetLedPoint(Rect led)
		{
			return new Point(led.X + led.Width / 2, led.Y + led.Height / 2);
		}

		/// <summary>
		/// Reads each shown device's LED colours from the frame at their points, as bytes in the device's colour space
		/// </summary>
		/// <param name="flag">The effect passes true; the engine has no use for it</param>
		public static void Render(Color[,] frame, bool flag)
		{
			lock (sync)
			{
				foreach (Device device in devices.Values)
				{
					int channels = device.ColorSpace.NumberOfChannels();
					byte[] data = new byte[device.Leds.Count * channels];
					for (int i = 0; i < device.Leds.Count; i++)
					{
						Point p = GetLedPoint(device.Leds[i]);
						// frame is indexed [x, y]. Each LED centre, truncated, must lie inside it,
						// and no frame entry read may be null.
						frame[(int)p.X, (int)p.Y].ToByte(device.ColorSpace).CopyTo(data, i * channels);
					}
					// A new array each render, so arrays already returned by GetLedData keep their
					// bytes.
					device.LedData = data;
				}
			}
		}

		/// <summary>
		/// The bytes last rendered for the device
		/// </summary>
		/// <param name="pid">PID as four hex digits</param>
		/// <exception cref="ArgumentException">The device is not shown</exception>
		public static byte[] GetLedData(string pid)
		{
			lock (sync)
			{
				Device device;
				if (!devices.TryGetValue(pid, out device))
					throw new ArgumentException(string.Format("Device {0} is not shown", pid));
				// Returns the array itself. Before the first Render it is all zeros.
				return device.LedData;
			}
		}
	}
}
