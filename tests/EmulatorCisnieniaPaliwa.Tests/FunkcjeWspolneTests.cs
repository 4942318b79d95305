/*
 * Checks the FunkcjeWspolne frame-coding round trip: a 10-byte header with a 7-byte payload is
 * encoded, gets its checksum, passes sprawdzSume, fails it after one payload byte changes, and
 * decodes back to the payload.
 */
using EmulatorCisnieniaPaliwa.JALROVIK;
using Xunit;

namespace EmulatorCisnieniaPaliwa.Tests
{
    public class FunkcjeWspolneTests
    {
        [Fact]
        public void ZakodowanaRamkaZSumaPrzechodziSprawdzenieIDekodujeSieDoDanych()
        {
            var f = new FunkcjeWspolne();
            byte[] dane = { 1, 2, 3, 200, 255, 0, 77 };
            byte[] ramka = f.polaczoneRamki(
                new byte[] { 0x55, 0x07, 1, 7, (byte)(10 + dane.Length), 0, 0, 0, 0x3C, 0 }, dane);

            // The test expects kodujDane to change ramka itself, since its return value is
            // dropped; the checksum is then taken over the encoded bytes.
            f.kodujDane(ramka);
            Assert.NotEqual(dane, ramka[10..]);
            ramka[9] = f.zwrocSumeKontrolna(ramka);
            Assert.True(f.sprawdzSume(ramka));

            byte[] zmieniona = (byte[])ramka.Clone();
            zmieniona[12]++;
            Assert.False(f.sprawdzSume(zmieniona));

            Assert.Equal(dane, f.dekodujDane(ramka)[10..]);
        }
    }
}
