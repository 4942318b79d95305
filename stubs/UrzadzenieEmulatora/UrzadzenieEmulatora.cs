// A plain stand-in for the fuel-pressure emulator device, for tests and tries without hardware.
// It is not the device's firmware: it answers the program's frames over a serial port with
// readings and settings it holds itself.
using EmulatorCisnieniaPaliwa.JALROVIK;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace EmulatorCisnieniaPaliwa.Stubs
{
    /// <summary>
    /// Replies come from the fields here rather than from any hardware: every STATUS reply carries
    /// the fixed readings held in the fields, and each command only changes a field. FLASH pages
    /// are appended to obraz and not written anywhere, BOOT, RESET and TEST just set or clear
    /// flags, and the HWINFO and SWINFO replies are zero apart from the page size and count, the
    /// build date and the version bytes.
    /// </summary>
    public class UrzadzenieEmulatora
    {
        /// <summary>
        /// Readings sent in every STATUS reply; a caller may change them at any time.
        /// </summary>
        public ushort pwmWej = 512, pwmWyj = 500, cisListwy = 600, cisEmul = 590, dMapWtr = 1024;
        public byte wtr = 25, map = 60, rpm = 8;
        public bool zawor;

        public StrukturyDanych.EmulatoraCisnieniaPaliwa_Konfiguracja konfiguracja = KonfiguracjaDomyslna();
        public bool bootloader, test, kalibracjaPompy, kalibracjaCisnienia;
        /// <summary>
        /// The image built from the FLASH pages, in the order they came.
        /// </summary>
        public List<byte> obraz = new List<byte>();

        public ushort wielkoscStrony = 256, iloscStron = 64;
        public byte major = 1, minor = 4, release = 12;
        public DateTime dataKompilacji = new DateTime(2024, 5, 17);

        private readonly FunkcjeWspolne funkcjeWspolne = new FunkcjeWspolne();
        private readonly List<byte> bufor = new List<byte>();
        private readonly Random losowy = new Random();
        private SerialPort port;
        private Thread watek;
        private volatile bool dziala;

        public static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: UrzadzenieEmulatora PORT");
                Environment.Exit(2);
            }
            new UrzadzenieEmulatora().Otworz(args[0]);
            Console.WriteLine("Emulator stand-in on " + args[0] + " (19200 8O1); Ctrl+C ends it.");
            Thread.Sleep(Timeout.Infinite);
        }

        public static StrukturyDanych.EmulatoraCisnieniaPaliwa_Konfiguracja KonfiguracjaDomyslna()
        {
            return new StrukturyDanych.EmulatoraCisnieniaPaliwa_Konfiguracja
            {
                emuZal = 1, dzielnikRpm = 2, progRpm = 20, mPompy = 128, offsetPompy = 1024,
                cisnienieZadane = 600, odswiezaniePwm = 10, czuloscPompy = 50,
                stalePwm = 512, pwmMax = 900, pwmMin = 100, zwlokaWylaczenie = 20
            };
        }

        public void Otworz(string nazwaPortu)
        {
            port = new SerialPort(nazwaPortu, 19200, Parity.Odd, 8, StopBits.One);
            port.ReadTimeout = 100;
            port.Open();
            dziala = true;
            watek = new Thread(Odbior) { IsBackground = true };
            watek.Start();
        }

        public void Zamknij()
        {
            dziala = false;
            watek.Join();
            port.Close();
        }

        private void Odbior()
        {
            byte[] odebrane = new byte[1024];
            while (dziala)
            {
                try
                {
                    int ile = port.Read(odebrane, 0, odebrane.Length);
                    for (int i = 0; i < ile; i++)
                    {
                        bufor.Add(odebrane[i]);
                    }
                    byte[] ramka;
                    while ((ramka = WezRamke()) != null)
                    {
                        Odpowiedz(ramka);
                    }
                }
                catch (TimeoutException) { }
                catch (IOException) { return; }
                catch (InvalidOperationException) { return; }
            }
        }

        /// <summary>
        /// Takes the next whole frame addressed to the emulator out of the buffer. The length is
        /// the full 16 bits, since FLASH pages are longer than 255 bytes.
        /// </summary>
        private byte[] WezRamke()
        {
            while (true)
            {
                int start = bufor.IndexOf(0x55);
                bufor.RemoveRange(0, start < 0 ? bufor.Count : start);
                if (bufor.Count < 10)
                    return null;
                int dlugosc = bufor[4] | (bufor[5] << 8);
                if (dlugosc < 10)
                {
                    bufor.RemoveAt(0);
                    continue;
                }
                if (bufor.Count < dlugosc)
                    return null;
                byte[] ramka = bufor.GetRange(0, dlugosc).ToArray();
                if (!funkcjeWspolne.sprawdzSume(ramka))
                {
                    bufor.RemoveAt(0);
                    continue;
                }
                bufor.RemoveRange(0, dlugosc);
                if (ramka[3] == (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP)
                    return ramka;
            }
        }

        private void Odpowiedz(byte[] ramka)
        {
            byte[] dane = new byte[ramka.Length - 10];
            byte klucz = ramka[8];
            for (int i = 0; i < dane.Length; i++)
            {
                byte b = ramka[10 + i];
                dane[i] = (byte)(((b << 1) | (b >> 7)) ^ (klucz * 179 + i + 107));
                klucz = b;
            }

            byte[] odpowiedz = new byte[0];
            switch ((ROZKAZ)ramka[1])
            {
                case ROZKAZ.KOM_RAMKA_ROZKAZ_STATUS:
                    odpowiedz = Status();
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_KONFIG:
                    if (dane.Length == 0)
                        odpowiedz = konfiguracja.ToBytes();
                    else
                        konfiguracja = funkcjeWspolne.ZTablicyDanychDoStruktury<StrukturyDanych.EmulatoraCisnieniaPaliwa_Konfiguracja>(dane[2..]);
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_FABR:
                    konfiguracja = KonfiguracjaDomyslna();
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_HWINFO:
                    odpowiedz = new byte[55];
                    BitConverter.TryWriteBytes(odpowiedz.AsSpan(49), wielkoscStrony);
                    BitConverter.TryWriteBytes(odpowiedz.AsSpan(51), iloscStron);
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_SWINFO:
                    odpowiedz = new byte[43];
                    odpowiedz[5] = (byte)(dataKompilacji.Year - 2000);
                    odpowiedz[6] = (byte)dataKompilacji.Month;
                    odpowiedz[7] = (byte)dataKompilacji.Day;
                    odpowiedz[8] = major;
                    odpowiedz[9] = minor;
                    odpowiedz[10] = release;
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_BOOT:
                    bootloader = true;
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_RESET:
                    bootloader = false;
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_FLASH:
                    obraz.AddRange(dane);
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_TEST:
                    test = true;
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_KALIBRACJA_POMPY:
                    kalibracjaPompy = dane.Length > 0;
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_KALIBRACJA_CISNIENIA:
                    kalibracjaCisnienia = !kalibracjaCisnienia;
                    break;
            }

            StrukturyDanych.NaglowekRamki naglowek = new StrukturyDanych.NaglowekRamki
            {
                start = 0x55, rozkaz = ramka[1], nadawca = (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP,
                odbiorca = (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_PC, dlugosc = (ushort)(10 + odpowiedz.Length),
                losowy = (byte)losowy.Next(256)
            };
            byte[] wysylana = funkcjeWspolne.kodujDane(funkcjeWspolne.polaczoneRamki(naglowek.ToBytes(), odpowiedz));
            wysylana[9] = funkcjeWspolne.zwrocSumeKontrolna(wysylana);
            port.Write(wysylana, 0, wysylana.Length);
        }

        /// <summary>
        /// The 14-byte status: the readings, then the flag byte (bit 0 valve, 2 emulation, 4 pump
        /// calibration, 5 pressure calibration, 6 test).
        /// </summary>
        private byte[] Status()
        {
            byte[] status = new byte[14];
            BitConverter.TryWriteBytes(status.AsSpan(0), pwmWej);
            BitConverter.TryWriteBytes(status.AsSpan(2), pwmWyj);
            BitConverter.TryWriteBytes(status.AsSpan(4), cisListwy);
            BitConverter.TryWriteBytes(status.AsSpan(6), cisEmul);
            status[8] = wtr;
            status[9] = map;
            status[10] = rpm;
            BitConverter.TryWriteBytes(status.AsSpan(11), dMapWtr);
            status[13] = (byte)((zawor ? 1 : 0) | (konfiguracja.emuZal == 1 ? 4 : 0) | (kalibracjaPompy ? 16 : 0)
                | (kalibracjaCisnienia ? 32 : 0) | (test ? 64 : 0));
            return status;
        }
    }
}
