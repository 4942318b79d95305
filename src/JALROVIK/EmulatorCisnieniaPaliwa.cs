/*
 * Drives a fuel-pressure emulator over a serial link through the Komunikacja object: public
 * methods send one-off or periodic commands, and OdczytajDane takes each answer frame, decodes its
 * payload into the shared structs and raises events for the window. Status answers also pace
 * calibration. While czyKalibracja is set, each one advances a four-stage machine: idle pressure
 * average, PWM range, two-point pump response, then repeated correction while driving. These
 * stages write derived values into konfiguracja and send it back. Firmware upload needs the
 * bootloader flag and an answered HWINFO for page geometry, and the FLASH answers drive its
 * progress.
 */
using EmulatorCisnieniaPaliwa.JALROVIK;
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Threading;

namespace EmulatorCisnieniaPaliwa.JALROVIK
{
    /// <summary>
    /// Every command leaves through the Komunikacja passed to the constructor. Answers are reported
    /// back to that object by setting its flags (czyOdebrany, bootloader, flash, czyFlashDotarl).
    /// </summary>
    public class EmulatorCisnieniaPaliwa
    {
        private Komunikacja komunikacja;
        private FunkcjeWspolne funkcjeWspolne;
        public StrukturyDanych parametry;
        private ParametryWartosci parametryWartosci;
        /// <summary>
        /// Raw device configuration, as last decoded from a KONFIG answer. Calibration edits its
        /// fields in place, and UstawNowaKonfiguracje serializes the whole struct, so each write
        /// sends every field, whether changed or not.
        /// </summary>
        public StrukturyDanych.EmulatoraCisnieniaPaliwa_Konfiguracja konfiguracja;
        public StrukturyDanych.__InformacjeSoftwareRamka infoOSoftware;
        /// <summary>
        /// Filled by the HWINFO answer. wgrywanieFirmware reads page size and page count from here,
        /// so HWINFO has to be answered before an upload for its size check to use current values.
        /// </summary>
        public StrukturyDanych.__InformacjeBootloaderRamka infoOHardware;
        /// <summary>
        /// Latest decoded status frame. The calibration steps read cisListwy, pwmWej, rpm, map, wtr
        /// and dMapWtr from this field rather than from a parameter, so they run only right after
        /// AktualizujParametryBiezace has refreshed it.
        /// </summary>
        public StrukturyDanych.__EmulatoraCisnieniaPaliwa_ParametryBiezaceRamka parametryBiezaceRamka;

        private bool czyInfoOHardware;
        private bool czyInfoOSoftware;
        /// <summary>
        /// Page count of the current upload. It is also the base of the progress percentage
        /// computed in PotwierdzenieWgraniaStrony.
        /// </summary>
        public int iloscPaczek;

        /// <summary>
        /// While true, every status answer runs one calibration step. RozpocznijKalibracje sets it
        /// and ZakonczKalibracje clears it.
        /// </summary>
        public bool czyKalibracja;
        /// <summary>
        /// Percentage of the current stage, from 0 to 100. It is truncated to int whenever it is
        /// passed to PostepKalibracji.
        /// </summary>
        private double postepEtapuKalibracji;
        /// <summary>
        /// Current stage stored as an int of ETAPY_KALIBRACJI. RozpocznijKalibracje keeps ETAP4 and
        /// resets every other stage to ETAP1.
        /// </summary>
        public int etapKalibracji;

        /// <summary>
        /// Stage 1 length, counted in status frames rather than in time. Its real duration
        /// therefore follows the polling interval.
        /// </summary>
        private static int CZAS_POMIARU_NA_WOLNYCH_OBROTACH = 200;
        /// <summary>
        /// Running sum and sample count for the stage 1 average. Stages 2 and 3 reuse iloscPomiarow
        /// as their frame counter.
        /// </summary>
        private int sumaCisnien = 0;
        private int iloscPomiarow = 0;
        /// <summary>
        /// Calibration results: idle pressure, PWM range, and the pressures measured at both ends
        /// of that range. It also holds the frame counter used by stage 4.
        /// </summary>
        private StrukturyDanych.KalibracjaPompy kalibracjaPompy;

        /// <summary>
        /// Stage 2 length, in status frames.
        /// </summary>
        private static int CZAS_POMIARU_PRZEGAZOWANIE_AUTA = 400;
        /// <summary>
        /// Length of each stage 3 measurement window, one at pwmMin and one at pwmMax. Only the
        /// second half of each window is averaged.
        /// </summary>
        private static int CZAS_KALIBRACJI_POMPY_PWM_MAX_MIN = 80;
        /// <summary>
        /// Frames between the end of the pwmMin window and the command that starts the pwmMax
        /// window.
        /// </summary>
        private static int CZAS_POMIEDZY_PWM_MAX_MIN = 150;
        /// <summary>
        /// Smallest allowed span between pwmMin and pwmMax. It keeps the divisor in
        /// UstawienieDynamikiPompy at 250 or more.
        /// </summary>
        private static ushort DELTA_MIN = 250;

        /// <summary>
        /// PWM_MIN and PWM_MAX bound the measured range in DopasowanieMinMax.
        /// </summary>
        private static ushort PWM_MIN = 250;
        /// <summary>
        /// Samples in the stage 3 window now being averaged. It is reset between the two windows so
        /// each average divides by its own count.
        /// </summary>
        private int pomiaryOdPolowy = 0;
        private double sumaCisnieniePwmMin = 0;
        private double sumaCisnieniePwmMax = 0;
        private static ushort PWM_MAX = 750;


        /// <summary>
        /// delegat udostępniający obsłudze informację o odebraniu nowej konfiguracji
        /// </summary>
        public delegate void OdbiorKonfiguracjiDelegat();
        /// <summary>
        /// Raised after a non-empty KONFIG answer has been decoded into konfiguracja.
        /// </summary>
        public event OdbiorKonfiguracjiDelegat OdbiorKonfiguracji;

        /// <summary>
        /// delegat udostępniający obsłudze informację o odebraniu nowych wartości parametrów bieżących
        /// </summary>
        public delegate void OdbiorParametrowBiezacychDelegat(StrukturyDanych.__EmulatoraCisnieniaPaliwa_ParametryBiezaceRamka parametryBiezace);
        /// <summary>
        /// Raised for each status answer, before any calibration step runs or the valve check is
        /// made.
        /// </summary>
        public event OdbiorParametrowBiezacychDelegat OdbiorParametrowBiezacych;

        /// <summary>
        /// delegat udostępniający obsłudze informację o odebraniu informacji o oprogramowaniu
        /// </summary>
        public delegate void OdbiorInformacjiOSoftwareDelegat(StrukturyDanych.BiezaceEmuCisPaliwa infoOSoftware);
        public event OdbiorInformacjiOSoftwareDelegat OdbiorInformacjiOSoftware;

        /// <summary>
        /// Receives the stage and its percentage truncated to int. ZakonczKalibracje raises it with
        /// ETAP0.
        /// </summary>
        public delegate void PostepKalibracjiDelegat(ETAPY_KALIBRACJI etapKalibracji, int postepEtapu);
        public event PostepKalibracjiDelegat PostepKalibracji;

        /// <summary>
        /// Raised with true when a status frame shows the valve on during calibration, right after
        /// calibration has been ended.
        /// </summary>
        public delegate void ZalaczenieZaworuDelegat(bool czyZalaczony);
        public event ZalaczenieZaworuDelegat ZalaczenieZaworu;

        /// <summary>
        /// Carries the percentage flashcount / (iloscPaczek + 2) * 100 after each FLASH answer.
        /// </summary>
        public delegate void PotwierdzenieRamkiFlashDelegat(double postepWgrywaniaFirmware);
        public event PotwierdzenieRamkiFlashDelegat PotwierdzenieRamkiFlash;

        /// <summary>
        /// Makes the first CiaglePytanieOBiezaceStart also run the startup queries. After that
        /// first call it is false.
        /// </summary>
        public bool czySwiezoPolaczony = true;
        /// <summary>
        /// Counts FLASH answers. It is only incremented in the code shown.
        /// </summary>
        public int flashcount = 0;
        /// <summary>
        /// Set when stage 4 first runs. It makes ZakonczKalibracje send the closing
        /// pressure-calibration command and re-enable emulation.
        /// </summary>
        private bool czyAutokalibracja = false;

        /// <summary>
        /// Creates the helper objects and zeroes the stage 4 frame counter. Nothing is sent until
        /// one of the public methods is called.
        /// </summary>
        public EmulatorCisnieniaPaliwa(Komunikacja komunikacja)
        {
            this.komunikacja = komunikacja;
            this.parametry = new StrukturyDanych();
            this.funkcjeWspolne = new FunkcjeWspolne();
            this.parametryWartosci = new ParametryWartosci();
            this.kalibracjaPompy.autokalibIndex = 0; 

        }

        /// <summary>
        /// Queries configuration, hardware info and software info, in that order, once per
        /// connection. The three answers fill konfiguracja, infoOHardware and infoOSoftware through
        /// OdczytajDane.
        /// </summary>
        private void sekwencjaStartowa()
        {
            komunikacja.czyPierwszy = true;
            PytanieOKonfiguracje();
            PytanieOUrzadzenie();
            PytanieOSoftware();
        }

        /// <summary>
        /// Pytanie emulatora o informacje o software
        /// </summary>
        public void PytanieOSoftware()
        {
            // The answer is decoded into infoOSoftware by AktualizujInformacjeOSoftware.
            komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_SWINFO);
        }

        /// <summary>
        /// Pytanie emulatora o parametry bieżące.
        /// </summary>
        public void PytanieOBiezace()
        {
            // Each answer goes to AktualizujParametryBiezace, which also advances any running
            // calibration.
            komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_STATUS);
        }

        /// <summary>
        /// Przetestowanie toru UART
        /// </summary>
        public void TestLoop()
        {
            // The answer only raises komunikacja.czyOdebrany.
            komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_TEST);
        }

        /// <summary>
        /// Pytanie emulatora o informacje o urządzeniu.
        /// </summary>
        public void PytanieOUrzadzenie()
        {
            // The answer refreshes infoOHardware, which holds the page geometry an upload needs.
            komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_HWINFO);

        }

        /// <summary>
        /// Pytanie emulatora o ustawienia.
        /// </summary>
        public void PytanieOKonfiguracje()
        {
            // Sent without a payload this is a read. UstawNowaKonfiguracje sends the same command
            // with a payload as a write.
            komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_KONFIG);

        }

        /// <summary>
        /// Przełącza emulator w tryb ustawień domyślnych.
        /// </summary>
        public void UstawieniaDomyslne()
        {
            // The answer is only acknowledged. The stored konfiguracja stays as it was until the
            // next KONFIG read.
            komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_FABR);
        }

        /// <summary>
        /// Wysyła rozkaz przejścia w bootloader
        /// </summary>
        public void PrzejdzWBootloader()
        {
            // The answer sets komunikacja.bootloader. That flag gates both PrzejdzWProgram and the
            // page upload in wgrywanieFirmware.
            komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_BOOT);
        }

        /// <summary>
        /// Wysyła rozkaz przejścia w program główny
        /// </summary>
        public void PrzejdzWProgram()
        {
            // RESET is sent only in bootloader mode. In normal mode the call returns without
            // sending anything.
            if (!komunikacja.bootloader) return;
            komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_RESET);
        }

        public void WgrywanieFirmware()
        {
            // This FLASH command carries no payload and opens the upload. The pages follow through
            // WgrajPaczkeFirmware.
            komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_FLASH);
        }

        /// <summary>
        /// Cykliczne wysyłanie rozkazu pytania o Parametry bieżące.
        /// </summary>
        public void CiaglePytanieOBiezaceStart(int odstepCzasu = 45)
        {
            // Periodic STATUS polling starts before the startup queries are sent. The interval is
            // passed on unchanged to Komunikacja.
            komunikacja.CiagleWysylanieRozkazuStart(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_STATUS, odstepCzasu);
            if (czySwiezoPolaczony == true)
            {
                sekwencjaStartowa();
                czySwiezoPolaczony = false;
            }
        }

        public void CiaglePytanieOBiezaceStop()
        {
            komunikacja.CiagleWysylanieRozkazuStop();

        }

        /// <summary>
        /// Ustawia nową konfigurację w zależności od konfiguracji w strukturze emulator.parametrKonfiguracja.
        /// </summary>
        public void UstawNowaKonfiguracje()
        {
            // Serializes the whole configuration struct and sends it as a KONFIG write. The write
            // is not read back here, and callers follow it with PytanieOKonfiguracje when they
            // need the device's view.
            byte[] nowaKonfiguracja = konfiguracja.ToBytes();
            byte[] freeWord = new byte[2];
            freeWord[0] = 0;
            freeWord[1] = 0;

            // A two-byte zero word is passed ahead of the serialized configuration. The combined
            // array becomes the command payload.
            byte[] nowaKonfiguracjaWzorcem = funkcjeWspolne.polaczoneRamki(freeWord, nowaKonfiguracja);
            komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_KONFIG, nowaKonfiguracjaWzorcem);

        }

        public void WgrajPaczkeFirmware(byte[] dane, int dlugosc = 256)
        {

            // Sends one page as the payload of a FLASH command. wgrywanieFirmware pads every page,
            // including the last, to full page size before calling this.
            komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_FLASH, dane);
        }

        /// <summary>
        /// Odczytanie danych w zależności od polecenia przypisanego w ramce.
        /// </summary>
        /// <param name="ramka">Drugi element ramki zawiera informację o poleceniu na podstawie, którego podejmowana jest reakcja.</param>
        public void OdczytajDane(byte[] ramka)
        {
            // The byte at the command position picks the handler. A value with no matching case
            // falls to the default branch and is ignored.
            ROZKAZ rozkaz = (ROZKAZ)ramka[(int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_ROZKAZ];
            // The frame carries 10 bytes outside the payload, so a 30-byte frame gives a 20-byte
            // payload copied from the data position. A frame shorter than 10 bytes gives a
            // negative length and throws.
            byte[] dane = new byte[ramka.Length - 10];
            Buffer.BlockCopy(ramka, (int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_DANE, dane, 0, dane.Length);

            // RESET, BOOT and FLASH handlers get the whole frame, and all other handlers get only
            // the payload.
            switch (rozkaz)
            {
                case ROZKAZ.KOM_RAMKA_ROZKAZ_RESET:
                    WejscieWProgram(ramka);
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_BOOT:
                    WejscieWBootloader(ramka);
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_FLASH:
                    PotwierdzenieWgraniaStrony(ramka);
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_FABR:
                    PrzywroconoUstawieniaFabryczne(dane);
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_HWINFO:
                    AktualizujInformacjeOHardware(dane);
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_SWINFO:
                    AktualizujInformacjeOSoftware(dane);
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_STATUS:
                    AktualizujParametryBiezace(dane);
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_KONFIG:
                    AktualizujUstawienia(dane);
                    break;
                // The two calibration commands and TEST carry no data the class uses. Their
                // answers only raise the acknowledgement flag.
                case ROZKAZ.KOM_RAMKA_ROZKAZ_KALIBRACJA_CISNIENIA:
                    komunikacja.czyOdebrany = true;
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_KALIBRACJA_POMPY:
                    komunikacja.czyOdebrany = true;
                    break;
                // BAUD and EMULACJA answers are dropped without setting any flag.
                case ROZKAZ.KOM_RAMKA_ROZKAZ_BAUD:
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_TEST:
                    komunikacja.czyOdebrany = true;
                    break;
                case ROZKAZ.KOM_RAMKA_ROZKAZ_EMULACJA:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Funkcja odczytuje i odpowiednio reaguje na potwierdzanie wgrania jednej strony pamięci programu
        /// </summary>
        public void PotwierdzenieWgraniaStrony(byte[] dane)
        {
            // Each FLASH answer counts, including the answer to the data-less opening command.
            flashcount++;

            // Example with iloscPaczek = 4: the base is 6, so the third answer reports 3 / 6 * 100
            // = 50.
            double postepWgranaFirmware = ((double)flashcount / (iloscPaczek + 2)) * 100;

            // With no window subscribed, for example after the info window closed during an
            // upload, the progress goes nowhere.
            PotwierdzenieRamkiFlash?.Invoke(postepWgranaFirmware);
            // Both flags are set on Komunikacja for every FLASH answer. wgrywanieFirmware sets the
            // same pair after sending the final RESET.
            komunikacja.czyFlashDotarl = true;

            komunikacja.flash = true;
        }

        /// <summary>
        /// Odczytuje i reaguje na przejscie w bootloader.
        /// </summary>
        private void WejscieWBootloader(byte[] dane)
        {

            // From here on PrzejdzWProgram may send RESET, and wgrywanieFirmware uploads pages
            // instead of returning.
            komunikacja.czyOdebrany = true;
            komunikacja.bootloader = true;
        }

        private void PrzywroconoUstawieniaFabryczne(byte[] dane)
        {
            // The factory-reset answer is only acknowledged. A configuration read is needed to see
            // the restored values.
            komunikacja.czyOdebrany = true;
        }

        /// <summary>
        /// Odruch idalny programu jeżeli został zrestartowany lub został wgrany nowy.
        /// </summary>
        private void WejscieWProgram(byte[] dane)
        {
            // A RESET answer is acted on only while the bootloader flag is set. In normal mode it
            // is ignored entirely, without even an acknowledgement.
            if (komunikacja.bootloader)
            {
                komunikacja.bootloader = false;
                komunikacja.czyOdebrany = true;

                // The answered RESET leaves the queue before HWINFO is asked for.
                komunikacja.czyscKolejkeRozkazow();
                PytanieOUrzadzenie();

            }

        }

        /// <summary>
        /// Odczytuje i aktualizuje informację o Hardware.
        /// </summary>
        private void AktualizujInformacjeOHardware(byte[] dane)
        {
            // The payload is mapped onto the bootloader info struct by FunkcjeWspolne. Its page
            // size and page count fields drive the firmware upload.
            infoOHardware = funkcjeWspolne.ZTablicyDanychDoStruktury<StrukturyDanych.__InformacjeBootloaderRamka>(dane);
            komunikacja.czyOdebrany = true;

        }

        /// <summary>
        /// Odczytuje i aktualizuje informację o Software.
        /// </summary>
        private void AktualizujInformacjeOSoftware(byte[] dane)
        {
            // Stored for the window to read. No event is raised for it in the code shown.
            infoOSoftware = funkcjeWspolne.ZTablicyDanychDoStruktury<StrukturyDanych.__InformacjeSoftwareRamka>(dane);
            komunikacja.czyOdebrany = true;

        }

        /// <summary>
        /// Odczytuje i aktualizuje informację o parametrach konfiguracji emulatora.
        /// </summary>
        private void AktualizujUstawienia(byte[] dane)
        {
            komunikacja.czyOdebrany = true;
            // An empty KONFIG payload only acknowledges the answer. konfiguracja and the
            // OdbiorKonfiguracji event are left untouched.
            if (dane.Length == 0)
            {
                return;
            }

            // Overwrites konfiguracja completely. Edits made during calibration are therefore
            // replaced by the device's own view on every non-empty answer.
            konfiguracja = funkcjeWspolne.ZTablicyDanychDoStruktury<StrukturyDanych.EmulatoraCisnieniaPaliwa_Konfiguracja>(dane);
            OdbiorKonfiguracji();
        }

        /// <summary>
        /// Odczytuje i aktualizuje informację o parametrach bieżących.
        /// </summary>
        private void AktualizujParametryBiezace(byte[] dane)
        {
            // Decoded first so that the event handlers and the calibration step below both see the
            // same frame.
            parametryBiezaceRamka = funkcjeWspolne.ZTablicyDanychDoStruktury<StrukturyDanych.__EmulatoraCisnieniaPaliwa_ParametryBiezaceRamka>(dane);
            OdbiorParametrowBiezacych(parametryBiezaceRamka);
            // Calibration is possible only on petrol, so the valve switching on (LPG) aborts it.
            if (czyKalibracja && parametryBiezaceRamka.zawor == 1)
            {
                ZakonczKalibracje();
                // ZakonczKalibracje has already reported ETAP0 and cleared czyKalibracja when this
                // event fires.
                ZalaczenieZaworu(true);
            }
            else if (czyKalibracja) Kalibracja();
        }


        /// <summary>
        /// Wylicza wartości dla użytkownika z  __EmulatoraCisnieniaPaliwa_ParametryBiezacej.
        /// </summary>
        private StrukturyDanych.BiezaceEmuCisPaliwa PrzeliczParametryBiezaceDlaUzytkownika(StrukturyDanych.__EmulatoraCisnieniaPaliwa_ParametryBiezaceRamka ramka)
        {
            StrukturyDanych.BiezaceEmuCisPaliwa biezace;

            // Raw fields are multiplied by their multipliers from parametryWartosci. Fields
            // assigned through an int cast have any fraction truncated toward zero, while pwm,
            // pressure, wtr and map keep it.
            biezace.pwmWejsciowy = ramka.pwmWej * parametryWartosci.BiezaceEmuCisPaliwa.pwmWejsciowy.mnoznik;
            biezace.pwmWyjsciowy = ramka.pwmWyj * parametryWartosci.BiezaceEmuCisPaliwa.pwmWyjsciowy.mnoznik;
            biezace.cisnienieListwy = ramka.cisListwy * parametryWartosci.BiezaceEmuCisPaliwa.cisnienieListwy.mnoznik;
            biezace.cisnienieEmulowane = ramka.cisEmul * parametryWartosci.BiezaceEmuCisPaliwa.cisnienieEmulowane.mnoznik;
            biezace.wtr = ramka.wtr * parametryWartosci.BiezaceEmuCisPaliwa.wtr.mnoznik;
            biezace.map = ramka.map * parametryWartosci.BiezaceEmuCisPaliwa.map.mnoznik;
            biezace.rpm = (int)(ramka.rpm * parametryWartosci.BiezaceEmuCisPaliwa.rpm.mnoznik);
            biezace.dMapdWtr = (int)(ramka.dMapWtr * parametryWartosci.BiezaceEmuCisPaliwa.dMapdWtr.mnoznik);
            biezace.zawor = (int)(ramka.zawor * parametryWartosci.BiezaceEmuCisPaliwa.zawor.mnoznik);
            biezace.pompa = (int)(ramka.pompa * parametryWartosci.BiezaceEmuCisPaliwa.pompa.mnoznik);
            biezace.emulacja = (int)(ramka.emulacja * parametryWartosci.BiezaceEmuCisPaliwa.emulacja.mnoznik);
            biezace.emulacjaWymuszona = (int)(ramka.emulacjaWymuszona * parametryWartosci.BiezaceEmuCisPaliwa.emulacjaWymuszona.mnoznik);
            biezace.kalibracjaPompy = (int)(ramka.kalibracjaPompy * parametryWartosci.BiezaceEmuCisPaliwa.kalibracjaPompy.mnoznik);
            biezace.kalibracjaCisnienia = (int)(ramka.kalibracja * parametryWartosci.BiezaceEmuCisPaliwa.kalibracjaCisnienia.mnoznik);
            biezace.loopTest = (int)(ramka.test * parametryWartosci.BiezaceEmuCisPaliwa.loopTest.mnoznik);

            return biezace;
        }

        /// <summary>
        /// Wylicza wartości dla użytkownika z  EmulatoraCisnieniaPaliwa_Konfiguracji.
        /// </summary>
        private StrukturyDanych.UstawieniaEmuCisPaliwa PrzeliczUstawieniaDlaUzytkownika(StrukturyDanych.EmulatoraCisnieniaPaliwa_Konfiguracja ramka)
        {
            // Same raw-to-user scaling for configuration fields. cisnienieZadane is rounded to two
            // decimals, and the remaining int fields are truncated.
            StrukturyDanych.UstawieniaEmuCisPaliwa ustawienia;
            ustawienia.emulatorWlaczony = (int)(ramka.emuZal * parametryWartosci.UstawieniaEmuCisPaliwa.emulatorWlaczony.mnoznik);
            ustawienia.trybMoc = (int)(ramka.trybMoc * parametryWartosci.UstawieniaEmuCisPaliwa.trybMoc.mnoznik);
            ustawienia.negacjaPWM = (int)(ramka.negacjaPwm * parametryWartosci.UstawieniaEmuCisPaliwa.negacjaPWM.mnoznik);
            ustawienia.emulacjaObciazenia = (int)(ramka.emuObciaz * parametryWartosci.UstawieniaEmuCisPaliwa.emulacjaObciazenia.mnoznik);
            ustawienia.dzielnikRPM = (int)(ramka.dzielnikRpm * parametryWartosci.UstawieniaEmuCisPaliwa.dzielnikRPM.mnoznik);
            ustawienia.progRPM = (double)(ramka.progRpm * parametryWartosci.UstawieniaEmuCisPaliwa.progRPM.mnoznik);
            ustawienia.zrodlaSygnalow = (int)(ramka.zrodla * parametryWartosci.UstawieniaEmuCisPaliwa.zrodlaSygnalow.mnoznik);
            ustawienia.mnoznikPompy = (int)(ramka.mPompy * parametryWartosci.UstawieniaEmuCisPaliwa.mnoznikPompy.mnoznik);
            ustawienia.offsetPompy = (int)(ramka.offsetPompy * parametryWartosci.UstawieniaEmuCisPaliwa.offsetPompy.mnoznik);
            ustawienia.map = (int)(ramka.mMap * parametryWartosci.UstawieniaEmuCisPaliwa.map.mnoznik);
            ustawienia.wtr = (int)(ramka.mWtr * parametryWartosci.UstawieniaEmuCisPaliwa.wtr.mnoznik);
            ustawienia.rpm = (int)(ramka.mRpm * parametryWartosci.UstawieniaEmuCisPaliwa.rpm.mnoznik);
            ustawienia.rpmMap = (int)(ramka.mRpmMap * parametryWartosci.UstawieniaEmuCisPaliwa.rpmMap.mnoznik);
            ustawienia.rpmWtr = (int)(ramka.mRpmWtr * parametryWartosci.UstawieniaEmuCisPaliwa.rpmWtr.mnoznik);
            ustawienia.dMapDwtr = (int)(ramka.mdMapdWtr * parametryWartosci.UstawieniaEmuCisPaliwa.dMapDwtr.mnoznik);
            ustawienia.pominCutOff = (int)(ramka.pominCutOff * parametryWartosci.UstawieniaEmuCisPaliwa.pominCutOff.mnoznik);
            // Math.Round to two decimals uses the default midpoint rounding of Math.Round(double,
            // int).
            ustawienia.cisnienieZadane = Math.Round(ramka.cisnienieZadane * parametryWartosci.UstawieniaEmuCisPaliwa.cisnienieZadane.mnoznik, 2);
            ustawienia.odswiezaniePWM = (int)(ramka.odswiezaniePwm * parametryWartosci.UstawieniaEmuCisPaliwa.odswiezaniePWM.mnoznik);
            ustawienia.czuloscPompy = (int)(ramka.czuloscPompy * parametryWartosci.UstawieniaEmuCisPaliwa.czuloscPompy.mnoznik);
            ustawienia.pwmWyjsciowe = ramka.stalePwm * parametryWartosci.UstawieniaEmuCisPaliwa.czuloscPompy.mnoznik;
            ustawienia.pwmMax = ramka.pwmMax * parametryWartosci.UstawieniaEmuCisPaliwa.pwmMax.mnoznik;
            ustawienia.pwmMin = ramka.pwmMin * parametryWartosci.UstawieniaEmuCisPaliwa.pwmMin.mnoznik;
            ustawienia.zwlokaWylaczenia = ramka.zwlokaWylaczenie * parametryWartosci.UstawieniaEmuCisPaliwa.zwlokaWylaczenia.mnoznik;
            return ustawienia;
        }

        /// <summary>
        /// Wylicza wartości dla emulatora z  EmulatoraCisnieniaPaliwa_Konfiguracji.
        /// </summary>
        private StrukturyDanych.EmulatoraCisnieniaPaliwa_Konfiguracja PrzeliczUstawieniaDlaEmulatora(StrukturyDanych.UstawieniaEmuCisPaliwa ramka)
        {
            // Inverse of the user scaling: each user value is divided by its multiplier and cast
            // to the device's byte or ushort field. The cast drops any fraction.
            StrukturyDanych.EmulatoraCisnieniaPaliwa_Konfiguracja ustawienia;

            ustawienia.emuZal = (byte)(ramka.emulatorWlaczony / parametryWartosci.UstawieniaEmuCisPaliwa.emulatorWlaczony.mnoznik);
            ustawienia.trybMoc = (byte)(ramka.trybMoc / parametryWartosci.UstawieniaEmuCisPaliwa.trybMoc.mnoznik);
            ustawienia.negacjaPwm = (byte)(ramka.negacjaPWM / parametryWartosci.UstawieniaEmuCisPaliwa.negacjaPWM.mnoznik);
            ustawienia.emuObciaz = (byte)(ramka.emulacjaObciazenia / parametryWartosci.UstawieniaEmuCisPaliwa.emulacjaObciazenia.mnoznik);
            ustawienia.dzielnikRpm = (byte)(ramka.dzielnikRPM / parametryWartosci.UstawieniaEmuCisPaliwa.dzielnikRPM.mnoznik);
            ustawienia.progRpm = (byte)(ramka.progRPM / parametryWartosci.UstawieniaEmuCisPaliwa.progRPM.mnoznik);
            ustawienia.zrodla = (byte)(ramka.zrodlaSygnalow / parametryWartosci.UstawieniaEmuCisPaliwa.zrodlaSygnalow.mnoznik);
            ustawienia.mPompy = (byte)(ramka.mnoznikPompy / parametryWartosci.UstawieniaEmuCisPaliwa.mnoznikPompy.mnoznik);
            ustawienia.offsetPompy = (ushort)(ramka.offsetPompy / parametryWartosci.UstawieniaEmuCisPaliwa.offsetPompy.mnoznik);
            ustawienia.mMap = (byte)(ramka.map / parametryWartosci.UstawieniaEmuCisPaliwa.map.mnoznik);
            ustawienia.mWtr = (byte)(ramka.wtr / parametryWartosci.UstawieniaEmuCisPaliwa.wtr.mnoznik);
            ustawienia.mRpm = (byte)(ramka.rpm / parametryWartosci.UstawieniaEmuCisPaliwa.rpm.mnoznik);
            ustawienia.mRpmMap = (byte)(ramka.rpmMap / parametryWartosci.UstawieniaEmuCisPaliwa.rpmMap.mnoznik);
            ustawienia.mRpmWtr = (byte)(ramka.rpmWtr / parametryWartosci.UstawieniaEmuCisPaliwa.rpmWtr.mnoznik);
            ustawienia.mdMapdWtr = (byte)(ramka.dMapDwtr / parametryWartosci.UstawieniaEmuCisPaliwa.dMapDwtr.mnoznik);
            ustawienia.pominCutOff = (byte)(ramka.pominCutOff / parametryWartosci.UstawieniaEmuCisPaliwa.pominCutOff.mnoznik);
            ustawienia.cisnienieZadane = (ushort)(ramka.cisnienieZadane / parametryWartosci.UstawieniaEmuCisPaliwa.cisnienieZadane.mnoznik);
            ustawienia.odswiezaniePwm = (byte)(ramka.odswiezaniePWM / parametryWartosci.UstawieniaEmuCisPaliwa.odswiezaniePWM.mnoznik);
            ustawienia.czuloscPompy = (byte)(ramka.czuloscPompy / parametryWartosci.UstawieniaEmuCisPaliwa.czuloscPompy.mnoznik);
            ustawienia.stalePwm = (ushort)(ramka.pwmWyjsciowe / parametryWartosci.UstawieniaEmuCisPaliwa.czuloscPompy.mnoznik);
            ustawienia.pwmMax = (ushort)(ramka.pwmMax / parametryWartosci.UstawieniaEmuCisPaliwa.pwmMax.mnoznik);
            ustawienia.pwmMin = (ushort)(ramka.pwmMin / parametryWartosci.UstawieniaEmuCisPaliwa.pwmMin.mnoznik);
            ustawienia.zwlokaWylaczenie = (byte)(ramka.zwlokaWylaczenia / parametryWartosci.UstawieniaEmuCisPaliwa.zwlokaWylaczenia.mnoznik);

            return ustawienia;
        }

        /// <summary>
        /// Rozpoczyna kalibrację zaworu ciśnienia paliwa
        /// </summary>
        public void RozpocznijKalibracje()
        {
            // Clears every accumulator and the stored PWM range before the stage is chosen, so a
            // restart never mixes in samples from an earlier run.
            iloscPomiarow = 0;
            this.kalibracjaPompy.srednieCisnienieWolneObroty = 0;
            this.sumaCisnien = 0;
            postepEtapuKalibracji = 0;
            this.kalibracjaPompy.pwmMax = 0;
            this.kalibracjaPompy.pwmMin = 0;
            // Captured before raising the event, because a handler can end the calibration and
            // change etapKalibracji during the call.
            bool czyJazda = etapKalibracji == (int)ETAPY_KALIBRACJI.ETAP4;
            PostepKalibracji((ETAPY_KALIBRACJI)etapKalibracji, (int)postepEtapuKalibracji);
            // Cancel in the driving-stage prompt that this raises has already ended the calibration.
            if (czyJazda && etapKalibracji != (int)ETAPY_KALIBRACJI.ETAP4)
            {
                return;
            }
            // Any stage other than ETAP4 restarts from the idle average. ETAP4 resumes the driving
            // stage and keeps the pump values already in konfiguracja.
            if (etapKalibracji != (int)ETAPY_KALIBRACJI.ETAP4)
            {
                etapKalibracji = (int)ETAPY_KALIBRACJI.ETAP1;
            }
            // Set last, after counters and stage are prepared. The next status answer then runs
            // the first step.
            czyKalibracja = true;
        }

        /// <summary>
        /// Zakończenie procesu kalibracji
        /// </summary>
        public void ZakonczKalibracje()
        {
            // Clears the same accumulators as RozpocznijKalibracje, so a later start never begins
            // with leftover sums or PWM limits.
            iloscPomiarow = 0;
            this.kalibracjaPompy.srednieCisnienieWolneObroty = 0;
            this.sumaCisnien = 0;
            postepEtapuKalibracji = 0;
            this.kalibracjaPompy.pwmMax = 0;
            this.kalibracjaPompy.pwmMin = 0;
            if (czyAutokalibracja)
            {
                // Only a run that reached stage 4 sends the data-less pressure-calibration
                // command. The same command opened stage 4.
                komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_KALIBRACJA_CISNIENIA);
            }
            if (czyAutokalibracja)
            {
                // Emulation is switched on, the full configuration is written, and it is read
                // back.
                konfiguracja.emuZal = 1;
                UstawNowaKonfiguracje();
                PytanieOKonfiguracje();
            }
            czyAutokalibracja = false;
            // PostepKalibracji is raised before etapKalibracji and czyKalibracja change. A handler
            // therefore still sees the old stage number and calibration flag.
            PostepKalibracji(ETAPY_KALIBRACJI.ETAP0, (int)postepEtapuKalibracji);
            etapKalibracji = (int)ETAPY_KALIBRACJI.ETAP0;
            czyKalibracja = false;
        }

        /// <summary>
        /// Logika kalibracja
        /// </summary>
        private void Kalibracja()
        {
            // One step per status frame. ETAP0, or any other value, matches no case and does
            // nothing.
            ETAPY_KALIBRACJI etap = (ETAPY_KALIBRACJI)etapKalibracji;
           
            switch (etap)
            {
                case ETAPY_KALIBRACJI.ETAP1:
                    {
                        LiczenieSredniegoCisnieniaPaliwa();
                        break;
                    }
                case ETAPY_KALIBRACJI.ETAP2:
                    {
                        ZnalezienieMinMaxPWM();
                        break;
                    }
                case ETAPY_KALIBRACJI.ETAP3:
                    {
                        KalibracjaPompyMinMaxCisnienie();
                        break;
                    }
                case ETAPY_KALIBRACJI.ETAP4:
                    Autokalibracja();
                    break;
            }

        }

        /// <summary>
        /// Rozkaz na zmierzenie średniego ciśnienia
        /// </summary>
        private void LiczenieSredniegoCisnieniaPaliwa()
        {
            // Accumulates rail pressure from the latest status frame.
            sumaCisnien += parametryBiezaceRamka.cisListwy;
            iloscPomiarow++;
            // Integer division truncates. Readings 301 and 302 give 603 / 2 = 301.
            kalibracjaPompy.srednieCisnienieWolneObroty = (ushort)(sumaCisnien / iloscPomiarow);
            // After 50 of 200 frames the stage reports 25 percent.
            postepEtapuKalibracji = ((double)iloscPomiarow / CZAS_POMIARU_NA_WOLNYCH_OBROTACH) * 100;
            PostepKalibracji((ETAPY_KALIBRACJI)etapKalibracji, (int)postepEtapuKalibracji);
            // On the 200th frame the stage moves to ETAP2 with the counter reset, so stage 2
            // counts its own frames from zero.
            if (iloscPomiarow >= CZAS_POMIARU_NA_WOLNYCH_OBROTACH)
            {
                etapKalibracji = (int)ETAPY_KALIBRACJI.ETAP2;
                postepEtapuKalibracji = 0;
                iloscPomiarow = 0;
            }
        }

        /// <summary>
        /// Rozkaz na wyszukanie najmniejszego i największego PWM zmierzonego podczas pomiaru
        /// </summary>
        private void ZnalezienieMinMaxPWM()
        {

            // Zero means the value is not yet set, so the first frame seeds both limits. A reading
            // of 0 stored as the minimum is replaced by the next frame's reading.
            if (kalibracjaPompy.pwmMin == 0)
            {
                kalibracjaPompy.pwmMin = parametryBiezaceRamka.pwmWej;
            }
            if (kalibracjaPompy.pwmMax == 0)
            {
                kalibracjaPompy.pwmMax = parametryBiezaceRamka.pwmWej;
            }
            // Tracks the widest input PWM seen over the stage.
            if (kalibracjaPompy.pwmMax < parametryBiezaceRamka.pwmWej)
            {
                kalibracjaPompy.pwmMax = parametryBiezaceRamka.pwmWej;
            }
            if (kalibracjaPompy.pwmMin > parametryBiezaceRamka.pwmWej)
            {
                kalibracjaPompy.pwmMin = parametryBiezaceRamka.pwmWej;
            }

            iloscPomiarow++;
            // After 100 of 400 frames the stage reports 25 percent.
            postepEtapuKalibracji = ((double)iloscPomiarow / CZAS_POMIARU_PRZEGAZOWANIE_AUTA) * 100;
            PostepKalibracji((ETAPY_KALIBRACJI)etapKalibracji, (int)postepEtapuKalibracji);
            // On the 400th frame the range is clamped and widened before stage 3 uses it, and the
            // counter restarts at zero for stage 3.
            if (iloscPomiarow == CZAS_POMIARU_PRZEGAZOWANIE_AUTA)
            {
                DopasowanieMinMax();

                etapKalibracji = (int)ETAPY_KALIBRACJI.ETAP3;
                postepEtapuKalibracji = 0;
                iloscPomiarow = 0;
            }

        }

        /// <summary>
        /// Dopasowanie min i max pwm podczas kalibracji
        /// </summary>
        private void DopasowanieMinMax()
        {

            // After these clamps pwmMin lies inside 250..750 and pwmMax is at most 750.
            if (kalibracjaPompy.pwmMin < PWM_MIN)
            {
                kalibracjaPompy.pwmMin = PWM_MIN;
            }

            if (kalibracjaPompy.pwmMin > PWM_MAX)
            {
                kalibracjaPompy.pwmMin = PWM_MAX;
            }

            if (kalibracjaPompy.pwmMax > PWM_MAX)
            {
                kalibracjaPompy.pwmMax = PWM_MAX;
            }

            // When the whole range was below PWM_MIN, max is raised to min. The widening below
            // then moves max up, for example from 250/250 to 250/500.
            if (kalibracjaPompy.pwmMax < kalibracjaPompy.pwmMin)
            {
                kalibracjaPompy.pwmMax = kalibracjaPompy.pwmMin;
            }

            ushort roznica = (ushort)(kalibracjaPompy.pwmMax - kalibracjaPompy.pwmMin);
            if (roznica >= DELTA_MIN)
            {
                return;
            }

            // Example: 300/400 has a span of 100, so delta is 150. The room below is 50 and the
            // room above is 350, so max moves up and the result is 300/550. A range of 700/720
            // instead gives delta 230 and becomes 470/720.
            ushort delta = (ushort)(DELTA_MIN - roznica);


            // The widening goes toward the side with more room, so the result stays inside
            // 250..750: 750/750 becomes 500/750.
            if (kalibracjaPompy.pwmMin - PWM_MIN > PWM_MAX - kalibracjaPompy.pwmMax)
            {
                kalibracjaPompy.pwmMin -= delta;
            }
            else
            {
                kalibracjaPompy.pwmMax += delta;
            }

        }

        /// <summary>
        /// Rozkaz do wyliczenia współczynników i offsetu liniowej charakterystyki pompy
        /// </summary>
        private void KalibracjaPompyMinMaxCisnienie()
        {
            int postepWykonania;
            // At counter 0 the pump is commanded to pwmMin together with the idle pressure, and
            // both pressure averages are cleared.
            if (iloscPomiarow == 0)
            {
                StrukturyDanych.RozkazKalibracjaPompy rozkaz;
                rozkaz.cisnienie = kalibracjaPompy.srednieCisnienieWolneObroty;
                rozkaz.PWM = kalibracjaPompy.pwmMin;
                kalibracjaPompy.srednieCisnieniePwmMax = 0;
                kalibracjaPompy.srednieCisnieniePwmMin = 0;
                sumaCisnieniePwmMin = 0;
                sumaCisnieniePwmMax = 0;
                pomiaryOdPolowy = 0;
                byte[] rozkazBytes = rozkaz.ToBytes();
                komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_KALIBRACJA_POMPY, rozkazBytes);
            }
            // With a window of 80, frames 40 to 79 are averaged, which gives 40 samples at pwmMin.
            if ((iloscPomiarow >= (CZAS_KALIBRACJI_POMPY_PWM_MAX_MIN / 2))
                && (iloscPomiarow < (CZAS_KALIBRACJI_POMPY_PWM_MAX_MIN)))
            {
                pomiaryOdPolowy++;
                sumaCisnieniePwmMin += parametryBiezaceRamka.cisListwy;
                kalibracjaPompy.srednieCisnieniePwmMin = (ushort)(sumaCisnieniePwmMin / pomiaryOdPolowy);
            }
            // At frame 80 the data-less pump command is sent and the sample count restarts for the
            // second window.
            if (iloscPomiarow == CZAS_KALIBRACJI_POMPY_PWM_MAX_MIN)
            {
                komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_KALIBRACJA_POMPY);
                pomiaryOdPolowy = 0;
            }
            // At frame 230 (80 + 150) the pump is commanded to pwmMax.
            if (iloscPomiarow == (CZAS_KALIBRACJI_POMPY_PWM_MAX_MIN + CZAS_POMIEDZY_PWM_MAX_MIN))
            {
                StrukturyDanych.RozkazKalibracjaPompy rozkaz;
                rozkaz.cisnienie = kalibracjaPompy.srednieCisnienieWolneObroty;
                rozkaz.PWM = kalibracjaPompy.pwmMax;
                byte[] rozkazBytes = rozkaz.ToBytes();
                komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_KALIBRACJA_POMPY, rozkazBytes);

            }

            // The bounds work out to 270 and 310, so frames 270 to 309 give 40 samples at pwmMax.
            int zakresPoczatek = (CZAS_KALIBRACJI_POMPY_PWM_MAX_MIN + (CZAS_KALIBRACJI_POMPY_PWM_MAX_MIN / 2) + CZAS_POMIEDZY_PWM_MAX_MIN);
            int zakresKoniec = (CZAS_KALIBRACJI_POMPY_PWM_MAX_MIN * 2) + CZAS_POMIEDZY_PWM_MAX_MIN;
            if ((iloscPomiarow >= (zakresPoczatek)) && (iloscPomiarow < (zakresKoniec)))
            {
                pomiaryOdPolowy++;
                sumaCisnieniePwmMax += parametryBiezaceRamka.cisListwy;
                kalibracjaPompy.srednieCisnieniePwmMax = (ushort)(sumaCisnieniePwmMax / pomiaryOdPolowy);
            }
            // At frame 310 the stage finishes. The pump command is sent without data, the linear
            // fit is written, and progress reaches 310 / 310 = 100 percent.
            if (iloscPomiarow == ((CZAS_KALIBRACJI_POMPY_PWM_MAX_MIN * 2) + CZAS_POMIEDZY_PWM_MAX_MIN))
            {
                komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_KALIBRACJA_POMPY);

                UstawienieDynamikiPompy();
                postepWykonania = (CZAS_KALIBRACJI_POMPY_PWM_MAX_MIN * 2) + CZAS_POMIEDZY_PWM_MAX_MIN;
                postepEtapuKalibracji = ((double)iloscPomiarow / postepWykonania) * 100;
                PostepKalibracji((ETAPY_KALIBRACJI)etapKalibracji, (int)postepEtapuKalibracji);
                // The configuration is written twice: first the fitted values with the previous
                // emuZal, then again with emuZal = 1. The counter goes to zero so that stage 4
                // runs its start branch on the next frame.
                etapKalibracji = (int)ETAPY_KALIBRACJI.ETAP4;
                konfiguracja.emuZal = 1;
                UstawNowaKonfiguracje();
                PytanieOKonfiguracje();
                iloscPomiarow = 0;
            }
            else
            {
                // Progress uses the counter before it is incremented, so the frame at count 155
                // reports 50 percent.
                postepWykonania = (CZAS_KALIBRACJI_POMPY_PWM_MAX_MIN * 2) + CZAS_POMIEDZY_PWM_MAX_MIN;
                postepEtapuKalibracji = ((double)iloscPomiarow / postepWykonania) * 100;
                PostepKalibracji((ETAPY_KALIBRACJI)etapKalibracji, (int)postepEtapuKalibracji);
                iloscPomiarow++;
            }
        }


        /// <summary>
        /// Przypisanie wartości do KonfiguracjaEmulatora w taki sposób aby ciśnienie rosło liniowo.
        /// </summary>
        private void UstawienieDynamikiPompy()
        {
            // The slope is the pressure change per PWM step. DopasowanieMinMax keeps the divisor
            // at 250 or more, so it is never zero.
            double mnoznik = kalibracjaPompy.srednieCisnieniePwmMax - kalibracjaPompy.srednieCisnieniePwmMin;
            mnoznik = mnoznik / (kalibracjaPompy.pwmMax - kalibracjaPompy.pwmMin);

            // The line is anchored at the pwmMax point, then shifted by 1024 and clamped to
            // 0..2048. Example: pressures 1000 and 1100 at PWM 300 and 550 give slope 0.4 and
            // offset 1100 - 220 + 1024 = 1904.
            double offset = kalibracjaPompy.srednieCisnieniePwmMax;
            offset = offset - mnoznik * kalibracjaPompy.pwmMax;
            offset = offset + 1024;

            if (offset < 0)
            {
                offset = 0;
            }

            if (offset > 2048)
            {
                offset = 2048;
            }

            mnoznik = mnoznik * 128; // domyślnie w protokole według ustawień mnoznik był dzielony do bajtu przez 128 więc trzeba skorygować.

            // The scaled slope is clamped to a byte. A negative slope ends up as 0, and 0.4
            // becomes 51.2, which the byte cast stores as 51.
            if (mnoznik < 0)
            {
                mnoznik = 0;
            }
            if (mnoznik > 255)
            {
                mnoznik = 255;
            }

            konfiguracja.mPompy = (byte)mnoznik;
            konfiguracja.offsetPompy = (ushort)offset;
            // These multipliers are zeroed so that only the fitted pump term shapes the output
            // until stage 4 adjusts them. mdMapdWtr is left as it was.
            konfiguracja.mMap = 0;
            konfiguracja.mWtr = 0;
            konfiguracja.mRpm = 0;
            konfiguracja.mRpmMap = 0;
            konfiguracja.mRpmWtr = 0;
            // The target pressure becomes the raw idle average measured in stage 1.
            konfiguracja.cisnienieZadane = kalibracjaPompy.srednieCisnienieWolneObroty;
            UstawNowaKonfiguracje();
            PytanieOKonfiguracje();

        }

        /// <summary>
        /// Autokalibracja
        /// </summary>
        private bool Autokalibracja()
        {

            // Runs once per run: it sends the data-less pressure-calibration command and marks
            // autocalibration active. Setting the counter to 1 below blocks a repeat until
            // RozpocznijKalibracje zeroes it.
            if (iloscPomiarow == 0)
            {
                komunikacja.WyslijRozkaz(NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP, ROZKAZ.KOM_RAMKA_ROZKAZ_KALIBRACJA_CISNIENIA);
                kalibracjaPompy.autokalibIndex = 0;
                czyAutokalibracja = true;
            }
            iloscPomiarow = 1;
            double rpm = 0.0, map = 0.0, wtr = 0.0, offset = 0.0;
            int delta_offsetPompy = 0, delta_mMap = 0, delta_mWtr = 0, delta_mRpm = 0, delta_mRpmMap = 0, delta_mRpmWtr = 0, delta_mdMapdWtr = 0;

            // autokalibIndex counts frames since the last correction. With dMapWtr at 1024 a
            // correction happens every 50th frame, otherwise every 5th.
            kalibracjaPompy.autokalibIndex++;
            if (parametryBiezaceRamka.dMapWtr != 1024)  //oszczędność czasu i zapewnienie stabilnosci autokalibracji.
            {
                if (kalibracjaPompy.autokalibIndex < 5)
                {
                    return false;
                }
            }
            else
            {
                if (kalibracjaPompy.autokalibIndex < 50)
                {
                    return false;
                }

            }
            kalibracjaPompy.autokalibIndex = 0;


            rpm = parametryBiezaceRamka.rpm;
            map = parametryBiezaceRamka.map;
            wtr = parametryBiezaceRamka.wtr;

            // The index is already reset here. A skipped frame, with wtr at 0 and pominCutOff on,
            // therefore waits a full new interval before the next attempt.
            if (wtr == 0 && konfiguracja.pominCutOff == 1) return false;

            // The error is rail pressure minus emulated pressure, and each multiplier below is
            // nudged in proportion to it.
            offset = parametryBiezaceRamka.cisListwy;
            offset = offset - parametryBiezaceRamka.cisEmul;

            // An error of 200 raises offsetPompy by 20. An error of -35 lowers it by 3, because
            // the int cast truncates -3.5 toward zero.
            delta_offsetPompy = konfiguracja.offsetPompy + (int)(0.1 * offset);
            konfiguracja.offsetPompy = (ushort)MinMax(delta_offsetPompy, 0, 2048);

            // With an error of 200 and map at 100, mMap drops by 20. If mMap was 10, the result
            // -10 is clamped to 0.
            delta_mMap = konfiguracja.mMap - (int)(0.001 * offset * map);
            konfiguracja.mMap = (byte)MinMax(delta_mMap, 0, 255);

            delta_mWtr = konfiguracja.mWtr - (int)(0.001 * offset * wtr);
            konfiguracja.mWtr = (byte)MinMax(delta_mWtr, 0, 255);

            delta_mRpm = konfiguracja.mRpm - (int)(0.001 * offset * rpm);
            konfiguracja.mRpm = (byte)MinMax(delta_mRpm, 0, 255);

            // Cross terms are scaled down by 128. With rpm 800, map 100 and an error of 10, the
            // step is 0.001 * 10 * 800 * 100 / 128 = 62.5, which truncates to 62.
            delta_mRpmMap = konfiguracja.mRpmMap - (int)(0.001 * offset * rpm * map / 128);
            konfiguracja.mRpmMap = (byte)MinMax(delta_mRpmMap, 0, 255);

            delta_mRpmWtr = konfiguracja.mRpmWtr - (int)(0.001 * offset * rpm * wtr / 128);
            konfiguracja.mRpmWtr = (byte)MinMax(delta_mRpmWtr, 0, 255);

            // Uses the same term as mRpmWtr, but adds it where mRpmWtr subtracts it.
            delta_mdMapdWtr = konfiguracja.mdMapdWtr + (int)(0.001 * offset * rpm * wtr / 128);
            konfiguracja.mdMapdWtr = (byte)MinMax(delta_mdMapdWtr, 0, 255);

            // The corrected configuration is written and then read back, so the window and
            // konfiguracja follow the device's answer.
            UstawNowaKonfiguracje();
            PytanieOKonfiguracje();
            PostepKalibracji((ETAPY_KALIBRACJI)etapKalibracji, (int)postepEtapuKalibracji); //transfer jakiegokolwiek sygnału do okna poprawia płynność postępu procesu.
            return true;
        }

        /// <summary>
        /// Ogranicza wynik do min i max.
        /// </summary>
        private int MinMax(int value, int min, int max)
        {
            // Bounds are inclusive. Values above max return max, values below min return min, and
            // a value equal to either bound is returned unchanged.
            if (value > max) return max;
            if (value < min) return min;
            return value;
        }

        /// <summary>
        /// Wgrywa firmware do emulatora
        /// </summary>
        /// <param name="sciezkaPliku">Scieżka pliku do wgrania</param>
        public void wgrywanieFirmware(string sciezkaPliku)
        {


            byte[] buforPliku = File.ReadAllBytes(sciezkaPliku);
            byte[] naglowekObrazu = new byte[16];
            byte[] informacjeObrazu = new byte[43];
            // The image holds a 16-byte header, 43 bytes of software info, the firmware data and a
            // 16-byte MD5 trailer. A 10,075-byte file therefore has 10,000 data bytes. A file
            // shorter than 75 bytes gives a negative length and the allocation throws.
            byte[] dataFirmware = new byte[buforPliku.Length - 16 - 43 - 16];
            byte[] sumaMd5Obrazu = new byte[16];

            Array.Copy(buforPliku, 0, naglowekObrazu, 0, 16);
            Array.Copy(buforPliku, 16, informacjeObrazu, 0, 43);
            Array.Copy(buforPliku, 16 + 43, dataFirmware, 0, dataFirmware.Length);
            Array.Copy(buforPliku, 16 + 43 + dataFirmware.Length, sumaMd5Obrazu, 0, 16);

            string wersja = System.Text.Encoding.Default.GetString(naglowekObrazu);
            StrukturyDanych.__InformacjeSoftwareRamka strukturaWersja = funkcjeWspolne.ZTablicyDanychDoStruktury<StrukturyDanych.__InformacjeSoftwareRamka>(informacjeObrazu);
            // Pages are sent only in bootloader mode, which is set by a BOOT answer.
            if (komunikacja.bootloader)
            {
                int wielkoscStrony = infoOHardware.bootloader_wielkosc_strony;
                int iloscStron = infoOHardware.bootloader_ilosc_stron;
                // Capacity is page size times page count from the HWINFO answer. An image larger
                // than that, or with no data bytes, returns before anything is sent.
                if (((wielkoscStrony * iloscStron) < dataFirmware.Length) || (dataFirmware.Length == 0))
                {
                    return;
                }
                // The last page is filled up with zeros. Example: a 1000-byte image with
                // 256-byte pages gives 4 pages, the last holding 232 bytes and 24 zeros.
                iloscPaczek = (dataFirmware.Length + wielkoscStrony - 1) / wielkoscStrony;

                // The flag is set on Komunikacja before the data-less FLASH command that opens the
                // upload.
                komunikacja.czyPierwszaRamkaFlash = true;
                WgrywanieFirmware();
                for (int i = 0; i < iloscPaczek; i++)
                {
                    int offset = (i * wielkoscStrony);
                    byte[] paczkaFirmware = new byte[wielkoscStrony];
                    // Each page buffer starts as zeros, and only the remaining bytes are copied
                    // into the last page. This gives the padding described above.
                    Array.Copy(dataFirmware, offset, paczkaFirmware, 0, Math.Min(wielkoscStrony, dataFirmware.Length - offset));
                    WgrajPaczkeFirmware(paczkaFirmware);
                }

                // RESET follows the last page. Its answer clears the bootloader flag and asks for
                // HWINFO again through WejscieWProgram.
                PrzejdzWProgram();
                komunikacja.czyFlashDotarl = true;
                komunikacja.flash = true;
            }
            else
            {
                // The bootloader flag is false on this path, so PrzejdzWProgram returns at its
                // guard and nothing is sent.
                PrzejdzWProgram();
            }

        }


    }
}
