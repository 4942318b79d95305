/*
 * Keeps the Komunikacja object handed to its constructor in a private field.
 */
namespace EmulatorCisnieniaPaliwa.JALROVIK
{
    class Centralka
    {
        Komunikacja komunikacja;

        public Centralka(Komunikacja komunikacja)
        {
            this.komunikacja = komunikacja;
        }

        public void testBuzzera()
        {

        }

    }
}
