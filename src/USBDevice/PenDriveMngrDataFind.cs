/*
 * Lists candidate external drives and exposes their size and ejection. ListarUnidades walks
 * DriveInfo.GetDrives and keeps ready removable or fixed drives that are off the system drive and
 * below a size limit, storing a FlashDriveItem for each. Items keep only the drive name, label,
 * type and ready flag. The size properties look the drive up again by name on every read.
 * IndiceSelecionado is an index into that list set by callers, with -1 meaning no selection.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NORDARIX.USBDevice
{
    class FlashDriveItem
    {
        /// <summary>
        /// Holds the DriveType name, such as "Removable" or "Fixed", not a file system name.
        /// </summary>
        private string typeFileSystem;
        public string TypeFileSystem
        {
            get { return typeFileSystem; }
        }

        // Informar se estar preparado
        private bool isReady;
        public bool IsReady
        {
            get { return isReady; }
        }

        // Obter nome da unidde
        private string nomeUnidade;
        public String NomeUnidade
        {
            get { return nomeUnidade; }
            set { nomeUnidade = value; }
        }

        // Obter o volume lable
        private string volumeLabel;
        public string VolumeLabel
        {
            get { return volumeLabel; }
            set { volumeLabel = value; }
        }

        /// <summary>
        /// Re-scans all drives and matches the root name such as "E:\"; a drive that is no longer
        /// present yields 0 instead of an error.
        /// </summary>
        private long GetTotalFreeSpace(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }
            return 0;
        }

        private long GetTotalSpace(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.Name == driveName)
                {
                    return drive.TotalSize;
                }
            }
            return 0;
        }

        /// <summary>
        /// Picks the unit by powers of 1024 and prints two decimals: 1536 gives "1.50 KB", and 512
        /// shows as "512.00 bytes". Sizes of 1 TB and above, and negative sizes, fall through to
        /// the TB branch.
        /// </summary>
        private string GetSizeAsString(long size)
        {
            double tam;

            if (size == 0) return "0 bytes";
            if (size > 0 && size < 1024) return string.Format("{0:0.00} bytes", size);
            else if (size >= 1024 && size < 0x100000)
            {
                tam = size / (1024.0);
                return string.Format("{0:0.00} KB", tam);
            }
            else if (size >= 0x100000 && size < 0x40000000)
            {
                tam = size / (1024.0 * 1024.0);
                return string.Format("{0:0.00} MB", tam);
            }
            else if (size >= 0x40000000 && size < 0x10000000000)
            {
                tam = size / (1024.0 * 1024.0 * 1024.0);
                return string.Format("{0:0.00} GB", tam);
            }
            tam = size / (1024.0 * 1024.0 * 1024.0 * 1024.0);
            return string.Format("{0:0.00} TB", tam);
        }

        public long GetFreeFlashDriveSpace
        {
            get { return GetTotalFreeSpace(nomeUnidade); }
        }

        public string GetFreeFlashDriveSpaceAsString
        {
            get { return GetSizeAsString(GetTotalFreeSpace(nomeUnidade)); }
        }

        public long GetTotalFlashDriveSize
        {
            get { return GetTotalSpace(nomeUnidade); }
        }

        public string GetTotalFlashDriveSizeAsString
        {
            get { return GetSizeAsString(GetTotalSpace(nomeUnidade)); }
        }

        public bool Eject()
        {
            PenDriveEject pendrive = new PenDriveEject();
            return pendrive.Eject(nomeUnidade);
        }

        /// <summary>
        /// Reads the drive once. VolumeLabel throws for a drive that is not ready, which
        /// ListarUnidades avoids by checking IsReady first.
        /// </summary>
        public void ConfigurarItem(DriveInfo drive)
        {
            this.typeFileSystem = drive.DriveType.ToString();
            this.isReady = drive.IsReady;
            this.nomeUnidade = drive.Name;
            this.volumeLabel = drive.VolumeLabel;
        }
    }

    public class PenDriveMngrDataFind
    {
        private List<FlashDriveItem> flashDrives;
        private int indiceSelecionado = -1;
        public int IndiceSelecionado
        {
            get { return indiceSelecionado; }
            set { indiceSelecionado = value; }
        }

        public PenDriveMngrDataFind()
        {
            flashDrives = new List<FlashDriveItem>();
        }

        public bool ListarUnidades()
        {
            // Resets the selection but not the list, so a second call appends the same drives
            // again unless Clear runs first.
            indiceSelecionado = -1;
            try
            {
                // Root of the Windows system folder, e.g. "C:\"; its first two characters are
                // compared with each drive's root to skip the system drive.
                string drivePath = Path.GetPathRoot(
                                   Environment.GetFolderPath(
                                   Environment.SpecialFolder.System));

                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType == DriveType.Removable ||
                        drive.DriveType == DriveType.Fixed)
                    {
                        // IsReady is tested first, and && stops there for a drive that is not
                        // ready, so RootDirectory and TotalSize are never read on it.
                        if (drive.IsReady && !(drive.RootDirectory.ToString().Substring(0, 2).Equals(drivePath.Substring(0, 2))) && drive.TotalSize < 33001679360)
                        {
                            FlashDriveItem item = new FlashDriveItem();
                            item.ConfigurarItem(drive);
                            flashDrives.Add(item);
                        }
                   }
                }
                return true;
            }

            catch (Exception)
            {
                // Any exception ends the scan with false; drives added before it stay in the list.
                return false;
            }
        }
        internal FlashDriveItem this[int indice]
        {
            get
            {
                // An index of -1 returns null; any other index outside the list makes List throw
                // ArgumentOutOfRangeException.
                if (indice != -1)
                    return flashDrives[indice];
                else
                    return null;
            }
        }

        // Limpa a lista
        public void Clear()
        {
            flashDrives.Clear();
        }

        // Obtem o total de itens
        public int TotalUnidades
        {
            get { return flashDrives.Count; }
        }

 
    } // FEchs aclasse PenDriveMngrDataFind
}
