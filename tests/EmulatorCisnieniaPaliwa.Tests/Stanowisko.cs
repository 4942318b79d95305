extern alias stub;

using EmulatorCisnieniaPaliwa.JALROVIK;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Xunit;
using Status = EmulatorCisnieniaPaliwa.JALROVIK.StrukturyDanych.__EmulatoraCisnieniaPaliwa_ParametryBiezaceRamka;
using UrzadzenieEmulatora = stub::EmulatorCisnieniaPaliwa.Stubs.UrzadzenieEmulatora;

namespace EmulatorCisnieniaPaliwa.Tests
{
    /// <summary>
    /// The program's device side as MainWindow, Wykres and InfoOUrzadzeniu join it (their events
    /// subscribed, as the emulator raises them without a null check), optionally connected as
    /// menuPolacz_Click does over a socat pty pair to the stand-in or to a bare port.
    /// </summary>
    public sealed class Stanowisko : IDisposable
    {
        public readonly Urzadzenia urzadzenia = new Urzadzenia();
        public readonly ConcurrentQueue<Status> statusy = new ConcurrentQueue<Status>();
        public readonly ConcurrentQueue<bool> polaczenia = new ConcurrentQueue<bool>();
        public readonly ConcurrentQueue<double> postepFlash = new ConcurrentQueue<double>();
        public readonly ConcurrentQueue<(ETAPY_KALIBRACJI, int)> postepKalibracji = new ConcurrentQueue<(ETAPY_KALIBRACJI, int)>();
        public int konfiguracje, zawory;
        public UrzadzenieEmulatora urzadzenie;
        public SerialPort drugiKoniec;
        private string katalog;
        private Process socat;

        public JALROVIK.EmulatorCisnieniaPaliwa Emulator => urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa;

        public Stanowisko()
        {
            Emulator.OdbiorKonfiguracji += () => Interlocked.Increment(ref konfiguracje);
            Emulator.OdbiorParametrowBiezacych += statusy.Enqueue;
            Emulator.PostepKalibracji += (etap, postep) => postepKalibracji.Enqueue((etap, postep));
            Emulator.ZalaczenieZaworu += czy => Interlocked.Increment(ref zawory);
            Emulator.PotwierdzenieRamkiFlash += postepFlash.Enqueue;
            urzadzenia.komunikacja.ZmianaStatusuPolaczenia += polaczenia.Enqueue;
        }

        /// <summary>
        /// Makes the pty pair, puts the stand-in (or a bare port) on one end and connects the
        /// program to the other.
        /// </summary>
        public Stanowisko Polacz(bool zUrzadzeniem = true)
        {
            katalog = Directory.CreateTempSubdirectory("emulator").FullName;
            socat = Process.Start("socat", $"pty,raw,echo=0,link={katalog}/pc pty,raw,echo=0,link={katalog}/emu");
            Czekaj(() => File.Exists(katalog + "/pc") && File.Exists(katalog + "/emu"), "socat");
            if (zUrzadzeniem)
            {
                urzadzenie = new UrzadzenieEmulatora();
                urzadzenie.Otworz(katalog + "/emu");
            }
            else
            {
                drugiKoniec = new SerialPort(katalog + "/emu", 19200, Parity.Odd, 8, StopBits.One);
                drugiKoniec.Open();
            }
            urzadzenia.komunikacja.Polacz(katalog + "/pc", 19200, Parity.Odd);
            Emulator.CiaglePytanieOBiezaceStart(45);
            return this;
        }

        /// <summary>
        /// SWINFO is the last reply of the start sequence.
        /// </summary>
        public void CzekajNaStart()
        {
            Czekaj(() => Emulator.infoOSoftware.program_major != 0, "the start sequence");
        }

        /// <summary>
        /// PrzejdzWBootloader as InfoOUrzadzeniu's upload button calls it, the bootloader on both
        /// sides, then 1 s for the user's dialogs while the answered BOOT command leaves the queue.
        /// </summary>
        public void WejdzWBootloader()
        {
            Emulator.PrzejdzWBootloader();
            Czekaj(() => urzadzenia.komunikacja.bootloader && urzadzenie.bootloader, "the bootloader");
            Thread.Sleep(1000);
        }

        /// <summary>
        /// PytanieOKonfiguracje, then the OdbiorKonfiguracji that its reply raises.
        /// </summary>
        public void CzytajKonfiguracje()
        {
            int przed = konfiguracje;
            Emulator.PytanieOKonfiguracje();
            Czekaj(() => konfiguracje > przed, "the settings read back");
        }

        public static void Czekaj(Func<bool> warunek, string co, int sekundy = 10)
        {
            Assert.True(SpinWait.SpinUntil(warunek, TimeSpan.FromSeconds(sekundy)), "timed out waiting for " + co);
        }

        /// <summary>
        /// A decoded STATUS frame from the emulator, as OdczytajDane takes it.
        /// </summary>
        public static byte[] RamkaStatusu(ushort pwmWej = 0, ushort cisListwy = 0, ushort cisEmul = 0, byte wtr = 0,
            byte map = 0, byte rpm = 0, ushort dMapWtr = 0, byte flagi = 0)
        {
            byte[] ramka = { 0x55, 0x07, 7, 1, 24, 0, 0, 0, 0x5A, 0, 0, 0, 0, 0, 0, 0, 0, 0, wtr, map, rpm, 0, 0, flagi };
            BitConverter.TryWriteBytes(ramka.AsSpan(10), pwmWej);
            BitConverter.TryWriteBytes(ramka.AsSpan(14), cisListwy);
            BitConverter.TryWriteBytes(ramka.AsSpan(16), cisEmul);
            BitConverter.TryWriteBytes(ramka.AsSpan(21), dMapWtr);
            return ramka;
        }

        public void Dispose()
        {
            if (socat == null)
                return;
            // The program's port and the stand-in's close before the ptys go away: a pty that
            // vanishes under an open port breaks the program's receive timer.
            urzadzenia.komunikacja.Rozlacz(urzadzenia.komunikacja.serialPort);
            urzadzenie?.Zamknij();
            drugiKoniec?.Close();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(katalog, true);
        }
    }
}
