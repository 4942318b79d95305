/*
 * Declares fixed-layout structs for frame payloads and device records, plus plain structs for
 * named fields and converted values. Sequential layout with Pack = 1 puts each field right after
 * the previous one with no padding, so field order and types make up the byte format; moving or
 * retyping a field changes it. The ToBytes methods pin a boxed copy of the struct and copy its
 * bytes out, so multi-byte fields come out in the machine's byte order.
 */
using System;
using System.Runtime.InteropServices;

namespace EmulatorCisnieniaPaliwa.JALROVIK {
    public class StrukturyDanych {
#pragma warning disable 1591, 0659, 0661 // disable warnings about missing comments in Documentation
        /// <summary>
        /// 55 bytes in total: eleven single bytes, the 32-byte serial number buffer, six bootloader
        /// bytes, two UInt16 page values and two program bytes. The fixed buffers need an unsafe
        /// context to be read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct __InformacjeBootloaderRamka {
            public byte urzadzenie_typ;
            public byte urzadzenie_procesor;
            public byte laminat_typ;
            public byte laminat_wersja;
            public byte laminat_schemat;
            public byte laminat_poprawka;
            public byte laminat_montaz;
            public byte produkcja_firma;
            public byte produkcja_rok;
            public byte produkcja_miesiac;
            public byte produkcja_dzien;
            public unsafe fixed byte produkcja_nr_seryjny[32];
            public byte bootloader_rok;
            public byte bootloader_miesiac;
            public byte bootloader_dzien;
            public byte bootloader_major;
            public byte bootloader_minor;
            public byte bootloader_release;
            public UInt16 bootloader_wielkosc_strony;
            public UInt16 bootloader_ilosc_stron;
            public byte program_typ;
            public byte program_status;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct __InformacjeSoftwareRamka {
            public byte urzadzenie_typ;
            public byte urzadzenie_procesor;
            public byte laminat_typ;
            public byte laminat_wersja;
            public byte program_typ;
            public byte program_rok;
            public byte program_miesiac;
            public byte program_dzien;
            public byte program_major;
            public byte program_minor;
            public byte program_release;
            public unsafe fixed byte program_informacje[32];

            /// <summary>
            /// The year is 2000 plus program_rok. The month is checked against 12 before
            /// DaysInMonth is called, so a month of 13 yields the default value instead of an
            /// exception. Example: month 4 with day 31 fails, since April has 30 days, and returns
            /// new DateTime(), the minimum value.
            /// </summary>
            public DateTime dataKompilacji() {
                DateTime dateBuild = new DateTime();

                if ((program_rok > 0) && (program_miesiac > 0) && (program_miesiac <= 12) &&
                    (program_dzien > 0) && (program_dzien <= DateTime.DaysInMonth(2000 + program_rok, program_miesiac))) {
                    dateBuild = new DateTime(2000 + program_rok, program_miesiac, program_dzien);
                } else {
                    dateBuild = new DateTime();
                }

                return dateBuild;
            }

            /// <summary>
            /// Example: major 2, minor 10 and release 3 give "2.10.3", with no zero padding.
            /// </summary>
            public string wersjaFirmware() {
                return program_major.ToString() + "." + program_minor.ToString() + "." + program_release.ToString();
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct __PlikObrazu {
            public unsafe fixed byte naglowek[16];
            public __InformacjeSoftwareRamka informacje;
            public byte[] firmware;
            public unsafe fixed byte suma_md5[16];
        }


        /// <summary>
        /// 28 bytes with no padding; offsetPompy sits at byte 8 and cisnienieZadane at byte 17.
        /// Marshal.SizeOf sizes the output array, so ToBytes returns exactly these bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EmulatoraCisnieniaPaliwa_Konfiguracja {
            public byte emuZal, trybMoc, negacjaPwm, emuObciaz, dzielnikRpm, progRpm, zrodla, mPompy;
            public UInt16 offsetPompy;
            public byte mMap, mWtr, mRpm, mRpmMap, mRpmWtr, mdMapdWtr, pominCutOff;
            public UInt16 cisnienieZadane;
            public byte odswiezaniePwm, czuloscPompy;
            public UInt16 stalePwm, pwmMax, pwmMin;
            public byte zwlokaWylaczenie;

            public byte[] ToBytes() {
                byte[] arr = new byte[Marshal.SizeOf(typeof(EmulatoraCisnieniaPaliwa_Konfiguracja))];
                // Alloc boxes a copy of the struct, so the bytes reflect its fields at the moment
                // of the call; the finally block releases the pin even if the copy throws.
                System.Runtime.InteropServices.GCHandle h = System.Runtime.InteropServices.GCHandle.Alloc(this, System.Runtime.InteropServices.GCHandleType.Pinned);

                try {
                    System.Runtime.InteropServices.Marshal.Copy(h.AddrOfPinnedObject(), arr, 0, arr.Length);
                    return arr;
                } finally { h.Free(); }
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct NaglowekRamki {
            public byte start, rozkaz, nadawca, odbiorca;
            public UInt16 dlugosc;
            public byte status, sesja, losowy, suma;

            public byte[] ToBytes() {
                byte[] arr = new byte[Marshal.SizeOf(typeof(NaglowekRamki))];
                GCHandle h = GCHandle.Alloc(this, GCHandleType.Pinned);

                try {
                    Marshal.Copy(h.AddrOfPinnedObject(), arr, 0, arr.Length);
                    return arr;
                } finally { h.Free(); }
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct __EmulatoraCisnieniaPaliwa_ParametryBiezaceRamka {
            public UInt16 pwmWej;
            public UInt16 pwmWyj;
            public UInt16 cisListwy;
            public UInt16 cisEmul;
            public byte wtr;
            public byte map;
            public byte rpm;
            public UInt16 dMapWtr;
            private byte osiemBitow;
            /// <summary>
            /// Clears the bit, then sets it from the lowest bit of value only, so value 3 sets it
            /// and value 2 clears it. Example: osiemBitow 0x05 with UstawBit(2, 0) becomes 0x01.
            /// </summary>
            private void UstawBit(int bit, byte value) {
                osiemBitow = (byte)((osiemBitow & ~(1 << bit)) | ((value & 0x01) << bit));
            }
            /// <summary>
            /// Because this is a struct, setting a flag on a copy, such as one returned from a
            /// method, leaves the original unchanged.
            /// </summary>
            public byte zawor {
                get {
                    // Each flag reads and writes one bit of osiemBitow, from bit 0 (zawor) up to bit
                    // 6 (test), so the struct stays as long as the frame. For example, 0x05 gives
                    // zawor 1, pompa 0 and emulacja 1.
                    return (byte)(osiemBitow & 0x01);
                }
                set {
                    UstawBit(0, value);
                }
            }
            public byte pompa {
                get {
                    return (byte)((osiemBitow >> 1) & 0x01);
                }
                set {
                    UstawBit(1, value);
                }
            }
            public byte emulacja {
                get {
                    return (byte)((osiemBitow >> 2) & 0x01);
                }
                set {
                    UstawBit(2, value);
                }
            }
            public byte emulacjaWymuszona {
                get {
                    return (byte)((osiemBitow >> 3) & 0x01);
                }
                set {
                    UstawBit(3, value);
                }
            }
            public byte kalibracjaPompy {
                get {
                    return (byte)((osiemBitow >> 4) & 0x01);
                }
                set {
                    UstawBit(4, value);
                }
            }
            public byte kalibracja {
                get {
                    return (byte)((osiemBitow >> 5) & 0x01);
                }
                set {
                    UstawBit(5, value);
                }
            }
            /// <summary>
            /// Bit 7 of osiemBitow is neither read nor written by any of these properties.
            /// </summary>
            public byte test {
                get {
                    return (byte)((osiemBitow >> 6) & 0x01);
                }
                set {
                    UstawBit(6, value);
                }
            }

        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RozkazKalibracjaPompy {
            public UInt16 PWM;
            public UInt16 cisnienie;
            public byte[] ToBytes() {
                byte[] arr = new byte[Marshal.SizeOf(typeof(RozkazKalibracjaPompy))];
                GCHandle h = GCHandle.Alloc(this, GCHandleType.Pinned);

                try {
                    Marshal.Copy(h.AddrOfPinnedObject(), arr, 0, arr.Length);
                    return arr;
                } finally { h.Free(); }
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct KalibracjaPompy {
            public UInt16 pwmMin;
            public UInt16 srednieCisnieniePwmMin;
            public UInt16 pwmMax;
            public UInt16 srednieCisnieniePwmMax;
            public UInt16 srednieCisnienieWolneObroty;
            public Int32 autokalibIndex;

            public byte[] ToBytes() {
                byte[] arr = new byte[Marshal.SizeOf(typeof(KalibracjaPompy))];
                GCHandle h = GCHandle.Alloc(this, GCHandleType.Pinned);

                try {
                    Marshal.Copy(h.AddrOfPinnedObject(), arr, 0, arr.Length);
                    return arr;
                } finally { h.Free(); }
            }
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DlugoscNastawy {
            public UInt16 dlugosc;
            public byte[] ToBytes() {
                byte[] arr = new byte[Marshal.SizeOf(typeof(DlugoscNastawy))];
                GCHandle h = GCHandle.Alloc(this, GCHandleType.Pinned);

                try {
                    Marshal.Copy(h.AddrOfPinnedObject(), arr, 0, arr.Length);
                    return arr;
                } finally { h.Free(); }
            }
        }

        /// <summary>
        /// Auto-property structs with no layout attribute and no ToBytes; nothing in this file
        /// serializes them.
        /// </summary>
        public struct PoleWartosciBiezaceEmuCisPaliwa {
            public string nazwa { get; set; }
            public int rozmiar { get; set; }
            public int offset { get; set; }
            public double mnoznik { get; set; }
            public int poPrzecinku { get; set; }
            public string jednostka { get; set; }
        }

        public struct PoleUstawienEmuCisPaliwa {
            public string nazwa { get; set; }
            public int rozmiar { get; set; }
            public int offset { get; set; }
            public double mnoznik { get; set; }
            public int min { get; set; }
            public int max { get; set; }
            public int poPrzecinku { get; set; }
        }

        /// <summary>
        /// Plain value holders with double and int fields; unlike the packed structs above, their
        /// layout forms no byte format here.
        /// </summary>
        public struct BiezaceEmuCisPaliwa {
            public double pwmWejsciowy;
            public double pwmWyjsciowy;
            public double cisnienieListwy;
            public double cisnienieEmulowane;
            public double wtr;
            public double map;
            public int rpm;
            public int dMapdWtr;
            public int zawor;
            public int pompa;
            public int emulacja;
            public int emulacjaWymuszona;
            public int kalibracjaPompy;
            public int kalibracjaCisnienia;
            public int loopTest;
        }

        public struct UstawieniaEmuCisPaliwa {
            public int emulatorWlaczony;
            public int trybMoc;
            public int negacjaPWM;
            public int emulacjaObciazenia;
            public int dzielnikRPM;
            public double progRPM;
            public int zrodlaSygnalow;
            public int mnoznikPompy;
            public int offsetPompy;
            public int map;
            public int wtr;
            public int rpm;
            public int rpmMap;
            public int rpmWtr;
            public int dMapDwtr;
            public int pominCutOff;
            public double cisnienieZadane;
            public int odswiezaniePWM;
            public int czuloscPompy;
            public double pwmWyjsciowe;
            public double pwmMax;
            public double pwmMin;
            public double zwlokaWylaczenia;
        }
#pragma warning restore 1591, 0659, 0661 // enable warnings about missing comments
    }
}
