/*
 * Windows Forms message filter that intercepts WM_DEVICECHANGE (537) once it is registered with
 * Application.AddMessageFilter. Each device-change message is written to the console and then
 * consumed, and every other message passes through unchanged.
 */
using System;
using System.Windows.Forms;

namespace NORDARIX.USBDevice {

    public class PenDriveMessageFilter : IMessageFilter {

        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DBT_DEVTYP_HANDLE = 6;
        private const int BROADCAST_QUERY_DENY = 1112363332;
        private const int WM_DEVICECHANGE = 537;
        private const int DBT_DEVICEARRIVAL = 32768;
        private const int DBT_DEVICEQUERYREMOVE = 32769;
        private const int DBT_DEVICEREMOVECOMPLETE = 32772;
        private const int DBT_DEVTYP_VOLUME = 2;

        public bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                IntPtr result = m.WParam;
                
                // Every case only breaks, so the event code in WParam does not change the outcome.
                switch (result.ToInt32())
                {
                    case DBT_DEVICEARRIVAL:
                        break;

                    case DBT_DEVICEQUERYREMOVE:
                        break;

                    case 32770:
                        break;

                    case 32771:
                        break;

                    case DBT_DEVICEREMOVECOMPLETE:
                        break;
                }

                Console.WriteLine("Processing the messages : " + m.Msg);

                // Returning true here prevents the message from being sent to the form.
                return true;
            }

            // Windows Forms dispatches any message other than WM_DEVICECHANGE normally.
            return false;
        }

    }

}
