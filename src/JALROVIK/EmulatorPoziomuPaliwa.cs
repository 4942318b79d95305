/*
 * Declares an empty public class holding no state and no behaviour.
 */
namespace EmulatorCisnieniaPaliwa.JALROVIK {
    public class EmulatorPoziomuPaliwa {

        public EmulatorPoziomuPaliwa( ) {
        }
    }
}
