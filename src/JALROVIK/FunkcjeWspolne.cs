/*
 * Helpers for a byte-frame protocol: a chained, keyed byte scrambler over the data area of a
 * frame, an 8-bit additive checksum, array joining and a raw-memory copy from bytes into a layout
 * struct. kodujDane and dekodujDane undo each other when given the same seed byte and data length.
 * Both change the passed array in place and return that same array.
 */
using System;

namespace EmulatorCisnieniaPaliwa.JALROVIK
{
    public class FunkcjeWspolne
    {
        public byte[] dekodujDane(byte[] ramka)
        {
            // Each data byte is rotated left one bit, then XORed with (previous ciphertext byte ×
            // 179 + i + 107) truncated to a byte. t saves the ciphertext because the chain
            // continues from it, not from the decoded result.
            int j = (int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_DANE;
            byte d = ramka[(int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_LOSOWY];
            for (int i = 0; i < ramka[(int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_DLUGOSC] - 10; i++)
            {
                byte t = ramka[j + i];
                ramka[j + i] = (byte)((ramka[j + i] << 1) | (ramka[j + i] >> 7));
                ramka[j + i] = (byte)(ramka[j + i] ^ (d * 179 + i + 107));
                d = t;
            }
            return ramka;
        }

        public byte[] kodujDane(byte[] ramka)
        {
            int j = (int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_DANE;
            byte d = ramka[(int)POZYCJA_BAJTU_W_RAMCE.KOM_RAMKA_LOSOWY];
            byte[] bytes = new byte[10];
            Array.Copy(ramka, 0, bytes, 0, 10);
            StrukturyDanych.NaglowekRamki naglowekRamki = ZTablicyDanychDoStruktury<StrukturyDanych.NaglowekRamki>(bytes);

            // Reverse order of decoding: XOR first, then rotate right, chaining on the new
            // ciphertext byte. A length of 10 or less skips the loop.
            for (int i = 0; i < naglowekRamki.dlugosc - 10; i++)
            {
                ramka[j + i] = (byte)(ramka[j + i] ^ (d * 179 + i + 107));
                ramka[j + i] = (byte)((ramka[j + i] >> 1) | (ramka[j + i] << 7));
                d = ramka[j + i];
            }

            return ramka;
        }

        public bool sprawdzSume(byte[] ramka)
        {
            byte suma = 0;
            for (int i = 0; i < ramka.Length; i++)
            {
                suma = (byte)(suma + ramka[i]);
            }
            if (suma == 0)
            {
                return true;
            }
            return false;
        }

        public byte zwrocSumeKontrolna(byte[] ramka)
        {
            byte suma = 0;
            for (int i = 0; i < ramka.Length; i++)
            {
                suma = (byte)(suma + ramka[i]);
            }
            // Two's-complement negation: bytes summing to 0x37 give 0xC9, and 0x37 + 0xC9 wraps to
            // 0, which is the condition sprawdzSume checks for.
            suma = (byte)(~suma + 1);
            return suma;
        }

        public byte[] polaczoneRamki(byte[] ramka1, byte[] ramka2)
        {
            byte[] polaczoneTablice = new byte[ramka1.Length + ramka2.Length];
            for (int i = 0; i < ramka1.Length; i++)
            {
                polaczoneTablice[i] = ramka1[i];
            }
            for (int i = 0; i < ramka2.Length; i++)
            {
                polaczoneTablice[i + ramka1.Length] = ramka2[i];
            }

            return polaczoneTablice;
        }

        public T ZTablicyDanychDoStruktury<T>(byte[] bytes)
        {
            // Pinning keeps the array from moving while PtrToStructure reads it, and the array
            // must hold at least the struct's size.
            System.Runtime.InteropServices.GCHandle gch = System.Runtime.InteropServices.GCHandle.Alloc(bytes, System.Runtime.InteropServices.GCHandleType.Pinned);
            T struktura = (T)System.Runtime.InteropServices.Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(T));
            gch.Free();
            return struktura;
        }

        public void wgrajFirmware()
        {
        }
    }
}
