/*
 * Drives a serial link: commands are turned into framed, encoded byte arrays, queued in
 * kolejkaRozkazow and written by a 40 ms timer. A 10 ms timer pulls incoming bytes into calaRamka,
 * cuts out frames addressed to this side, checks their sum and decodes them. Frames sent by the
 * pump emulator go to the EmulatorCisnieniaPaliwa this class owns. Entry 0 of the queue is a frame
 * repeated while nothing else waits; later entries are one-off commands paced by answers, timeouts
 * or, in flash mode, czyFlashDotarl. A 200 ms timer compares the received-frame count between
 * ticks to raise ZmianaStatusuPolaczenia, and Polacz has to run before sending or receiving
 * starts.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace EmulatorCisnieniaPaliwa.JALROVIK {
    public class Komunikacja {
        public delegate void ZmianaStatusuPolaczeniaDelegat(bool czyPolaczony);

        /// <summary>
        /// Raised with true when the received-frame count grew since the previous 200 ms check,
        /// with false when it did not while the port is open, and with false after a failed write
        /// in CiagleWysylanie outside flash mode.
        /// </summary>
        public event ZmianaStatusuPolaczeniaDelegat ZmianaStatusuPolaczenia;

        /// <summary>
        /// Polacz replaces this with a new instance each time, so a reference taken earlier may
        /// point to a closed port.
        /// </summary>
        public SerialPort serialPort = new SerialPort();
        /// <summary>
        /// Snapshot taken when the object is built; ListaPortow queries the system again.
        /// </summary>
        public string[] listaPortow = SerialPort.GetPortNames();
        FunkcjeWspolne funkcjeWspolne = new FunkcjeWspolne();
        /// <summary>
        /// Counts frames that passed the checksum; sprawdzanieCzyPolaczony compares it with
        /// iloscramekTemp.
        /// </summary>
        public int iloscOdebranychRamek;
        public int iloscWyslanychRamek;
        /// <summary>
        /// Entry 0 is the repeated frame and entries from 1 on are pending commands. Every method
        /// that changes it locks on it, and each path leaves an entry 0 in place, so after
        /// construction the list is not empty.
        /// </summary>
        List<byte[]> kolejkaRozkazow = new List<byte[]>();
        private EmulatorCisnieniaPaliwa emulator;
        private StrukturyDanych.NaglowekRamki naglowekRamki;
        public List<byte[]> nowyFirmware = new List<byte[]>();
        List<byte[]> listaRamek = new List<byte[]>();
        /// <summary>
        /// czyOdebrany is the answer flag for the command in entry 1: the send loop drops that
        /// command and moves on once it is true. bootloader stops the repetition of entry 0.
        /// </summary>
        public bool czyOdebrany, bootloader;
        List<int> listaCzasow = new List<int>();

        /// <summary>
        /// Bytes received but not yet consumed; OdbiorRamek appends to it and cuts frames or junk
        /// from its front.
        /// </summary>
        byte[] calaRamka = new byte[0];

        public Timer timerWysylanie;
        Timer timerOdczytBuffora;
        Timer timerSprawdzPolaczenie;
        private Random lLosowa;

        private byte czyPolaczony;

        /// <summary>
        /// iloscramekTemp holds iloscOdebranychRamek as it was at the previous connection check.
        /// </summary>
        private int wyslane, odebrane, iloscramekTemp;
        /// <summary>
        /// Gate for flash mode: a packet is written only while this is true, and the write clears
        /// it.
        /// </summary>
        public bool czyFlashDotarl;


        /// <summary>
        /// czyWyslany has to be true before the answer/timeout and flash paths in CiagleWysylanie
        /// send anything from entry 1.
        /// </summary>
        public bool czyWyslany, flash;
        int licznik = 0;
        /// <summary>
        /// czyPierwszy, set by WyslijRozkaz, makes the next send tick write entry 1 at once without
        /// waiting for an answer.
        /// </summary>
        public bool czyPierwszy, czyPierwszaRamkaFlash;

        public int iloscBajtowPrzychodzacych;
        public int wszystkieBajty;
        public int dlugoscCalejRamki;
        public int ileRazyDataRecived;

        byte[] odebraneBajty;

        public bool powtorka;

        /// <summary>
        /// The connection check starts immediately, before any port is opened; while the port is
        /// closed it raises nothing but still updates iloscramekTemp.
        /// </summary>
        public Komunikacja() {
            timerSprawdzPolaczenie = new Timer(sprawdzanieCzyPolaczony, null, 0, 200);
            emulator = new EmulatorCisnieniaPaliwa(this);
            lLosowa = new Random();
            // Placeholder for entry 0, so indexes from 1 on mean queued commands.
            kolejkaRozkazow.Add(new byte[1]);

        }

        /// <summary>
        /// Example: the count was 5 at the last tick; 7 now raises true, and still 7 on the next
        /// tick raises false.
        /// </summary>
        void sprawdzanieCzyPolaczony(Object state) {
            if (serialPort.IsOpen && iloscOdebranychRamek > iloscramekTemp) {
                ZmianaStatusuPolaczenia(true);
            }

            if (serialPort.IsOpen && iloscOdebranychRamek == iloscramekTemp) {
                ZmianaStatusuPolaczenia(false);
            }
            iloscramekTemp = iloscOdebranychRamek;
        }

        /// <summary>
        /// Appends without any lock, unlike the command queue.
        /// </summary>
        public void DodajPaczkeFirmware(byte[] dane) {
            nowyFirmware.Add(dane);
        }

        /// <summary>
        /// Queued as given, without framing and without setting czyPierwszy, so it waits for the
        /// answer/timeout path.
        /// </summary>
        public void DodajDoKolejkiRozkazow(byte[] dane) {
            lock (kolejkaRozkazow) {
                kolejkaRozkazow.Add(dane);
            }
        }

        /// <summary>
        /// Runs every 40 ms under the queue lock and takes one of three paths: with only entry 0
        /// and no bootloader it writes entry 0; when czyPierwszy is set it writes entry 1 at once;
        /// otherwise, once something has been written, it paces entry 1 by czyFlashDotarl in flash
        /// mode or by answer and timeout. A failed write outside flash mode reports disconnection
        /// and disposes both timers, so nothing more is sent or read until Polacz runs again.
        /// </summary>
        void CiagleWysylanie(Object state) {
            lock (kolejkaRozkazow) {
                // Example: with the placeholder from the constructor, this writes that one byte
                // every tick until a command is queued.
                if (kolejkaRozkazow.Count == 1 && !bootloader) {
                    byte[] tempRozkaz = kolejkaRozkazow[0];

                    try {
                        serialPort.Write(tempRozkaz, 0, tempRozkaz.Length);
                    } catch (Exception) {
                        ZmianaStatusuPolaczenia(false);
                        timerOdczytBuffora.Dispose();
                        timerWysylanie.Dispose();
                    }
                    iloscWyslanychRamek++;
                    wyslane++;
                } else {
                    // Entry 1 is not removed here; a later tick removes it once it is answered or,
                    // in flash mode, once it is written again.
                    if (czyPierwszy) {
                        byte[] tempRozkaz = kolejkaRozkazow[1];
                        try {
                            serialPort.Write(tempRozkaz, 0, tempRozkaz.Length);
                            czyWyslany = true;
                            czyOdebrany = false;
                            czyPierwszy = false;
                        } catch (Exception) {
                            ZmianaStatusuPolaczenia(false);
                            timerOdczytBuffora.Dispose();
                            timerWysylanie.Dispose();
                        }
                        iloscWyslanychRamek++;
                    } else {
                        if (czyWyslany && kolejkaRozkazow.Count > 1) {
                            // In flash mode each packet is written only once czyFlashDotarl is true
                            // again. Once written it is removed at once and never resent; a failed
                            // write leaves it for the next tick. flash is cleared when only slot 0
                            // remains.
                            if (flash) {
                                if (czyFlashDotarl) {
                                    byte[] ramkaFlash = kolejkaRozkazow[1];
                                    try {
                                        czyFlashDotarl = false;
                                        serialPort.Write(ramkaFlash, 0, ramkaFlash.Length);
                                        kolejkaRozkazow.RemoveAt(1);
                                        if (kolejkaRozkazow.Count == 1)
                                            flash = false;
                                    } catch (Exception) {
                                        czyFlashDotarl = true;
                                    }
                                }
                            } else {
                                bool czyWysylac = false;
                                // licznik counts 40 ms ticks, so 30 ticks is about 1.2 s. An
                                // answer drops the answered command and sends the next one. No
                                // answer within that time resends the same command.
                                licznik++;
                                // wysylanie ramki z samym naglowkiem ram daje czesty okres odpowiedzi, chcemy i tak zeby dotarla
                                if (licznik <= 30 && !czyOdebrany) {
                                    return;
                                } else if (czyOdebrany) {
                                    licznik = 0;
                                    kolejkaRozkazow.RemoveAt(1);
                                    // The answer is used up, so a command queued later without
                                    // czyPierwszy waits for its own answer.
                                    czyOdebrany = false;
                                    czyWysylac = true;
                                } else if (licznik > 30 && !czyOdebrany) {
                                    czyWysylac = true;
                                    licznik = 0;
                                }
                                // After an answer removes the last command this finds only entry 0
                                // and sends nothing; the next tick goes back to repeating entry 0.
                                if (kolejkaRozkazow.Count > 1 && czyWysylac) {
                                    byte[] tempRozkaz = kolejkaRozkazow[1];
                                    try {
                                        czyWysylac = false;
                                        czyOdebrany = false;
                                        czyWyslany = true;
                                        serialPort.Write(tempRozkaz, 0, tempRozkaz.Length);
                                    } catch (Exception) {
                                        ZmianaStatusuPolaczenia(false);
                                        timerOdczytBuffora.Dispose();
                                        timerWysylanie.Dispose();
                                    }
                                    iloscWyslanychRamek++;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops every pending command but keeps entry 0; licznik, czyWyslany and czyOdebrany are
        /// left as they are.
        /// </summary>
        public void czyscKolejkeRozkazow() {
            lock (kolejkaRozkazow) {
                if (kolejkaRozkazow.Count == 1)
                    return;
                else
                    kolejkaRozkazow.RemoveRange(1, kolejkaRozkazow.Count - 1);
            }
        }

        /// <summary>
        /// Zwraca liste dostepnych portow szeregowych
        /// </summary>
        public string[] ListaPortow() {
            // Queries the system on each call, unlike the listaPortow field.
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// The defaults give 19200 baud and odd parity, with 8 data bits and one stop bit. Old
        /// timers are disposed before new ones start, so one receive loop and one send loop exist.
        /// calaRamka is emptied so bytes from the previous link are not joined to new ones.
        /// </summary>
        public void Polacz(string port, int baudrate = 19200, Parity parity = Parity.Odd) {
            if (serialPort.IsOpen)
                serialPort.Close();

            if (timerOdczytBuffora != null)
                timerOdczytBuffora.Dispose();
            if (timerWysylanie != null)
                timerWysylanie.Dispose();

            calaRamka = new byte[0];

            // The receive timer may tick before Open; OdbiorRamek returns while the port is
            // closed.
            timerOdczytBuffora = new Timer(OdbiorRamek, null, 0, 10);


            serialPort = new SerialPort();

            serialPort.PortName = port;
            serialPort.BaudRate = baudrate;
            serialPort.Parity = parity;
            serialPort.DataBits = 8;
            serialPort.StopBits = StopBits.One;

            serialPort.Open();

            // Started only after Open succeeds; if Open throws, no new send timer exists and the
            // receive timer keeps ticking on a closed port.
            timerWysylanie = new Timer(CiagleWysylanie, null, 0, 40);
        }

        /// <summary>
        /// Closes the port given, which need not be serialPort; neither timer is stopped. If it is
        /// this instance's port, the next write attempted by CiagleWysylanie fails and is handled
        /// as a disconnection.
        /// </summary>
        public void Rozlacz(SerialPort serialPort) {
            serialPort.Close();
        }

        /// <summary>
        /// Runs every 10 ms. It appends all waiting bytes to calaRamka and then takes at most one
        /// step on it: cutting one frame, dropping a foreign header, resynchronizing on a start
        /// marker or discarding junk. Frames are at least 10 bytes, the size of NaglowekRamki, and
        /// their length is read from the single byte at KOM_RAMKA_DLUGOSC.
        /// </summary>
        private void OdbiorRamek(Object state) {
            if (!serialPort.IsOpen)
                return;

            // na jakim bajcie dlugosc ramki
            int bajtDlugosciRamki = (int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_DLUGOSC;
            // na jakim bajcie urzadzenie typ
            int bajtUrzadzenia = (int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_ODBIORCA;
            int poczatekRamkiSystemkow = (int)Definicje.KOM_ZNAK_START;

            // This tool writes KOM_RAMKA_ID_PC into nadawca, so only frames addressed back to it
            // are accepted.
            int urzadzenieRamkiSystemkow = (int)NADAWCA_ODBIORCA.KOM_RAMKA_ID_PC;

            // Rozlacz can close the port on another thread after the IsOpen check; the tick then
            // ends as if the port had been closed before it.
            try {
                iloscBajtowPrzychodzacych = serialPort.BytesToRead;

                // With no new bytes but a buffer of 10 or more, processing continues, so frames
                // already buffered are handled one per tick.
                if (iloscBajtowPrzychodzacych == 0 && calaRamka.Length < 10) {
                    return;
                }

                wszystkieBajty += iloscBajtowPrzychodzacych;

                odebraneBajty = new byte[iloscBajtowPrzychodzacych];
                serialPort.Read(odebraneBajty, 0, iloscBajtowPrzychodzacych);
            } catch (InvalidOperationException) {
                return;
            }

            //z kazdym odbiorem dodajemy nowa czesc do ramki
            if (calaRamka == null) {
                calaRamka = new byte[0];
            }

            calaRamka = funkcjeWspolne.polaczoneRamki(calaRamka, odebraneBajty);

            dlugoscCalejRamki = calaRamka.Length;

            if (dlugoscCalejRamki < 10) {
                return;
            }

            // A frame addressed to someone else loses only its first 10 bytes. Any payload after
            // them, unless it happens to start with the marker, is handled by the scan below on
            // later ticks.
            if (calaRamka[0] == poczatekRamkiSystemkow && calaRamka[bajtUrzadzenia] != urzadzenieRamkiSystemkow) {
                byte[] tempRamka = new byte[calaRamka.Length - 10];
                System.Buffer.BlockCopy(calaRamka, 10, tempRamka, 0, tempRamka.Length);
                calaRamka = tempRamka;
            }

            dlugoscCalejRamki = calaRamka.Length;

            if (dlugoscCalejRamki < 10) {
                return;
            }

            // Cuts a complete frame: start marker, addressed here, enough bytes buffered for the
            // declared length and a length of at least 10. Example: 25 bytes buffered with length
            // byte 18 give an 18-byte frame and leave 7 bytes for later ticks.
            if (calaRamka[0] == poczatekRamkiSystemkow && calaRamka[bajtUrzadzenia] == urzadzenieRamkiSystemkow && dlugoscCalejRamki >= calaRamka[bajtDlugosciRamki] && calaRamka[bajtDlugosciRamki] > 9) {
                int tRamka = calaRamka[bajtDlugosciRamki];

                int resztaRamki = dlugoscCalejRamki - tRamka;

                byte[] poprawnaRamka = new byte[tRamka];
                byte[] resztaTempRamki = new byte[resztaRamki];

                System.Buffer.BlockCopy(calaRamka, 0, poprawnaRamka, 0, tRamka);

                if (resztaRamki != 0) {
                    System.Buffer.BlockCopy(calaRamka, tRamka, resztaTempRamki, 0, resztaRamki);
                    calaRamka = resztaTempRamki;
                }

                if (resztaRamki == 0) {
                    calaRamka = new byte[0];
                }

                // The frame is already out of the buffer, so one that fails the sum is dropped
                // without being counted.
                if (funkcjeWspolne.sprawdzSume(poprawnaRamka)) {
                    poprawnaRamka = funkcjeWspolne.dekodujDane(poprawnaRamka);
                    iloscOdebranychRamek++;
                    odebrane++;
                    rozpoznajUrzadzenie(poprawnaRamka);
                }

            } else if (calaRamka[0] != poczatekRamkiSystemkow) {
                for (int i = 0; i < dlugoscCalejRamki; i++) {
                    if (bajtUrzadzenia + i >= calaRamka.Length)
                        break;
                    if (calaRamka[i] == poczatekRamkiSystemkow && calaRamka[bajtUrzadzenia + i] == urzadzenieRamkiSystemkow) {
                        byte[] tempRamka = new byte[calaRamka.Length - i];
                        System.Buffer.BlockCopy(calaRamka, i, tempRamka, 0, tempRamka.Length);
                        calaRamka = tempRamka;
                        break;
                    }
                }
            } else if (calaRamka[0] == poczatekRamkiSystemkow && calaRamka[bajtDlugosciRamki] == 0) {
                calaRamka[0] = 0;
                for (int i = 0; i < dlugoscCalejRamki; i++) {
                    if (calaRamka[i] == poczatekRamkiSystemkow) {
                        byte[] tempRamka = new byte[calaRamka.Length - i];
                        System.Buffer.BlockCopy(calaRamka, i, tempRamka, 0, tempRamka.Length);
                        calaRamka = tempRamka;
                        break;
                    }
                }
            } else if (calaRamka[bajtDlugosciRamki] < 10) {
                calaRamka = new byte[0];
            }
        }

        /// <summary>
        /// Builds the header with length 10 plus the payload, so 4 payload bytes give 14, then
        /// appends the payload. The whole frame is encoded with kodujDane, and the checksum is
        /// written into the KOM_RAMKA_SUMA byte of the encoded bytes. suma is zeroed first because
        /// naglowekRamki is shared and CiagleWysylanieRozkazuStart leaves a checksum in it. Setting
        /// czyPierwszy makes the next send tick write this frame without waiting.
        /// </summary>
        public void WyslijRozkaz(NADAWCA_ODBIORCA odbiorca, ROZKAZ rozkaz, byte[] dane = null) {
            PrzygotujRamke(odbiorca);

            int dlugoscRamki;

            if (dane != null)
                dlugoscRamki = 10 + dane.Length;
            else
                dlugoscRamki = 10;

            naglowekRamki.dlugosc = (ushort)dlugoscRamki;
            naglowekRamki.suma = 0;
            naglowekRamki.rozkaz = (byte)rozkaz;

            byte[] tRamka = naglowekRamki.ToBytes();

            byte[] wyslanaRamka;
            if (dane != null)
                wyslanaRamka = funkcjeWspolne.polaczoneRamki(tRamka, dane);
            else
                wyslanaRamka = tRamka;

            wyslanaRamka = funkcjeWspolne.kodujDane(wyslanaRamka);
            wyslanaRamka[(int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_SUMA] = funkcjeWspolne.zwrocSumeKontrolna(wyslanaRamka);
            
            lock (kolejkaRozkazow) {
                kolejkaRozkazow.Add(wyslanaRamka);
                czyPierwszy = true;
            }
        }

        /// <summary>
        /// Builds the same frame as WyslijRozkaz but dane is required. czyPierwszy is not set, so
        /// the frame is first written by the answer/timeout path, which needs czyWyslany already
        /// true.
        /// </summary>
        public void WyslijNastawe(NADAWCA_ODBIORCA odbiorca, ROZKAZ rozkaz, byte[] dane) {
            PrzygotujRamke(odbiorca);

            int dlugoscRamki = 10 + dane.Length;
            naglowekRamki.dlugosc = (ushort)dlugoscRamki;
            naglowekRamki.suma = 0;
            naglowekRamki.rozkaz = (byte)rozkaz;

            byte[] tRamka = naglowekRamki.ToBytes();

            byte[] wyslanaRamka = funkcjeWspolne.polaczoneRamki(tRamka, dane);

            wyslanaRamka = funkcjeWspolne.kodujDane(wyslanaRamka);

            wyslanaRamka[(int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_SUMA] = funkcjeWspolne.zwrocSumeKontrolna(wyslanaRamka);
            lock (kolejkaRozkazow) {
                kolejkaRozkazow.Add(wyslanaRamka);
            }
            
        }

        /// <summary>
        /// Fills the shared naglowekRamki without a lock; callers then set length, command and sum.
        /// The upper bound of Next is exclusive, so losowy ranges over 0 to 254.
        /// </summary>
        void PrzygotujRamke(NADAWCA_ODBIORCA odbiorca) {
            // losowy bajt, kladziemy zeby sie seria nie powtorzyla
            int losowy = lLosowa.Next(0, 255);

            naglowekRamki.start = (byte)Definicje.KOM_ZNAK_START;
            naglowekRamki.nadawca = (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_PC;
            naglowekRamki.odbiorca = (byte)odbiorca;
            naglowekRamki.status = 0;
            naglowekRamki.sesja = 0;
            naglowekRamki.losowy = (byte)losowy;
        }

        /// <summary>
        /// Replaces the whole queue, pending commands included, with one header-only frame. That
        /// frame becomes entry 0 and is repeated every send tick while nothing else is queued. Its
        /// checksum is computed on the raw header and stored in the struct before serializing
        /// again, and the frame is not passed through kodujDane.
        /// </summary>
        public void CiagleWysylanieRozkazuStart(NADAWCA_ODBIORCA odbiorca, ROZKAZ rozkaz, int odstepCzasu) {
            PrzygotujRamke(odbiorca);

            naglowekRamki.dlugosc = 10;
            naglowekRamki.rozkaz = (byte)rozkaz;
            naglowekRamki.suma = 0;

            byte[] ramka = naglowekRamki.ToBytes();
            naglowekRamki.suma = funkcjeWspolne.zwrocSumeKontrolna(ramka);

            lock (kolejkaRozkazow) {
                kolejkaRozkazow.Clear();
                kolejkaRozkazow.Add(naglowekRamki.ToBytes());
            }
        }

        /// <summary>
        /// Builds the same frame as WyslijRozkaz but writes it straight to the port, outside the
        /// queue lock and the answer pacing; write exceptions reach the caller.
        /// </summary>
        public void WyslijRozkazRecznie(NADAWCA_ODBIORCA odbiorca, ROZKAZ rozkaz, byte[] dane = null) {
            PrzygotujRamke(odbiorca);

            int dlugoscRamki;

            if (dane != null)
                dlugoscRamki = 10 + dane.Length;
            else
                dlugoscRamki = 10;

            naglowekRamki.dlugosc = (ushort)dlugoscRamki;
            naglowekRamki.suma = 0;
            naglowekRamki.rozkaz = (byte)rozkaz;

            byte[] tRamka = naglowekRamki.ToBytes();

            byte[] wyslanaRamka;
            if (dane != null)
                wyslanaRamka = funkcjeWspolne.polaczoneRamki(tRamka, dane);
            else
                wyslanaRamka = tRamka;

            wyslanaRamka = funkcjeWspolne.kodujDane(wyslanaRamka);
            wyslanaRamka[(int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_SUMA] = funkcjeWspolne.zwrocSumeKontrolna(wyslanaRamka);

            serialPort.Write(wyslanaRamka, 0, wyslanaRamka.Length);
        }

        /// <summary>
        /// Disposes only the send timer; receiving goes on, and the next Polacz creates a new send
        /// timer.
        /// </summary>
        public void CiagleWysylanieRozkazuStop() {
            timerWysylanie.Dispose();
        }

        /// <summary>
        /// Dispatches on the sender byte. Only frames from KOM_RAMKA_ID_EMU_PMP are passed on, to
        /// the emulator built in the constructor, and all others are ignored.
        /// </summary>
        private void rozpoznajUrzadzenie(byte[] ramka) {
            switch (ramka[(int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_NADAWCA]) {
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_ROZGL:
                    break;
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_PC:
                    break;
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_MASTER:
                    break;
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_SLAVE:
                    break;
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_CENT:
                    break;
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_OBD:
                    break;
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_POZ:
                    break;
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_EMU_PMP:
                    emulator.OdczytajDane(ramka);
                    break;
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_LUBR:
                    break;
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_TECHTRONIC:
                    break;
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_REJESTRATOR:
                    break;
                case (byte)NADAWCA_ODBIORCA.KOM_RAMKA_ID_TESTER:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the one emulator created in the constructor, which was given this instance.
        /// </summary>
        public EmulatorCisnieniaPaliwa ObjektEmulatoraCisnieniaPaliwa() {
            return emulator;
        }
    }
}
