namespace NORDARIX.USBDevice
{
    class PenDriveEject
    {
        /// <summary>
        /// Ejecting a drive needs the operating system's device calls, which this library does not
        /// make, so the drive is never ejected.
        /// </summary>
        public bool Eject(string unidade)
        {
            return false;
        }
    }
}
