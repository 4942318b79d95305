/*
 * Holds a Komunikacja and exposes two properties that raise PropertyChanged only when the assigned
 * value differs. For odebraneDane the comparison is by array reference, so changing an array in
 * place raises nothing. szukanieSterownika calls Polacz for every port name in turn. Each call
 * closes the port opened before it, so the last port listed is the one left open, and an exception
 * from Open ends the loop.
 */
using System;
using System.Windows.Threading;
using System.IO.Ports;

namespace EmulatorCisnieniaPaliwa.JALROVIK {
    class Sterownik : System.ComponentModel.INotifyPropertyChanged {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private int _dlugoscRamki;
        private byte[] _odebraneDane;

        /// <summary>
        /// Raises nothing when no handler is attached.
        /// </summary>
        protected void AktualizacjaZmiennej(String NazwaZmiennej) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(NazwaZmiennej));
            }
        }

        public int dlugoscRamki {
            get { return _dlugoscRamki; }
            set {
                if (value != _dlugoscRamki) {
                    _dlugoscRamki = value;
                    AktualizacjaZmiennej("dlugoscRamki");
                }
            }
        }

        public byte[] odebraneDane {
            get { return _odebraneDane; }
            set {
                if (value != _odebraneDane) {
                    _odebraneDane = value;
                    AktualizacjaZmiennej("odebraneDane");
                }
            }
        }

        private SerialPort serialPort = new SerialPort();
        public DispatcherTimer ciaglePytanieOBiezace;
        public DispatcherTimer timer2;
        public DispatcherTimer timer3;

        Komunikacja komunikacja;

        public Sterownik(Komunikacja komunikacja) {
            this.komunikacja = komunikacja;
        }

        public void szukanieSterownika() {
            foreach (string port in SerialPort.GetPortNames()) {
                komunikacja.Polacz(port);
            }
        }

        private void Timer3_Tick(object sender, EventArgs e) {
            
        }

        private void Timer2_Tick(object sender, EventArgs e) {
        }

        private void ciaglePytanieOBiezace_Tick(object sender, EventArgs e) {
        }
    }
}
