using System.Runtime.InteropServices;
using System.Windows;

namespace AimoEffect
{
	/// <summary>
	/// Interface for Aimo Effects.
	/// 
	/// The basic idea was that the DLL would implement this interface and expose the
	/// interface (only this interface) to COM. It wouldn't be the interface itself that
	/// was exposed to COM though, instead the marked as ComVisible class that
	/// implementes this interface would be exposed.
	/// 
	/// The IAimoEffect interface would be exported purely to create that bridge between
	/// the MainWindow (written in WPF .NET) and the effect (written in standard C++)
	/// 
	/// NOTE: This interface is not used at the moment, but the idea is that at some point
	/// in the future, Aimo will be able to run as a .NET application that loads .NET DLLs
	/// into memory. It would be a relief to get rid of working with COM...
	/// Remember to implement the interface in the Effect DLL.
	/// </summary>
	[ComVisible(true)]
	public interface IAimoEffect
	{
		/// <summary>
		/// The array is marshalled as a COM SAFEARRAY, so its length travels with it instead of
		/// being passed separately.
		/// </summary>
		void Init([MarshalAs(UnmanagedType.SafeArray)]int[] pids, bool useOutput);

		/// <summary>
		/// Uses the same SAFEARRAY marshalling as Init.
		/// </summary>
		void UpdatePIDs([MarshalAs(UnmanagedType.SafeArray)]int[] pids);

		void Start();

		void Stop();

		void Reset();

		void SendEvent(byte eventNum, int additionalInfo, byte speed, int PID, byte eventColorRed, byte eventColorGreen, byte eventColorBlue);

		void SetSpeed(byte speed);

		void SetBrightness(byte brightness);

		/// <summary>
		/// Each channel is a byte, so every component is limited to 0–255. The min and max colours
		/// are passed as separate R, G, B values.
		/// </summary>
		void SetColorTheme(byte pMinR, byte pMinG, byte pMinB, byte pMaxR, byte pMaxG, byte pMaxB);

		byte GetElement(int elementNumber);

		void InitLedSettings(int pid, int len);

		byte[] GetLedSettings { get; }
	}
}
