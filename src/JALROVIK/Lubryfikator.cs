/*
 * Declares an internal class with only an empty parameterless constructor.
 */
namespace EmulatorCisnieniaPaliwa.JALROVIK
{
    class Lubryfikator
    {

        public Lubryfikator()
        {
        }

    }
}
