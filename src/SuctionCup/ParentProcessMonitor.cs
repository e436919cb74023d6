using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Octopus.Tentacle.SuctionCup
{
    /// <summary>
    /// Checks the Parent process and Exits if the Parent process exits
    /// </summary>
    public class ParentProcessMonitor : IParentProcessMonitor
    {
        /// <summary>
        /// This blocks the calling thread forever, polling every 2 seconds, unless it returns at
        /// once. It returns at once when there is no parent or the parent's name lacks "tentacle".
        /// </summary>
        public void Start()
        {
            var process = Process.GetCurrentProcess();
			var parentProcess = ParentProcessUtilities.GetParentProcess(process.Handle);
            if (parentProcess == null || !parentProcess.ProcessName.ToLowerInvariant().Contains("tentacle"))
                return;
            while (true)
            {
                Thread.Sleep(2000);
                parentProcess.Refresh();
                // The exit code -1 marks an exit caused by the parent ending.
                if (parentProcess.HasExited)
                    Environment.Exit(-1);
            }
        }

		/// <summary>
		/// Field order and count must stay as they are, because the native call fills this struct
		/// by memory layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ParentProcessUtilities
		{
			// These members must match PROCESS_BASIC_INFORMATION
			internal IntPtr Reserved1;
			internal IntPtr PebBaseAddress;
			internal IntPtr Reserved2_0;
			internal IntPtr Reserved2_1;
			internal IntPtr UniqueProcessId;
			internal IntPtr InheritedFromUniqueProcessId;

			[DllImport("ntdll.dll")]
			private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
				ref ParentProcessUtilities processInformation, int processInformationLength, out int returnLength);

			/// <summary>
			/// Gets the parent process of the current process.
			/// </summary>
			/// <returns>An instance of the Process class.</returns>
			public static Process GetParentProcess()
			{
				return GetParentProcess(Process.GetCurrentProcess().Handle);
			}

			/// <summary>
			/// Gets the parent process of specified process.
			/// </summary>
			/// <param name="id">The process id.</param>
			/// <returns>An instance of the Process class.</returns>
			public static Process GetParentProcess(int id)
			{
				Process process = Process.GetProcessById(id);
				return GetParentProcess(process.Handle);
			}

			/// <summary>
			/// Gets the parent process of a specified process.
			/// </summary>
			/// <param name="handle">The process handle.</param>
			/// <returns>An instance of the Process class or null if an error occurred.</returns>
			public static Process GetParentProcess(IntPtr handle)
			{
				ParentProcessUtilities pbi = new ParentProcessUtilities();

				int returnLength;
				// Information class 0 requests the basic process information, whose parent id
				// field is read below.
				int status = NtQueryInformationProcess(handle, 0, ref pbi,
					Marshal.SizeOf(pbi), out returnLength);

				if (status != 0)
				{
					// A nonzero status from the native query throws instead of returning null.
					throw new Win32Exception(status);
				}

				try
				{
					// If the parent has exited and its id is gone, GetProcessById throws
					// ArgumentException, and that is mapped to null.
					return Process.GetProcessById(pbi.InheritedFromUniqueProcessId.ToInt32());
				}
				catch (ArgumentException)
				{
					// not found
					return null;
				}
			}
		}
    }
}
