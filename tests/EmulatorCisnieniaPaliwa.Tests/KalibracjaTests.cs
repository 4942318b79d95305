using EmulatorCisnieniaPaliwa.JALROVIK;
using System;
using System.Linq;
using Xunit;
using static EmulatorCisnieniaPaliwa.Tests.Stanowisko;

namespace EmulatorCisnieniaPaliwa.Tests
{
    /// <summary>
    /// The calibration wizard, fed with status frames through OdczytajDane as the receive path
    /// hands them on; with no port, the commands it sends are only queued.
    /// </summary>
    public class KalibracjaTests
    {
        private static void Podaj(Stanowisko b, int ile, Func<int, byte[]> ramka)
        {
            for (int i = 0; i < ile; i++)
                b.Emulator.OdczytajDane(ramka(i));
        }

        /// <summary>
        /// Rozpocznij kalibrację with Kalibracja na postoju ticked, then ETAP1 with the rail
        /// pressure alternating 400/403 (average 401), ETAP2 with the input PWM sweeping
        /// pwmOd..pwmDo, and ETAP3 with the rail at 300 in frames 40-79 (PWM min) and at 675 in
        /// frames 270-309 (PWM max); frame 310 ends the stage.
        /// </summary>
        private static Stanowisko KalibracjaNaPostoju(int pwmOd, int pwmDo)
        {
            var b = new Stanowisko();
            b.Emulator.konfiguracja.mMap = 5;
            b.Emulator.konfiguracja.mRpmWtr = 7;
            b.Emulator.konfiguracja.emuZal = 0;
            b.Emulator.UstawNowaKonfiguracje();
            b.Emulator.PytanieOKonfiguracje();
            b.Emulator.RozpocznijKalibracje();
            Podaj(b, 200, i => RamkaStatusu(cisListwy: (ushort)(i % 2 == 0 ? 400 : 403)));
            Podaj(b, 400, i => RamkaStatusu(pwmWej: (ushort)(pwmOd + i % (pwmDo - pwmOd + 1)), cisListwy: 401));
            Podaj(b, 311, i => RamkaStatusu(cisListwy: (ushort)(i >= 40 && i < 80 ? 300 : i >= 270 && i < 310 ? 675 : 401)));
            return b;
        }

        [Fact]
        public void KalibracjaNaPostojuUstawiaCharakterystykePompy()
        {
            using var b = KalibracjaNaPostoju(300, 450);

            Assert.Contains((ETAPY_KALIBRACJI.ETAP1, 100), b.postepKalibracji);
            Assert.Contains((ETAPY_KALIBRACJI.ETAP2, 100), b.postepKalibracji);
            Assert.Contains((ETAPY_KALIBRACJI.ETAP3, 100), b.postepKalibracji);
            Assert.Equal((int)ETAPY_KALIBRACJI.ETAP4, b.Emulator.etapKalibracji);
            // PWM 300..450 is widened upward to 300..550: slope (675 - 300) / 250 = 1.5, so
            // mPompy = 1.5 * 128 = 192, and offsetPompy = 675 - 1.5 * 550 + 1024 = 874.
            var k = b.Emulator.konfiguracja;
            Assert.Equal(192, k.mPompy);
            Assert.Equal(874, k.offsetPompy);
            Assert.Equal(401, k.cisnienieZadane);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0 }, new[] { k.mMap, k.mWtr, k.mRpm, k.mRpmMap, k.mRpmWtr });
            Assert.Equal(1, k.emuZal);
        }

        [Theory]
        // Too narrow with more room below: widened downward to 450..700, slope 1.5,
        // offset 675 - 1050 + 1024.
        [InlineData(600, 700, 192, 649)]
        // Wholly below 250: 250..500, slope 1.5, offset 675 - 750 + 1024.
        [InlineData(100, 200, 192, 949)]
        // Wide enough: 300..600 stays, slope 375 / 300 = 1.25, offset 675 - 750 + 1024.
        [InlineData(300, 600, 160, 949)]
        // Wholly above 750: both ends clamped to 750, then widened downward to 500..750,
        // slope 1.5, offset 675 - 1125 + 1024.
        [InlineData(800, 900, 192, 574)]
        public void DopasowanieMinMaxPoszerzaZakresPwm(int pwmOd, int pwmDo, int mPompy, int offsetPompy)
        {
            using var b = KalibracjaNaPostoju(pwmOd, pwmDo);

            Assert.Equal(mPompy, b.Emulator.konfiguracja.mPompy);
            Assert.Equal(offsetPompy, b.Emulator.konfiguracja.offsetPompy);
        }

        [Fact]
        public void AutokalibracjaKorygujeOffsetCo5Lub50Ramek()
        {
            using var b = new Stanowisko();
            b.Emulator.konfiguracja.offsetPompy = 1000;
            b.Emulator.konfiguracja.pominCutOff = 1;
            // Kalibracja na postoju unticked starts at ETAP4.
            b.Emulator.etapKalibracji = 4;
            b.Emulator.RozpocznijKalibracje();

            // Rail 600, emulated 500: each correction adds a tenth of 100.
            Podaj(b, 4, i => RamkaStatusu(cisListwy: 600, cisEmul: 500, wtr: 10, dMapWtr: 1000));
            Assert.Equal(1000, b.Emulator.konfiguracja.offsetPompy);
            Podaj(b, 1, i => RamkaStatusu(cisListwy: 600, cisEmul: 500, wtr: 10, dMapWtr: 1000));
            Assert.Equal(1010, b.Emulator.konfiguracja.offsetPompy);

            Podaj(b, 49, i => RamkaStatusu(cisListwy: 600, cisEmul: 500, wtr: 10, dMapWtr: 1024));
            Assert.Equal(1010, b.Emulator.konfiguracja.offsetPompy);
            Podaj(b, 1, i => RamkaStatusu(cisListwy: 600, cisEmul: 500, wtr: 10, dMapWtr: 1024));
            Assert.Equal(1020, b.Emulator.konfiguracja.offsetPompy);

            // Injection cut off (wtr 0) with pominCutOff: no correction.
            Podaj(b, 5, i => RamkaStatusu(cisListwy: 600, cisEmul: 500, wtr: 0, dMapWtr: 1000));
            Assert.Equal(1020, b.Emulator.konfiguracja.offsetPompy);

            b.Emulator.ZakonczKalibracje();
            Assert.Equal(0, b.Emulator.etapKalibracji);
            Assert.False(b.Emulator.czyKalibracja);
        }

        [Fact]
        public void AnulowaniePierwszegoPytaniaKalibracjiWTrasieKonczyKalibracje()
        {
            using var b = new Stanowisko();
            // Anuluj in the driving-stage prompt, as MainWindow answers it.
            b.Emulator.PostepKalibracji += (etap, postep) =>
            {
                if (etap == ETAPY_KALIBRACJI.ETAP4)
                    b.Emulator.ZakonczKalibracje();
            };
            b.Emulator.etapKalibracji = 4;
            b.Emulator.RozpocznijKalibracje();

            Assert.False(b.Emulator.czyKalibracja);
            Assert.Equal(0, b.Emulator.etapKalibracji);
        }

        [Theory]
        [InlineData(ETAPY_KALIBRACJI.ETAP1)]
        [InlineData(ETAPY_KALIBRACJI.ETAP2)]
        [InlineData(ETAPY_KALIBRACJI.ETAP3)]
        [InlineData(ETAPY_KALIBRACJI.ETAP4)]
        public void ZalaczenieZaworuPrzerywaKalibracje(ETAPY_KALIBRACJI etap)
        {
            using var b = new Stanowisko();
            byte[] zZaworem = RamkaStatusu(cisListwy: 400, pwmWej: 500, flagi: 1);
            b.Emulator.OdczytajDane(zZaworem);

            if (etap == ETAPY_KALIBRACJI.ETAP4)
                b.Emulator.etapKalibracji = 4;
            b.Emulator.RozpocznijKalibracje();
            Podaj(b, etap >= ETAPY_KALIBRACJI.ETAP2 && etap < ETAPY_KALIBRACJI.ETAP4 ? 200 : 0, i => RamkaStatusu(cisListwy: 400));
            Podaj(b, etap == ETAPY_KALIBRACJI.ETAP3 ? 400 : 0, i => RamkaStatusu(pwmWej: 500));
            Assert.Equal((int)etap, b.Emulator.etapKalibracji);
            Assert.Equal(0, b.zawory);

            b.Emulator.OdczytajDane(zZaworem);
            b.Emulator.OdczytajDane(zZaworem);

            Assert.Equal(1, b.zawory);
            Assert.Equal(0, b.Emulator.etapKalibracji);
            Assert.False(b.Emulator.czyKalibracja);
            Assert.Equal((ETAPY_KALIBRACJI.ETAP0, 0), b.postepKalibracji.Last());
        }
    }
}
