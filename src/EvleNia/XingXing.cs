/*
 * Holds shared constants and small static helpers for the Bluetooth features: string identifiers,
 * packet and name sizes, Base64 and name-length checks, the settings object for a file transfer,
 * and the scanning service with its binder. The helpers keep no state.
 * SYNC_FILE_PARAMETER.BROADCAST is a single shared instance, so a change to its properties is seen
 * by every user of it.
 */
using System;
using System.Text;

namespace EvleNia
{
    /// <summary>
    /// The framework's shared values that NearBy uses (NearBy.cs reaches them as Xing, through its
    /// alias; Xing derives from this class). The string constants are hidden from a reader: each
    /// holds its own name.
    /// </summary>
    public class XingXing
    {
        /// <summary>
        /// Each value equals its own identifier, so ADSNB holds "ADSNB", and renaming a constant
        /// changes its value too.
        /// </summary>
        public const string ADSNB = nameof(ADSNB);
        public const string ARLFR = nameof(ARLFR);
        public const string AS_ANDROID_BT8_PREFIX = nameof(AS_ANDROID_BT8_PREFIX);
        public const string ATDTC = nameof(ATDTC);
        public const string AWAIT = nameof(AWAIT);
        public const string BBFIF = nameof(BBFIF);
        public const string BFSLB = nameof(BFSLB);
        public const string BTCID = nameof(BTCID);
        public const string BTDID = nameof(BTDID);
        public const string BTFAE = nameof(BTFAE);
        public const string BTFLE = nameof(BTFLE);
        public const string BTFSE = nameof(BTFSE);
        public const string BTSE = nameof(BTSE);
        public const string BTSETP = nameof(BTSETP);
        public const string BTSID = nameof(BTSID);
        public const string BTSRE = nameof(BTSRE);
        public const string BTSTE = nameof(BTSTE);
        public const string BTSTP = nameof(BTSTP);
        /// <summary>
        /// Holds the 14-character text "DATA_DELIMITER" itself, so anything split or joined on it
        /// uses that string.
        /// </summary>
        public const string DATA_DELIMITER = nameof(DATA_DELIMITER);
        public const string DISCC = nameof(DISCC);
        public const string DISTC = nameof(DISTC);
        public const string EDCA = nameof(EDCA);
        public const string ETSOC = nameof(ETSOC);
        public const string EXTTC = nameof(EXTTC);
        public const string FSC = nameof(FSC);
        public const string FSCTF = nameof(FSCTF);
        public const string FSTRN = nameof(FSTRN);
        public const string GSCVL = nameof(GSCVL);
        public const string HOSAYOH_ADVERTISE_RADIO = nameof(HOSAYOH_ADVERTISE_RADIO);
        public const string HOSAYOH_LOGO = nameof(HOSAYOH_LOGO);
        public const string INCFS = nameof(INCFS);
        public const string MTXML = nameof(MTXML);
        public const string NBABE = nameof(NBABE);
        public const string NBCFS = nameof(NBCFS);
        public const string NBSAE = nameof(NBSAE);
        public const string NBSAR = nameof(NBSAR);
        public const string NBSID = nameof(NBSID);
        public const string NBSTD = nameof(NBSTD);
        public const string NONFP = nameof(NONFP);
        public const string NOXCL = nameof(NOXCL);
        public const string NSEDN = nameof(NSEDN);
        public const string NSHDT = nameof(NSHDT);
        public const string OGSFS = nameof(OGSFS);
        public const string OMCA = nameof(OMCA);
        public const string OPPLC = nameof(OPPLC);
        public const string ORITF = nameof(ORITF);
        public const string ORITNB = nameof(ORITNB);
        public const string PRCMP = nameof(PRCMP);
        public const string RAP = nameof(RAP);
        public const string RBUSY = nameof(RBUSY);
        public const string RCBSB = nameof(RCBSB);
        public const string RCBSP = nameof(RCBSP);
        public const string REQNO = nameof(REQNO);
        public const string RMFAE = nameof(RMFAE);
        public const string RTSBS = nameof(RTSBS);
        public const string SBFIL = nameof(SBFIL);
        public const string SETOK = nameof(SETOK);
        public const string SPPAD = nameof(SPPAD);
        public const string STAST = nameof(STAST);
        public const string STBIS = nameof(STBIS);
        public const string STCLP = nameof(STCLP);
        public const string STCSR = nameof(STCSR);
        public const string STFMS = nameof(STFMS);
        public const string STFSY = nameof(STFSY);
        public const string STHIN = nameof(STHIN);
        public const string STRSN = nameof(STRSN);
        public const string STSFD = nameof(STSFD);
        public const string SYNC_SET = nameof(SYNC_SET);
        public const string TLTXF = nameof(TLTXF);
        public const string TOFIL = nameof(TOFIL);
        public const string TSCVL = nameof(TSCVL);
        public const string TSTLF = nameof(TSTLF);
        public const string UPLR = nameof(UPLR);
        public const string WSBFC = nameof(WSBFC);
        public const string WTONC = nameof(WTONC);

        /// <summary>Bytes a read of the Bluetooth voice stream takes at most.</summary>
        public const int AudioStreamPacketSize = 640;

        /// <summary>The longest name a Bluetooth adapter carries, in UTF-8 bytes.</summary>
        const int MaxBluetoothNameLength = 248;

        /// <summary>
        /// Throws FormatException for text that is not valid Base64 and ArgumentNullException for
        /// null; UserIDFromBase64 catches the first of these instead.
        /// </summary>
        public static byte[] Base64StringToByte(string text) => Convert.FromBase64String(text);

        /// <summary>
        /// Counts UTF-8 bytes, not characters: 248 ASCII letters pass, while 'é' takes two bytes,
        /// so 124 of them pass and 125 (250 bytes) fail. Null and empty names are rejected.
        /// </summary>
        public static bool IsValidNameLength(string name)
            => !string.IsNullOrEmpty(name) && Encoding.UTF8.GetByteCount(name) <= MaxBluetoothNameLength;

        /// <summary>The user id a Bluetooth name carries as Base64 of its UTF-8 bytes.</summary>
        public static string UserIDFromBase64(string name)
        {
            // Only FormatException is caught, so a null name still throws ArgumentNullException to
            // the caller.
            try
            {
                // Bytes that are not valid UTF-8 decode to replacement characters rather than
                // failing.
                return Encoding.UTF8.GetString(Convert.FromBase64String(name));
            }
            catch (FormatException)
            {
                // A name that is not Base64 yields empty text, not an exception.
                return string.Empty;
            }
        }

        /// <summary>How a file transfer over Bluetooth runs: sizes, timeouts and what it serves.</summary>
        public class SYNC_FILE_PARAMETER
        {
            /// <summary>The parameter of a write that goes to whichever peer is connected.</summary>
            public static SYNC_FILE_PARAMETER BROADCAST { get; } = new SYNC_FILE_PARAMETER();

            /// <summary>
            /// PACKET_SIZE mirrors this value, so setting PacketSize changes both; with the
            /// defaults, a packet's data may reach 4096 + 1024 = 5120 bytes.
            /// </summary>
            public int PacketSize { get; set; } = 4096;
            public int PACKET_SIZE => PacketSize;
            /// <summary>What a packet may carry beyond PACKET_SIZE: the file details.</summary>
            public int PACKET_SIZE_ADD { get; set; } = 1024;
            /// <summary>
            /// Read from Hypertext.BT_READ_TIMEOUT when each object is created.
            /// </summary>
            public int PACKET_TIMEOUT { get; set; } = Hypertext.BT_READ_TIMEOUT;
            public int TotalTransferPerSocket { get; set; } = 1;
            public long TotalFileLength { get; set; }
            public string ApplicationName { get; set; }
            public string MediaProvider { get; set; }
            public string MediaFileFolder { get; set; }
            public bool MessageSupported { get; set; }
            public bool NoThumbnail { get; set; }
            public bool NoMeta { get; set; }
            /// <summary>
            /// These byte arrays stay null until a caller sets them.
            /// </summary>
            public byte[] MediaContent { get; set; }
            public byte[] MediaStream { get; set; }
            public byte[] Backsync { get; set; }
            public byte[] Back2ClientSync { get; set; }
        }

        /// <summary>The service that scans for Bluetooth devices while the server listens.</summary>
        public class BluetoothScanningService : Android.App.Service
        {
            /// <summary>
            /// Static, so handlers belong to the type rather than to a service instance and stay
            /// attached until they are removed.
            /// </summary>
            public static event EventHandler<ServerEventArgs> DataBaseStateChedk;

            /// <summary>What a bound client holds of the service.</summary>
            public class ScanBinder : Java.Lang.Object
            {
                public Android.Bluetooth.BluetoothAdapter Adapter { get; set; }

                /// <summary>
                /// Does nothing while Adapter is null.
                /// </summary>
                public void CancelDiscovery() => Adapter?.CancelDiscovery();
            }
        }
    }
}
