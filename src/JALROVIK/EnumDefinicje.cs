/*
 * Defines the constants of a framed communication protocol and of device information: the frame
 * start byte, frame status codes, header byte offsets, command codes and sender or receiver
 * identifiers, plus codes for manufacturer, program status, program type and calibration stage.
 */
namespace EmulatorCisnieniaPaliwa.JALROVIK
{
    /// <summary>
    /// Only this enum is backed by byte, so a plain cast of KOM_ZNAK_START gives the single start
    /// byte 0x55.
    /// </summary>
    enum Definicje : byte
    {
        KOM_ZNAK_START = 0x55
    }

    /// <summary>
    /// The values run from 0 to 5 without gaps.
    /// </summary>
    enum STATUS_RAMKI
    {
        KOM_RAMKA_STATUS_POPRAWNY=0,
        KOM_RAMKA_STATUS_NIEWSPIERANY=1,
        KOM_RAMKA_STATUS_NIEAKTYWNY=2,
        KOM_RAMKA_STATUS_BLAD_DANYCH=3,

        KOM_RAMKA_STATUS_BRAK_KOMUNIKACJI=4,
        KOM_RAMKA_STATUS_BRAK_SIECI = 5
    }


    /// <summary>
    /// Offsets count from the start byte at 0, and no member names offset 5. Payload data begins at
    /// offset 10, right after the ten header bytes at offsets 0 to 9.
    /// </summary>
    enum POZYCJA_BAJTU_W_RAMCE
    {
        KOM_RAMKA_START = 0,
        KOM_RAMKA_ROZKAZ = 1,
        KOM_RAMKA_NADAWCA = 2,
        KOM_RAMKA_ODBIORCA = 3,
        KOM_RAMKA_DLUGOSC = 4,
        KOM_RAMKA_STATUS = 6,
        KOM_RAMKA_SESJA = 7,
        KOM_RAMKA_LOSOWY = 8,
        KOM_RAMKA_SUMA = 9,
        KOM_RAMKA_DANE = 10
    }

    public enum FIRMA
    {
        INFO_STER_PRODUKCJA_FIRMA_ZAREZERWOWANY = 0,
        INFO_STER_PRODUKCJA_FIRMA_JALROVIK = 1,
        INFO_STER_PRODUKCJA_FIRMA_JALROVIK_RU200 = 2,
        INFO_STER_PRODUKCJA_FIRMA_TALMELOR = 3,
        INFO_STER_PRODUKCJA_FIRMA_APOLLO = 4,
        INFO_STER_PRODUKCJA_FIRMA_JALROVIK_EKO = 5,
        INFO_STER_PRODUKCJA_FIRMA_HMS = 6,
        INFO_STER_PRODUKCJA_FIRMA_SAVER = 7
    }


    public enum ETAPY_KALIBRACJI
    {
        ETAP0=0,
        /// <summary>
        /// Members after ETAP0 take implicit values, so ETAP1 through ETAP5 are 1 through 5.
        /// </summary>
        ETAP1,
        ETAP2,
        ETAP3,
        ETAP4,
        ETAP5,
    }


    public enum ROZKAZ
    {
        KOM_RAMKA_ROZKAZ_RESET=0x00,
        KOM_RAMKA_ROZKAZ_BOOT=0x01,
        KOM_RAMKA_ROZKAZ_FLASH=0x02,
        KOM_RAMKA_ROZKAZ_BAUD=0x03,
        KOM_RAMKA_ROZKAZ_FABR=0x04,
        KOM_RAMKA_ROZKAZ_HWINFO=0x05,
        KOM_RAMKA_ROZKAZ_SWINFO=0x06,
        KOM_RAMKA_ROZKAZ_STATUS=0x07,
        KOM_RAMKA_ROZKAZ_KONFIG=0x08,
        /// <summary>
        /// The codes from 0x80 upward are kept apart from the general codes 0x00 to 0x08.
        /// </summary>
        KOM_RAMKA_ROZKAZ_KALIBRACJA_CISNIENIA=0x80,
        KOM_RAMKA_ROZKAZ_EMULACJA = 0x81,
        KOM_RAMKA_ROZKAZ_KALIBRACJA_POMPY=0x82,
        KOM_RAMKA_ROZKAZ_TEST =0x83
    }

    public enum STATUS_PROGRAMU
    {
        INFO_STER_PROGRAM_STATUS_POPRAWNY =0,
        INFO_STER_PROGRAM_STATUS_BRAK_PROGRAMU=1,
        INFO_STER_PROGRAM_STATUS_BLAD_SUMY=2,
        INFO_STER_PROGRAM_STATUS_BLAD_PROGRAMU=3,
    }

    public enum TYP_PROGRAMU
    {
        INFO_STER_PROGRAM_TYP_BOOTLOADER=0,
        INFO_STER_PROGRAM_TYP_GLOWNY=1,
        INFO_STER_PROGRAM_TYP_TESTOWY=2,
        INFO_STER_PROGRAM_TYP_OSCYLOSKOP=3,
    }


    public enum NADAWCA_ODBIORCA
    {
        KOM_RAMKA_ID_ROZGL      = 0x00,
        KOM_RAMKA_ID_PC         = 0x01,
        KOM_RAMKA_ID_MASTER     = 0x02,
        KOM_RAMKA_ID_SLAVE      = 0x03,
        KOM_RAMKA_ID_CENT       = 0x04,
        KOM_RAMKA_ID_OBD        = 0x05,
        KOM_RAMKA_ID_EMU_POZ    = 0x06,
        KOM_RAMKA_ID_EMU_PMP    = 0x07,
        KOM_RAMKA_ID_LUBR       = 0x08,
        KOM_RAMKA_ID_TECHTRONIC = 0x09,
        KOM_RAMKA_ID_REJESTRATOR = 0x0A,
        KOM_RAMKA_ID_TESTER     = 0x0B
    }
}
