/*
 * Builds two sets of field descriptors as public nested classes, one for live readings and one for
 * adjustable settings. The outer constructor creates one instance of each, so both public
 * references are set once an object exists. Each nested constructor fills every one of its
 * descriptors with a label, a bit size, an offset, a multiplier and a number of decimal places.
 * Live readings also get a unit, while settings get min and max bounds on the raw value instead.
 * Nothing here reads or writes device data.
 */
namespace EmulatorCisnieniaPaliwa.JALROVIK
{
    public class ParametryWartosci
    {
        public ParametryBiezacychEmulatoraCisnieniaPaliwa BiezaceEmuCisPaliwa;
        public UstawieniaEmulatoraCisnieniaPaliwa UstawieniaEmuCisPaliwa;

        /// <summary>
        /// Both tables are built here, so code reading a descriptor right after construction never
        /// meets a null table.
        /// </summary>
        public ParametryWartosci()
        {
            BiezaceEmuCisPaliwa = new ParametryBiezacychEmulatoraCisnieniaPaliwa();
            UstawieniaEmuCisPaliwa = new UstawieniaEmulatoraCisnieniaPaliwa();
        }

        /// <summary>
        /// Of the fifteen descriptors, the first eight have real scaling (16 or 8 bits, multiplier
        /// other than 1), and the remaining seven are one-bit flags.
        /// </summary>
        public class ParametryBiezacychEmulatoraCisnieniaPaliwa
        {
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa pwmWejsciowy;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa pwmWyjsciowy;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa cisnienieListwy;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa cisnienieEmulowane;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa wtr;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa map;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa rpm;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa dMapdWtr;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa zawor;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa pompa;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa emulacja;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa emulacjaWymuszona;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa kalibracjaPompy;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa kalibracjaCisnienia;
            public StrukturyDanych.PoleWartosciBiezaceEmuCisPaliwa loopTest;

            public ParametryBiezacychEmulatoraCisnieniaPaliwa()
            {
                // Both PWM readings are 16-bit with multiplier 100.0/1023.0. Raw 1023 times it
                // gives exactly 100.0, and raw 512 gives about 50.05, which rounds to 50.0 at the
                // one decimal place set in poPrzecinku.
                pwmWejsciowy.nazwa = "PWM Wejściowy";
                pwmWejsciowy.rozmiar = 16;
                pwmWejsciowy.offset = 0;
                pwmWejsciowy.mnoznik = 100.0 / 1023.0;
                pwmWejsciowy.poPrzecinku = 1;
                pwmWejsciowy.jednostka = "%";

                // Same scaling as the input PWM, so the two percentages compare directly.
                pwmWyjsciowy.nazwa = "PWM Wyjściowy";
                pwmWyjsciowy.rozmiar = 16;
                pwmWyjsciowy.offset = 0;
                pwmWyjsciowy.mnoznik = 100.0 / 1023.0;
                pwmWyjsciowy.poPrzecinku = 1;
                pwmWyjsciowy.jednostka = "%";

                // Rail and emulated pressure share multiplier 0.00504 and unit V, matching
                // cisnienieZadane in the settings table. Raw 1000 × 0.00504 = 5.04 at two
                // decimals.
                cisnienieListwy.nazwa = "Ciśnienie listwy";
                cisnienieListwy.rozmiar = 16;
                cisnienieListwy.offset = 0;
                cisnienieListwy.mnoznik = 0.00504;
                cisnienieListwy.poPrzecinku = 2;
                cisnienieListwy.jednostka = "V";

                cisnienieEmulowane.nazwa = "Ciśnienie emulowane";
                cisnienieEmulowane.rozmiar = 16;
                cisnienieEmulowane.offset = 0;
                cisnienieEmulowane.mnoznik = 0.00504;
                cisnienieEmulowane.poPrzecinku = 2;
                cisnienieEmulowane.jednostka = "V";

                // The live WTR, MAP and RPM descriptors are 8-bit with different multipliers: raw
                // 25 × 0.1 = 2.5 ms, raw 60 × 0.0167 = 1.002, which rounds to 1.00 Bar at two
                // decimals, and raw 35 × 100.0 = 3500 obr/min. Their namesakes in the settings
                // table use multiplier 1.0 and carry no unit, so the two sets are not
                // interchangeable.
                wtr.nazwa = "WTR";
                wtr.rozmiar = 8;
                wtr.offset = 0;
                wtr.mnoznik = 0.1;
                wtr.poPrzecinku = 1;
                wtr.jednostka = "ms";

                map.nazwa = "MAP";
                map.rozmiar = 8;
                map.offset = 0;
                map.mnoznik = 0.0167;
                map.poPrzecinku = 2;
                map.jednostka = "Bar";

                rpm.nazwa = "RPM";
                rpm.rozmiar = 8;
                rpm.offset = 0;
                rpm.mnoznik = 100.0;
                rpm.poPrzecinku = 0;
                rpm.jednostka = "obr/min";

                // Unlike the settings field dMapDwtr, which is 8-bit with offset 0 and multiplier
                // 1, this reading is 16-bit with offset 1024 and multiplier 100.0, and its unit is
                // empty.
                dMapdWtr.nazwa = "dMapdWtr";
                dMapdWtr.rozmiar = 16;
                dMapdWtr.offset = 1024;
                dMapdWtr.mnoznik = 100.0;
                dMapdWtr.poPrzecinku = 0;
                dMapdWtr.jednostka = "";

                // The seven descriptors from here to the end are single-bit values with multiplier
                // 1.0, no decimals and no unit, so raw 0 or 1 times the multiplier stays 0 or 1.
                zawor.nazwa = "Zawór";
                zawor.rozmiar = 1;
                zawor.offset = 0;
                zawor.mnoznik = 1.0;
                zawor.poPrzecinku = 0;
                zawor.jednostka = "";

                pompa.nazwa = "Pompa";
                pompa.rozmiar = 1;
                pompa.offset = 0;
                pompa.mnoznik = 1.0;
                pompa.poPrzecinku = 0;
                pompa.jednostka = "";

                emulacja.nazwa = "Emulacja";
                emulacja.rozmiar = 1;
                emulacja.offset = 0;
                emulacja.mnoznik = 1.0;
                emulacja.poPrzecinku = 0;
                emulacja.jednostka = "";

                emulacjaWymuszona.nazwa = "Emulacja wymuszona";
                emulacjaWymuszona.rozmiar = 1;
                emulacjaWymuszona.offset = 0;
                emulacjaWymuszona.mnoznik = 1.0;
                emulacjaWymuszona.poPrzecinku = 0;
                emulacjaWymuszona.jednostka = "";

                kalibracjaPompy.nazwa = "Kalibracja pompy";
                kalibracjaPompy.rozmiar = 1;
                kalibracjaPompy.offset = 0;
                kalibracjaPompy.mnoznik = 1.0;
                kalibracjaPompy.poPrzecinku = 0;
                kalibracjaPompy.jednostka = "";

                kalibracjaCisnienia.nazwa = "Kalibracja ciśnienia";
                kalibracjaCisnienia.rozmiar = 1;
                kalibracjaCisnienia.offset = 0;
                kalibracjaCisnienia.mnoznik = 1.0;
                kalibracjaCisnienia.poPrzecinku = 0;
                kalibracjaCisnienia.jednostka = "";

                loopTest.nazwa = "Loop Test";
                loopTest.rozmiar = 1;
                loopTest.offset = 0;
                loopTest.mnoznik = 1.0;
                loopTest.poPrzecinku = 0;
                loopTest.jednostka = "";
            }
        }

        /// <summary>
        /// Twenty-three descriptors for adjustable values; instead of a unit, each one carries min
        /// and max bounds on the raw number.
        /// </summary>
        public class UstawieniaEmulatoraCisnieniaPaliwa
        {
            public StrukturyDanych.PoleUstawienEmuCisPaliwa emulatorWlaczony;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa trybMoc;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa negacjaPWM;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa emulacjaObciazenia;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa dzielnikRPM;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa progRPM;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa zrodlaSygnalow;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa mnoznikPompy;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa offsetPompy;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa map;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa wtr;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa rpm;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa rpmMap;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa rpmWtr;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa dMapDwtr;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa pominCutOff;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa cisnienieZadane;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa odswiezaniePWM;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa czuloscPompy;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa pwmWyjsciowe;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa pwmMax;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa pwmMin;
            public StrukturyDanych.PoleUstawienEmuCisPaliwa zwlokaWylaczenia;

            public UstawieniaEmulatoraCisnieniaPaliwa()
            {
                // These four on/off options, together with zrodlaSygnalow and pominCutOff below,
                // take a full byte (rozmiar 8) but are limited to 0 or 1 by min and max, whereas
                // the live flags use rozmiar 1.
                emulatorWlaczony.nazwa = "Emulator włączony";
                emulatorWlaczony.rozmiar = 8;
                emulatorWlaczony.offset = 0;
                emulatorWlaczony.mnoznik = 1.0;
                emulatorWlaczony.min = 0;
                emulatorWlaczony.max = 1;
                emulatorWlaczony.poPrzecinku = 0;

                trybMoc.nazwa = "Tryb Moc";
                trybMoc.rozmiar = 8;
                trybMoc.offset = 0;
                trybMoc.mnoznik = 1.0;
                trybMoc.min = 0;
                trybMoc.max = 1;
                trybMoc.poPrzecinku = 0;

                negacjaPWM.nazwa = "Negacja PWM";
                negacjaPWM.rozmiar = 8;
                negacjaPWM.offset = 0;
                negacjaPWM.mnoznik = 1.0;
                negacjaPWM.min = 0;
                negacjaPWM.max = 1;
                negacjaPWM.poPrzecinku = 0;

                emulacjaObciazenia.nazwa = "Emulacja obciążenia";
                emulacjaObciazenia.rozmiar = 8;
                emulacjaObciazenia.offset = 0;
                emulacjaObciazenia.mnoznik = 1.0;
                emulacjaObciazenia.min = 0;
                emulacjaObciazenia.max = 1;
                emulacjaObciazenia.poPrzecinku = 0;

                // A minimum of 1 keeps zero out of the allowed range. The same holds for
                // odswiezaniePWM and czuloscPompy, and each of the three is limited to 1–100.
                dzielnikRPM.nazwa = "Dzielnik RPM";
                dzielnikRPM.rozmiar = 8;
                dzielnikRPM.offset = 0;
                dzielnikRPM.mnoznik = 1.0;
                dzielnikRPM.min = 1;
                dzielnikRPM.max = 100;
                dzielnikRPM.poPrzecinku = 0;

                // The multiplier equals 9.9/64 up to floating-point rounding, so the range 1–64
                // spans about 0.15 to 9.90 at two decimals.
                progRPM.nazwa = "Próg RPM";
                progRPM.rozmiar = 8;
                progRPM.offset = 0;
                progRPM.mnoznik = 0.15468749999999998;
                progRPM.min = 1;
                progRPM.max = 64;
                progRPM.poPrzecinku = 2;

                zrodlaSygnalow.nazwa = "Źródła sygnałów";
                zrodlaSygnalow.rozmiar = 8;
                zrodlaSygnalow.offset = 0;
                zrodlaSygnalow.mnoznik = 1.0;
                zrodlaSygnalow.min = 0;
                zrodlaSygnalow.max = 1;
                zrodlaSygnalow.poPrzecinku = 0;

                // Full 8-bit range 0–255 with multiplier 1.0, so raw and scaled values are equal.
                mnoznikPompy.nazwa = "Mnożnik pompy";
                mnoznikPompy.rozmiar = 8;
                mnoznikPompy.offset = 0;
                mnoznikPompy.mnoznik = 1.0;
                mnoznikPompy.min = 0;
                mnoznikPompy.max = 255;
                mnoznikPompy.poPrzecinku = 0;

                // The only setting with a nonzero offset. Its range 0–2047 needs 11 of the 16
                // bits, and the offset 1024 sits at the middle of that range.
                offsetPompy.nazwa = "Offset pompy";
                offsetPompy.rozmiar = 16;
                offsetPompy.offset = 1024;
                offsetPompy.mnoznik = 1.00;
                offsetPompy.min = 0;
                offsetPompy.max = 2047;
                offsetPompy.poPrzecinku = 0;

                // The six entries from map through dMapDwtr are identical apart from their labels:
                // 8 bits, offset 0, multiplier 1, range 0–255.
                map.nazwa = "Map";
                map.rozmiar = 8;
                map.offset = 0;
                map.mnoznik = 1.0;
                map.min = 0;
                map.max = 255;
                map.poPrzecinku = 0;

                wtr.nazwa = "Wtr";
                wtr.rozmiar = 8;
                wtr.offset = 0;
                wtr.mnoznik = 1.0;
                wtr.min = 0;
                wtr.max = 255;
                wtr.poPrzecinku = 0;

                rpm.nazwa = "Rpm";
                rpm.rozmiar = 8;
                rpm.offset = 0;
                rpm.mnoznik = 1.0;
                rpm.min = 0;
                rpm.max = 255;
                rpm.poPrzecinku = 0;

                rpmMap.nazwa = "Rpm  * Map";
                rpmMap.rozmiar = 8;
                rpmMap.offset = 0;
                rpmMap.mnoznik = 1.0;
                rpmMap.min = 0;
                rpmMap.max = 255;
                rpmMap.poPrzecinku = 0;

                rpmWtr.nazwa = "Rpm * Wtr";
                rpmWtr.rozmiar = 8;
                rpmWtr.offset = 0;
                rpmWtr.mnoznik = 1.0;
                rpmWtr.min = 0;
                rpmWtr.max = 255;
                rpmWtr.poPrzecinku = 0;

                dMapDwtr.nazwa = "dMap / dWtr";
                dMapDwtr.rozmiar = 8;
                dMapDwtr.offset = 0;
                dMapDwtr.mnoznik = 1;
                dMapDwtr.min = 0;
                dMapDwtr.max = 255;
                dMapDwtr.poPrzecinku = 0;

                pominCutOff.nazwa = "Pomić CutOff";
                pominCutOff.rozmiar = 8;
                pominCutOff.offset = 0;
                pominCutOff.mnoznik = 1;
                pominCutOff.min = 0;
                pominCutOff.max = 1;
                pominCutOff.poPrzecinku = 0;

                // Uses the same 0.00504 multiplier as the live pressure readings, so the raw
                // limits 10 and 1010 give about 0.05 and 5.09 at two decimals (1010 × 0.00504 =
                // 5.0904).
                cisnienieZadane.nazwa = "Ciśnienie zadane";
                cisnienieZadane.rozmiar = 16;
                cisnienieZadane.offset = 0;
                cisnienieZadane.mnoznik = 0.00504;
                cisnienieZadane.min = 10;
                cisnienieZadane.max = 1010;
                cisnienieZadane.poPrzecinku = 2;

                odswiezaniePWM.nazwa = "Odświeżanie PWM";
                odswiezaniePWM.rozmiar = 8;
                odswiezaniePWM.offset = 0;
                odswiezaniePWM.mnoznik = 1.0;
                odswiezaniePWM.min = 1;
                odswiezaniePWM.max = 100;
                odswiezaniePWM.poPrzecinku = 0;

                czuloscPompy.nazwa = "Czułość pompy";
                czuloscPompy.rozmiar = 8;
                czuloscPompy.offset = 0;
                czuloscPompy.mnoznik = 1.0;
                czuloscPompy.min = 1;
                czuloscPompy.max = 100;
                czuloscPompy.poPrzecinku = 0;

                // The PWM settings share the live PWM multiplier 100.0/1023.0. pwmWyjsciowe allows
                // the full 0–1023, which is 0.0 to 100.0 at one decimal.
                pwmWyjsciowe.nazwa = "PWM wyjściowe";
                pwmWyjsciowe.rozmiar = 16;
                pwmWyjsciowe.offset = 0;
                pwmWyjsciowe.mnoznik = 100.0 / 1023.0;
                pwmWyjsciowe.min = 0;
                pwmWyjsciowe.max = 1023;
                pwmWyjsciowe.poPrzecinku = 1;

                // The pwmMax range 600–1023 (about 58.7–100.0) and the pwmMin range 0–400
                // (0.0–39.1) do not overlap, so any pair of values inside those ranges keeps the
                // minimum below the maximum.
                pwmMax.nazwa = "PWM Max";
                pwmMax.rozmiar = 16;
                pwmMax.offset = 0;
                pwmMax.mnoznik = 100.0 / 1023.0;
                pwmMax.min = 600;
                pwmMax.max = 1023;
                pwmMax.poPrzecinku = 1;

                pwmMin.nazwa = "PWM Min";
                pwmMin.rozmiar = 16;
                pwmMin.offset = 0;
                pwmMin.mnoznik = 100.0 / 1023.0;
                pwmMin.min = 0;
                pwmMin.max = 400;
                pwmMin.poPrzecinku = 1;

                // With multiplier 0.1, the raw range 0–100 spans 0.0 to 10.0 at one decimal place.
                zwlokaWylaczenia.nazwa = "Zwłoka wyłączenia";
                zwlokaWylaczenia.rozmiar = 8;
                zwlokaWylaczenia.offset = 0;
                zwlokaWylaczenia.mnoznik = 0.1;
                zwlokaWylaczenia.min = 0;
                zwlokaWylaczenia.max = 100;
                zwlokaWylaczenia.poPrzecinku = 1;
            }
        }
    }
}
