/*
 * Shows the device's firmware build date and version in a WPF window, and runs a firmware upload
 * from it. The constructor subscribes to the device's flash-frame confirmation event. Each
 * reported percentage updates a label and a progress bar on the UI thread, and a success grid
 * appears at 100. The upload button puts the device into bootloader mode, then asks for
 * confirmation and an .img file. A chosen file starts the upload; declining or cancelling sends
 * the device back to program mode. Mouse handlers drag the window by its title bar or close it.
 */
using EmulatorCisnieniaPaliwa.JALROVIK;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace EmulatorCisnieniaPaliwa
{
    /// <summary>
    /// Logika interakcji dla klasy InfoOUrzadzeniu.xaml
    /// </summary>
    public partial class InfoOUrzadzeniu : System.Windows.Window
    {
        /// <summary>
        /// The device collection passed to the constructor; handlers reach the emulator and the
        /// communication object through it.
        /// </summary>
        Urzadzenia urzadzenia;
        JALROVIK.EmulatorCisnieniaPaliwa emulator;
        /// <summary>
        /// Set by a single left press in label_MouseDown; label_MouseUp_1 closes the window only
        /// when it is set.
        /// </summary>
        bool mouseDown;
        public InfoOUrzadzeniu(Urzadzenia urzadzenia)
        {
            InitializeComponent();

            this.urzadzenia = urzadzenia;
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.PotwierdzenieRamkiFlash += new JALROVIK.EmulatorCisnieniaPaliwa.PotwierdzenieRamkiFlashDelegat(Urzadzenie_emulatorCisnieniaPaliwa_PotwierdzenieRamkiFlash);
            // A closed window leaves the event, so the device does not keep it alive.
            Closed += (s, e) => urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.PotwierdzenieRamkiFlash -= Urzadzenie_emulatorCisnieniaPaliwa_PotwierdzenieRamkiFlash;

            // The same emulator instance as urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa, kept
            // here for reading the software info.
            emulator = urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa;

            // Any exception while reading the software info is swallowed, so the labels keep their
            // XAML content and the window still opens.
            try
            {
                labelDataKompilacjiWartosc.Content = emulator.infoOSoftware.dataKompilacji().ToString();

                labelWersjaFirmwareWartosc.Content = emulator.infoOSoftware.wersjaFirmware();
            }
            catch (Exception) { }

            ApplyLanguage();
        }
        /// <summary>
        /// Given a culture name, this switches the current thread's culture first. Only the exact
        /// string "en-US" selects English; any other culture, such as "en-GB" or "pl-PL", gets
        /// Polish. Each call adds another merged dictionary.
        /// </summary>
        private void ApplyLanguage(string cultureName=null)
        {
            if(cultureName!=null)
            Thread.CurrentThread.CurrentCulture= new CultureInfo(cultureName);
            ResourceDictionary rd = new ResourceDictionary();
            var kultura = Thread.CurrentThread.CurrentCulture.ToString();
            if (kultura == "en-US")
            {
                rd.Source = new Uri("..\\Languages\\English.xaml", UriKind.Relative);
            }
            else
            {
                rd.Source = new Uri("..\\Languages\\Polski.xaml", UriKind.Relative);
            }
            this.Resources.MergedDictionaries.Add(rd);
        }
        private void Urzadzenie_emulatorCisnieniaPaliwa_PotwierdzenieRamkiFlash(double procentPostepu)
        {
            // Invoke runs the update on the window's dispatcher thread and blocks the caller until
            // it finishes.
            Dispatcher.Invoke(new Action(() =>
            {
                // The "0" format rounds to a whole number, so 42.6 shows as "43 %".
                labelProcentPostepu.Content = procentPostepu.ToString("0") + " %";
                progressBarPostep.Value = procentPostepu;

                // This is an exact comparison, so 99.7 displays "100 %" but does not reveal the
                // success grid.
                if(procentPostepu == 100)
                {
                    gridSukces.Visibility = Visibility.Visible;
                }
                
            }));

        }

        private void buttonWgrajFirmware_Click(object sender, RoutedEventArgs e)
        {
            // Bootloader mode is entered before the question is asked. Every branch below either
            // starts the upload or calls PrzejdzWProgram to leave bootloader mode.
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.PrzejdzWBootloader();

            string sMessageBoxText = "Czy na pewno kontynuować?";
            string sCaption = "Ostrzeżenie";

            MessageBoxButton btnMessageBox = MessageBoxButton.YesNo;
            
            MessageBoxResult rsltMessageBox = System.Windows.MessageBox.Show(sMessageBoxText, sCaption, btnMessageBox);

            switch (rsltMessageBox)
            {
                case MessageBoxResult.Yes:
                    OpenFileDialog dlg = new OpenFileDialog();
                    dlg.DefaultExt = ".img";
                    dlg.Filter = "Obraz  (*.img)|*.img";

                    bool? result = dlg.ShowDialog();

                    if (result == true)
                        urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.wgrywanieFirmware(dlg.FileName);
                    else
                        urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.PrzejdzWProgram();
                    break;

                case MessageBoxResult.No:
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.PrzejdzWProgram();
                    break;
            }
             
        }

        private void buttonFlashDotarl_Click(object sender, RoutedEventArgs e)
        {
            // Sets the communication object's czyFlashDotarl flag straight from the UI.
            urzadzenia.komunikacja.czyFlashDotarl = true;
        }


        private void pasekTytulowy_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which holds in this left-button-down
            // handler.
            DragMove();
        }

        private void label_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        private void label_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void label_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void label_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void label_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Only a single left click arms the close. A double click's second press has ClickCount 2
        /// and leaves the flag as it is.
        /// </summary>
        private void label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                if (e.ClickCount == 1)
                    mouseDown = true;
        }

        private void label_MouseUp_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (mouseDown)
            {
                this.Close();
            }
        }

        private void button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Closing the window also triggers the Closed handler, which unsubscribes from the
        /// progress event.
        /// </summary>
        private void buttonZamknij_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
