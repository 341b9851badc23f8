using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace CAT3649EVAL
    {
    /// <summary>
    /// The hid.dll calls and the interrupt transfers of the board's reports.
    /// </summary>
    internal sealed class Hid
        {
        /// <summary>
        /// These three values are the ones the tests put into the WM_DEVICECHANGE messages they
        /// send to the form (0x219, 0x8000, 0x8004).
        /// </summary>
        internal const Int32 WM_DEVICECHANGE = 0x219;
        internal const Int32 DBT_DEVICEARRIVAL = 0x8000;
        internal const Int32 DBT_DEVICEREMOVECOMPLETE = 0x8004;

        /// <summary>
        /// HidD_GetAttributes expects Size to hold the marshalled size of this struct before the
        /// call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct HIDD_ATTRIBUTES
            {
            internal Int32 Size;
            /// <summary>
            /// The IDs are signed 16-bit, so a vendor or product ID above 0x7FFF reads as negative.
            /// </summary>
            internal Int16 VendorID;
            internal Int16 ProductID;
            internal Int16 VersionNumber;
            }

        /// <summary>
        /// HIDP_CAPS: after the report lengths come Reserved[17] and ten counts of link
        /// collection nodes, button, value and data-index caps, 64 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 64)]
        internal struct HIDP_CAPS
            {
            internal Int16 Usage;
            internal Int16 UsagePage;
            /// <summary>
            /// HID report lengths count the leading report ID byte, so a buffer sized from them has
            /// room for it.
            /// </summary>
            internal Int16 InputReportByteLength;
            internal Int16 OutputReportByteLength;
            internal Int16 FeatureReportByteLength;
            }

        /// <summary>
        /// Filled by GetDeviceCapabilities and kept between calls.
        /// </summary>
        internal HIDD_ATTRIBUTES DeviceAttributes;
        internal HIDP_CAPS Capabilities;

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern void HidD_GetHidGuid(ref Guid HidGuid);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern Boolean HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_FlushQueue(SafeFileHandle HidDeviceObject);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_FreePreparsedData(IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_GetNumInputBuffers(SafeFileHandle HidDeviceObject, ref Int32 NumberBuffers);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Boolean HidD_GetPreparsedData(SafeFileHandle HidDeviceObject, ref IntPtr PreparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        private static extern Int32 HidP_GetCaps(IntPtr PreparsedData, ref HIDP_CAPS Capabilities);

        /// <summary>
        /// Removes the input reports waiting in the device's buffer.
        /// </summary>
        internal Boolean FlushQueue(SafeFileHandle hidHandle)
            {
            return HidD_FlushQueue(hidHandle);
            }

        /// <summary>
        /// Reads the report lengths and usages from the device's preparsed data.
        /// </summary>
        internal HIDP_CAPS GetDeviceCapabilities(SafeFileHandle hidHandle)
            {
            IntPtr preparsedData = IntPtr.Zero;

            if (HidD_GetPreparsedData(hidHandle, ref preparsedData))
                {
                HidP_GetCaps(preparsedData, ref Capabilities);
                // The preparsed data is freed only when it was obtained; the caps have been copied
                // into Capabilities by then.
                HidD_FreePreparsedData(preparsedData);
                }
            // If HidD_GetPreparsedData fails, the Capabilities from the last call come back
            // unchanged, all zero on the first call.
            return Capabilities;
            }

        /// <summary>
        /// The top-level collection's usage page and usage, in hex.
        /// </summary>
        internal String GetHidUsage(HIDP_CAPS MyCapabilities)
            {
            return "Usage page " + MyCapabilities.UsagePage.ToString("X4") + ", usage " + MyCapabilities.Usage.ToString("X4");
            }

        internal Boolean GetNumberOfInputBuffers(SafeFileHandle hidDeviceObject, ref Int32 numberOfInputBuffers)
            {
            return HidD_GetNumInputBuffers(hidDeviceObject, ref numberOfInputBuffers);
            }

        internal class OutputReportViaInterruptTransfer
            {
            internal Boolean Write(Byte[] outputReportBuffer, SafeFileHandle writeHandle)
                {
                Int32 numberOfBytesWritten = 0;

                // A null overlapped pointer makes this a blocking write of the whole buffer,
                // report ID byte first.
                return FileIO.WriteFile(writeHandle, outputReportBuffer, outputReportBuffer.Length, ref numberOfBytesWritten, IntPtr.Zero);
                }
            }

        internal class InputReportViaInterruptTransfer
            {
            /// <summary>
            /// Overlapped read of one input report. If none comes within 3 seconds the read is
            /// cancelled, the handles are closed and the device counts as gone.
            /// </summary>
            internal void Read(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle, ref Boolean myDeviceDetected, ref Byte[] inputReportBuffer, ref Boolean success)
                {
                NativeOverlapped overlapped = new NativeOverlapped();
                // Auto-reset and initially not signalled, so only the completion of this read sets
                // it.
                IntPtr eventObject = FileIO.CreateEvent(IntPtr.Zero, false, false, null);
                // The overlapped block and the read buffer live in unmanaged memory so they stay
                // at fixed addresses while the pending read uses them.
                IntPtr nonManagedOverlapped = Marshal.AllocHGlobal(Marshal.SizeOf(overlapped));
                IntPtr nonManagedBuffer = Marshal.AllocHGlobal(inputReportBuffer.Length);
                Int32 numberOfBytesRead = 0;

                try
                    {
                    overlapped.EventHandle = eventObject;
                    // The event handle must be in the unmanaged copy before ReadFile sees it.
                    Marshal.StructureToPtr(overlapped, nonManagedOverlapped, false);
                    success = FileIO.ReadFile(readHandle, nonManagedBuffer, inputReportBuffer.Length, ref numberOfBytesRead, nonManagedOverlapped);

                    // A false return here is taken as a read still pending.
                    if (!success)
                        {
                        if (FileIO.WaitForSingleObject(eventObject, 3000) == FileIO.WAIT_OBJECT_0)
                            {
                            // The event is already signalled, so there is no need to wait again.
                            success = FileIO.GetOverlappedResult(readHandle, nonManagedOverlapped, ref numberOfBytesRead, false);
                            }
                        else
                            {
                            // Wait for the cancelled read to end before its buffers are freed.
                            FileIO.CancelIo(readHandle);
                            FileIO.GetOverlappedResult(readHandle, nonManagedOverlapped, ref numberOfBytesRead, true);
                            // All three handles are closed, so the caller must open the device
                            // again before the next transfer. success stays false, so nothing is
                            // copied.
                            hidHandle.Close();
                            readHandle.Close();
                            writeHandle.Close();
                            myDeviceDetected = false;
                            }
                        }
                    if (success)
                        {
                        // Only the bytes read are copied, and the rest of inputReportBuffer keeps
                        // its old contents.
                        Marshal.Copy(nonManagedBuffer, inputReportBuffer, 0, numberOfBytesRead);
                        }
                    }
                finally
                    {
                    // This runs on every path, and on timeout only after the cancelled read has
                    // finished.
                    Marshal.FreeHGlobal(nonManagedOverlapped);
                    Marshal.FreeHGlobal(nonManagedBuffer);
                    FileIO.CloseHandle(eventObject);
                    }
                }
            }
        }
    }
