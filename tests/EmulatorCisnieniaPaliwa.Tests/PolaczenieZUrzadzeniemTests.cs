using EmulatorCisnieniaPaliwa.JALROVIK;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Xunit;
using static EmulatorCisnieniaPaliwa.Tests.Stanowisko;

namespace EmulatorCisnieniaPaliwa.Tests
{
    /// <summary>
    /// The jobs that talk to the device, through the program's own classes, over a pty pair to
    /// the stand-in in stubs/.
    /// </summary>
    public class PolaczenieZUrzadzeniemTests
    {
        [Fact]
        public void LaczeIOdczytyBiezaceDochodzaAzDoRozlaczenia()
        {
            using var b = new Stanowisko().Polacz();
            Czekaj(() => b.polaczenia.Contains(true), "the link");
            Czekaj(() => b.statusy.Any(s => s.cisListwy == 600 && s.emulacja == 1), "the stand-in's readings");

            b.urzadzenie.cisListwy = 1000;
            b.urzadzenie.rpm = 30;
            b.urzadzenie.map = 60;
            b.urzadzenie.zawor = true;
            Czekaj(() => b.statusy.Any(s => s.cisListwy == 1000), "the changed readings");
            var s = b.statusy.Last(s => s.cisListwy == 1000);
            var w = new ParametryWartosci().BiezaceEmuCisPaliwa;
            // InvariantCulture keeps the decimal separator a dot on any machine, so the text
            // comparisons of the scaled raw values 1000, 30 and 60 hold everywhere.
            Assert.Equal("5.04", (s.cisListwy * w.cisnienieListwy.mnoznik).ToString("0.00", CultureInfo.InvariantCulture));
            Assert.Equal("3000", (s.rpm * w.rpm.mnoznik).ToString(CultureInfo.InvariantCulture));
            Assert.Equal("1.00", (s.map * w.map.mnoznik).ToString("0.00", CultureInfo.InvariantCulture));
            Assert.Equal(1, s.zawor);

            // Counting link events first means only a false recorded after the disconnect counts
            // as the loss.
            int przed = b.polaczenia.Count;
            b.urzadzenia.komunikacja.Rozlacz(b.urzadzenia.komunikacja.serialPort);
            Czekaj(() => b.polaczenia.Skip(przed).Contains(false), "the link lost");
        }

        [Fact]
        public void SekwencjaStartowaCzytaUstawieniaIInformacjeOUrzadzeniu()
        {
            using var b = new Stanowisko().Polacz();
            b.CzekajNaStart();

            Assert.True(b.konfiguracje >= 1);
            Assert.Equal(b.urzadzenie.konfiguracja.ToBytes(), b.Emulator.konfiguracja.ToBytes());
            Assert.Equal(256, b.Emulator.infoOHardware.bootloader_wielkosc_strony);
            Assert.Equal(64, b.Emulator.infoOHardware.bootloader_ilosc_stron);
            Assert.Equal("1.4.12", b.Emulator.infoOSoftware.wersjaFirmware());
            Assert.Equal(new DateTime(2024, 5, 17), b.Emulator.infoOSoftware.dataKompilacji());
        }

        [Fact]
        public void ZmianaUstawienTrafiaDoUrzadzeniaIWracaPrzyOdczycie()
        {
            using var b = new Stanowisko().Polacz();
            b.CzekajNaStart();

            b.Emulator.konfiguracja.dzielnikRpm = 7;
            b.Emulator.UstawNowaKonfiguracje();
            b.Emulator.konfiguracja.cisnienieZadane = 800;
            b.Emulator.UstawNowaKonfiguracje();
            Czekaj(() => b.urzadzenie.konfiguracja.dzielnikRpm == 7 && b.urzadzenie.konfiguracja.cisnienieZadane == 800, "the new settings");
            Assert.Equal(b.Emulator.konfiguracja.ToBytes(), b.urzadzenie.konfiguracja.ToBytes());

            // Clearing the program's copy first proves that the 7 and 800 come from the device
            // read and not from memory.
            b.Emulator.konfiguracja = default;
            b.CzytajKonfiguracje();
            Assert.Equal(7, b.Emulator.konfiguracja.dzielnikRpm);
            Assert.Equal(800, b.Emulator.konfiguracja.cisnienieZadane);

            // A setting queued with WyslijNastawe once the read is answered and polling is back.
            int przed = b.statusy.Count;
            Czekaj(() => b.statusy.Count > przed + 2, "polling after the read");
            b.Emulator.konfiguracja.dzielnikRpm = 9;
            b.urzadzenia.komunikacja.WyslijNastawe(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_KONFIG,
                new byte[2].Concat(b.Emulator.konfiguracja.ToBytes()).ToArray());
            Czekaj(() => b.urzadzenie.konfiguracja.dzielnikRpm == 9, "the setting sent with WyslijNastawe");
        }

        [Fact]
        public void UstawieniaDomyslnePrzywracajaUstawieniaFabryczne()
        {
            using var b = new Stanowisko().Polacz();
            b.CzekajNaStart();
            b.Emulator.konfiguracja.czuloscPompy = 99;
            b.Emulator.UstawNowaKonfiguracje();
            Czekaj(() => b.urzadzenie.konfiguracja.czuloscPompy == 99, "the changed setting");

            b.Emulator.UstawieniaDomyslne();
            b.CzytajKonfiguracje();
            Assert.Equal(50, b.Emulator.konfiguracja.czuloscPompy);
            Assert.Equal(b.urzadzenie.konfiguracja.ToBytes(), b.Emulator.konfiguracja.ToBytes());
        }

        [Fact]
        public void TestLaczaZapalaFlageTestWStatusie()
        {
            using var b = new Stanowisko().Polacz();
            b.CzekajNaStart();
            Assert.DoesNotContain(b.statusy, s => s.test == 1);

            b.Emulator.TestLoop();
            Czekaj(() => b.statusy.Any(s => s.test == 1), "a status with the test flag");
        }

        [Fact]
        public void WgrywanieFirmwareWysylaStronyKolejnoIWracaDoProgramu()
        {
            using var b = new Stanowisko().Polacz();
            b.CzekajNaStart();
            b.WejdzWBootloader();

            // A fixed seed keeps both images the same on every run; strony is 868 bytes, which is
            // three full pages and a fourth holding 100 bytes.
            var los = new Random(5);
            byte[] strony = new byte[3 * 256 + 100];
            los.NextBytes(strony);
            byte[] zaDuze = new byte[(64 + 1) * 256];
            los.NextBytes(zaDuze);

            // Too large for 64 pages of 256 bytes: nothing is flashed.
            b.Emulator.wgrywanieFirmware(Obraz(zaDuze));
            b.Emulator.wgrywanieFirmware(Obraz(strony));
            Czekaj(() => b.postepFlash.Contains(100), "100 % flashed");
            Czekaj(() => !b.urzadzenia.komunikacja.bootloader, "the RESET reply");

            // The last, partial page is filled up with zeros.
            Assert.Equal(strony.Concat(new byte[156]), b.urzadzenie.obraz);
            Assert.False(b.urzadzenie.bootloader);
        }

        [Fact]
        public void PowrotZBootloaderaBezWgrywaniaWznawiaOdczyty()
        {
            using var b = new Stanowisko().Polacz();
            b.CzekajNaStart();
            b.WejdzWBootloader();

            b.Emulator.PrzejdzWProgram();
            Czekaj(() => !b.urzadzenia.komunikacja.bootloader && !b.urzadzenie.bootloader, "the program");
            int przed = b.statusy.Count;
            Czekaj(() => b.statusy.Count > przed + 2, "new status frames");
        }

        /// <summary>
        /// Writes a temporary firmware file and returns its path: 16 zero bytes, a 43-byte info
        /// block with byte 8 set to 2, the pages, then the MD5 of the pages alone.
        /// </summary>
        private static string Obraz(byte[] strony)
        {
            string plik = Path.GetTempFileName();
            byte[] info = new byte[43];
            info[8] = 2;
            File.WriteAllBytes(plik, new byte[16].Concat(info).Concat(strony).Concat(MD5.HashData(strony)).ToArray());
            return plik;
        }

        [Fact]
        public void OdbiorRamekPomijaSzumLaczyCzesciIOdrzucaBledneRamki()
        {
            using var b = new Stanowisko().Polacz(zUrzadzeniem: false);
            var f = new FunkcjeWspolne();
            // Builds a STATUS frame that differs only in cisListwy, encodes it, and puts the
            // checksum of the encoded bytes in byte 9.
            byte[] Ramka(ushort cisListwy)
            {
                byte[] r = f.kodujDane(RamkaStatusu(cisListwy: cisListwy));
                r[9] = f.zwrocSumeKontrolna(r);
                return r;
            }
            void Wyslij(params byte[][] czesci)
            {
                foreach (byte[] czesc in czesci)
                    b.drugiKoniec.Write(czesc, 0, czesc.Length);
            }

            // Each step is repeated until its frame arrives, as the program repeats its polls:
            // the receive timer's ticks can overlap under load and lose bytes.
            void WysylajAz(ushort cisListwy, string co, Action wyslij)
            {
                Czekaj(() =>
                {
                    wyslij();
                    // Returning false after 200 ms with no matching status lets Czekaj run the
                    // send again.
                    return SpinWait.SpinUntil(() => b.statusy.Any(s => s.cisListwy == cisListwy), 200);
                }, co);
            }

            // Noise before a frame is skipped.
            WysylajAz(101, "the frame after noise", () => Wyslij(new byte[] { 0x00, 0x13, 0xFF, 0x01, 0x07 }, Ramka(101)));

            // A frame split over two writes is joined.
            byte[] dzielona = Ramka(102);
            WysylajAz(102, "the joined frame", () =>
            {
                // The second part is written only once the program has read all 15 bytes of the
                // first, so the frame really arrives in two reads.
                int bajty = b.urzadzenia.komunikacja.wszystkieBajty;
                Wyslij(dzielona[..15]);
                Czekaj(() => b.urzadzenia.komunikacja.wszystkieBajty >= bajty + 15, "the first part read");
                Wyslij(dzielona[15..]);
            });

            // A frame with a wrong sum is dropped and the next one read.
            byte[] zlaSuma = Ramka(103);
            // Flipping one payload bit breaks the checksum, so the 103 frame must be dropped on
            // every retry.
            zlaSuma[12] ^= 0x40;
            WysylajAz(104, "the frame after a wrong sum", () => Wyslij(zlaSuma, Ramka(104)));

            // A frame shorter than its header is dropped, and the frames after it are read.
            Wyslij(new byte[] { 0x55, 0x07, 7, 1, 9, 0, 0, 0, 0, 0 });
            WysylajAz(105, "the frame after a short one", () => Wyslij(Ramka(105)));

            // Confirms that no retry ever let the wrong-sum frame through.
            Assert.DoesNotContain(b.statusy, s => s.cisListwy == 103);
        }
    }
}
