/*
 * Builds one Komunikacja and keeps the pressure emulator it created. That emulator was handed the
 * same Komunikacja, so both fields share one serial link.
 */
namespace EmulatorCisnieniaPaliwa.JALROVIK {
    public class Urzadzenia {
        public Komunikacja komunikacja;
        public EmulatorCisnieniaPaliwa Urzadzenie_emulatorCisnieniaPaliwa;

        public Urzadzenia() {
            komunikacja = new Komunikacja();
            Urzadzenie_emulatorCisnieniaPaliwa = komunikacja.ObjektEmulatoraCisnieniaPaliwa();
        }

        public void zmienParametry(int liczba, string napis) {
        }
    }
}
