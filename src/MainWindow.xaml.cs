/*
 * Runs the main window of a serial-port configurator for a fuel-pressure emulator. The constructor
 * creates the device and link objects, subscribes to their events and can reconnect to the last
 * saved port. Configuration received from the device fills the sliders and check boxes. Edits go
 * back into the device's konfiguracja and are sent with UstawNowaKonfiguracje, for sliders only
 * when the mouse is released. A staged calibration is driven by progress events that prompt the
 * user before each stage, and the window also sends firmware blocks one click at a time and
 * switches between Polish and English resource dictionaries.
 */
namespace EmulatorCisnieniaPaliwa
{
    using EmulatorCisnieniaPaliwa.JALROVIK;
    using static EmulatorCisnieniaPaliwa.JALROVIK.StrukturyDanych;
    using System;
    using System.IO.Ports;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using Properties;
    using System.Threading;
    using System.Globalization;

    /// <summary>
    /// Logika interakcji dla klasy MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Device and link objects that every handler reaches the device through; it is null until
        /// the constructor assigns it after InitializeComponent, which is why the slider handlers
        /// test it before use.
        /// </summary>
        public JALROVIK.Urzadzenia urzadzenia;
        private EmulatoraCisnieniaPaliwa_Konfiguracja konfiguracja;
        /// <summary>
        /// Supplies the multipliers that turn raw slider values into the numbers shown in the
        /// slider labels; it is created in the constructor after the device objects.
        /// </summary>
        private ParametryWartosci parametry = null;
        /// <summary>
        /// Set only by the connection-status event; menuPolacz_Click reads it to decide between
        /// connecting and disconnecting.
        /// </summary>
        private bool czyPolaczony = false;                                                                          //zmienna używana jako informacja zwrotna dla połączenia, wymagana w interakcji z przyciskiem
        private string wybranySerialPort = null;                                                                    //informacja o porcie komunikacyjnym zapamiętywana jest tutaj
        /// <summary>
        /// True once the user has accepted the prompt for the running calibration stage; while
        /// false, the next progress report of a prompting stage asks again, and cancelling, the
        /// valve event, finishing or a stage reaching 100% clear it.
        /// </summary>
        bool czyMogekolejnyEtap = false;
        /// <summary>
        /// Index of the next firmware block to send; only buttonPaczkaFirmware_Click changes it, by
        /// one per click.
        /// </summary>
        int numerPaczkiFirmware = 0;
        /// <summary>
        /// One flag shared by all sliders: a press on any slider sets it and the next release on a
        /// slider clears it, so configuration is sent only after a press and release were both
        /// seen.
        /// </summary>
        bool mouseDown = false;
        #region Tworzenie programu

        /// <summary>
        /// InitializeComponent must run first so the named controls exist; the device is created,
        /// events are hooked and the chart is wired before any auto-connect, so the first data from
        /// the link already has listeners.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();                                                                                  //niezbędne komendy po stworzeniu nowego obiektu klasy
            urzadzenia = new JALROVIK.Urzadzenia();       
            // Device and link events are subscribed here; the handlers below marshal onto the UI
            // thread with Dispatcher.Invoke because the events can arrive from the serial side.
            // The link handlers do not wait (InvokeAsync): the send tick raises that event while
            // it holds the command queue, which a click on the UI thread may be waiting for.
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.OdbiorKonfiguracji +=
                        new EmulatorCisnieniaPaliwa.OdbiorKonfiguracjiDelegat(Urzadzenie_emulatorCisnieniaPaliwa_NaOdbiorKonfiguracji);
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.OdbiorParametrowBiezacych +=
                        new EmulatorCisnieniaPaliwa.OdbiorParametrowBiezacychDelegat(Urzadzenie_emulatorCisnieniaPaliwa_NaOdbiorParametrowBiezacych);
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.PostepKalibracji +=
                        new EmulatorCisnieniaPaliwa.PostepKalibracjiDelegat(Urzadzenie_emulatorCisnieniaPaliwa_PostepKalibracji);
            urzadzenia.komunikacja.ZmianaStatusuPolaczenia +=
                        new Komunikacja.ZmianaStatusuPolaczeniaDelegat(Komunikacja_ZmianaStatusuPolaczenia);
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.ZalaczenieZaworu +=
                        new EmulatorCisnieniaPaliwa.ZalaczenieZaworuDelegat(Urzadzenie_emulatorCisnieniaPaliwa_ZalaczenieZaworu);

            // The chart control gets the same device and link objects, so it plots data from the
            // connection this window opens.
            wykresy.emulatorCisnieniaPaliwa = urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa;
            wykresy.komunikacja = urzadzenia.komunikacja;

            parametry = new ParametryWartosci();
            if (Settings.Default.autoLaczenie)
            {
                // Auto-connect reuses the last saved port with 19200 baud and odd parity, the same
                // settings menuPolacz_Click uses, so both paths must be changed together. A saved
                // port that is gone or busy leaves the program unconnected.
                try
                {
                    urzadzenia.komunikacja.Polacz(Settings.Default.OstatniCOM, 19200, Parity.Odd);
                    // Continuous polling starts only after Polacz returns without throwing, with
                    // the same argument menuPolacz_Click uses.
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.CiaglePytanieOBiezaceStart(45);
                    wykresy.wykresStart();                                                                          //uruchom wykres po połączeniu
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Nie można otworzyć portu", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // The check box mirrors the saved setting even when the port failed to open, so
                // the setting stays on for the next start.
                checkAutomatyczneLaczenie.IsChecked = true;
            }
            else
            {
                checkAutomatyczneLaczenie.IsChecked = false;
            }
            // Called without a culture, it keeps the thread's current culture and only loads the
            // matching dictionary and menu check marks.
            ApplyLanguage();
            if(!urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.czyKalibracja)                                        //jeżeli nie rozpoczeto kalibracji blokuj przycisk 'zakoncz'
                buttonZakoncz.IsEnabled = false;
        }

        /// <summary>
        /// Optionally switches the UI thread's CurrentCulture, then merges the language dictionary
        /// for that culture and updates the check marks in the language menu; CurrentCulture also
        /// drives the number formatting in the slider labels.
        /// </summary>
        private void ApplyLanguage(string cultureName = null)
        {
            if (cultureName != null)
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureName);
            }
            var dict = new ResourceDictionary();
            var nazwaKultury = Thread.CurrentThread.CurrentCulture.ToString();
            // Only the exact name "en-US" selects English; every other culture, including other
            // English ones, loads the Polish dictionary.
            if (nazwaKultury == "en-US")
            {
                dict.Source = new Uri($"..\\Languages\\English.xaml", UriKind.Relative);
            }
            else
            {
                dict.Source = new Uri($"..\\Languages\\Polski.xaml", UriKind.Relative);
            }

            // Each call adds a further dictionary, and WPF searches merged dictionaries from last
            // to first, so the newest language wins for keys such as idleSpeed used in the
            // calibration labels.
            Resources.MergedDictionaries.Add(dict);
            foreach (var item in languageMenuItem.Items)
            {
                MenuItem menuItem = item as MenuItem;
                // Each menu item's Tag holds a culture name, so the item whose Tag equals the
                // current culture name, for example "en-US", gets the check mark and the rest are
                // cleared.
                if(menuItem.Tag.ToString() == Thread.CurrentThread.CurrentCulture.Name)
                {
                    menuItem.IsChecked = true;
                }else
                {
                    menuItem.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Returns the calibration controls to their idle state the same way buttonZakoncz_Click
        /// does, but without calling ZakonczKalibracje on the device.
        /// </summary>
        private void Urzadzenie_emulatorCisnieniaPaliwa_ZalaczenieZaworu(bool czyZalaczony)
        {
            MessageBox.Show("Samochód jest zasilany LPG. Kalibracja jest możliwa tylko na benzynie.", "Kalibracja przerwana", MessageBoxButton.OK, MessageBoxImage.Hand);
            Dispatcher.Invoke(() =>
            {
                buttonZakoncz.IsEnabled = false;
                buttonRozpocznij.IsEnabled = true;
                gridKalibracja1.IsEnabled = true;
                czyMogekolejnyEtap = false;
                checkBoxWolne.IsEnabled = true;
                checkBoxJazda.IsEnabled = true;
                progressKalibracjaWTrasie.IsIndeterminate = false;
            });
        }

        private void Komunikacja_ZmianaStatusuPolaczenia(bool czyPolaczony)                                      //zdarzenie wywoływane podczas zmiany połączenia
        {
            // The field is written before the UI update is queued, so menuPolacz_Click sees the
            // new state even before the menu header changes.
            this.czyPolaczony = czyPolaczony;
            Dispatcher.InvokeAsync(() =>
            {
                if (czyPolaczony) menuPolacz.Header = "Rozłącz";                                        //zmiana napisów na przyciskach
                else menuPolacz.Header = "Połącz";
            });
        }

        /// <summary>
        /// Receives the stage and its progress, normally 0 to 100, and updates the matching bar,
        /// label and tick or cross image. Because Dispatcher.Invoke is synchronous, the thread
        /// raising the event waits until any stage prompt shown here is closed.
        /// </summary>
        private void Urzadzenie_emulatorCisnieniaPaliwa_PostepKalibracji(ETAPY_KALIBRACJI etapKalibracji, int postepEtapu)
        {
            Dispatcher.Invoke(() =>
            {
                switch (etapKalibracji)
                {
                    // Resets all three idle-stage bars to the reported value with a cross, for
                    // example 0 gives "Wolne obroty: 0%"; this stage writes fixed Polish text
                    // while the later stages take the label prefix from the language dictionary.
                    case ETAPY_KALIBRACJI.ETAP0:
                        progressWolneObroty.Value = postepEtapu;
                        labelWolne.Content = "Wolne obroty: " + postepEtapu.ToString() + "%";
                        imageWolneObroty.Source = new System.Windows.Media.Imaging.BitmapImage(new
								Uri(@"images/cross.png", UriKind.Relative));
                        progressPrzegazowanie.Value = postepEtapu;
                        labelPrzegazuj.Content = "Przegazowanie auta: " + postepEtapu.ToString() + "%";
                        imagePrzegazowanieAuta.Source = new System.Windows.Media.Imaging.BitmapImage(new
								Uri(@"images/cross.png", UriKind.Relative));
                        progressKalibracjaPompy.Value = postepEtapu;
                        labelKalibracjaPompy.Content = "Kalibracja pompy: " + postepEtapu.ToString() + "%";
                        imageKalibracjaPompy.Source = new System.Windows.Media.Imaging.BitmapImage(new
								Uri(@"images/cross.png", UriKind.Relative));
                        break;
                    case ETAPY_KALIBRACJI.ETAP1:
                        // The first report of the stage prompts the user: czyKalibracja is false
                        // while the dialog is open and becomes true only on OK, and the flag stops
                        // further reports of this stage from asking again.
                        if (!czyMogekolejnyEtap)
                        {
                            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.czyKalibracja = false;
							if (MessageBox.Show("Pozostaw auto na jałowych obrotach. Wciśnięcie przysciku 'OK' rozpocznie ten etap kalibracji. Wciśnięcie przycisku 'Anuluj' spowoduje przerwanie całej kalibracji",
								"Kalibracja na jałowych obrotach", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) ==
                                MessageBoxResult.OK)
                            {
                                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.czyKalibracja = true;
                                czyMogekolejnyEtap = true;
                            }
                            else                                                                        //wciśnięto anuluj
                            {
                                // Cancel ends the whole calibration; the handler ignores its event
                                // arguments, so null is passed.
                                buttonZakoncz_Click(this, null);
                            }
                        }
                        progressWolneObroty.Value = postepEtapu;
                        labelWolne.Content = Resources["idleSpeed"] + ": " + postepEtapu.ToString() + "%";
                        // Only exactly 100 gives the tick; the prompt for the rev-up stage appears
                        // at once, and accepting it sets the flag that the ETAP2 reports then find
                        // true, so they do not ask again. Any lower value, for example 99, shows a
                        // cross.
                        if (postepEtapu == 100)
                        {
                            imageWolneObroty.Source = new System.Windows.Media.Imaging.BitmapImage(new
								Uri(@"images/tick.png", UriKind.Relative));
                            czyMogekolejnyEtap = false;
                            if (!czyMogekolejnyEtap)
                            {
                                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.czyKalibracja = false;
								if (MessageBox.Show("Podczas tego etapu przegazuj kilkukrotnie auto. Patrz na pasek postępu 'Przegazowanie auta'. Po uzyskaniu 100% przerwij przegazowanie auta. Wciśnięcie przysciku 'OK' rozpocznie ten etap kalibracji. Wciśnięcie przycisku 'Anuluj' spowoduje przerwanie całej kalibracji",
									"Przegazowanie auta", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) ==
                                    MessageBoxResult.OK)
                                {
                                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.czyKalibracja = true;
                                    czyMogekolejnyEtap = true;
                                }
                                else                                                                        //wciśnięto anuluj
                                {
                                    buttonZakoncz_Click(this, null);
                                }
                            }
                        }
                        else
                        {
                            imageWolneObroty.Source = new System.Windows.Media.Imaging.BitmapImage(new
								Uri(@"images/cross.png", UriKind.Relative));
                        }
                        break;
                    case ETAPY_KALIBRACJI.ETAP2:
                        progressPrzegazowanie.Value = postepEtapu;
                        labelPrzegazuj.Content = Resources["engineRevUp"] + ": " + postepEtapu.ToString() + "%";
                        // At 100 the pump-calibration prompt appears at once, so the ETAP3 reports
                        // that follow are shown without another question.
                        if (postepEtapu == 100)
                        {
                            imagePrzegazowanieAuta.Source = new System.Windows.Media.Imaging.BitmapImage(new
								Uri(@"images/tick.png", UriKind.Relative));
                            czyMogekolejnyEtap = false;
                            if (!czyMogekolejnyEtap)
                            {
                                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.czyKalibracja = false;
								if (MessageBox.Show("Poczekaj na ukończenie kalibracji pompy. Pozostaw auto na jałowych obrotach. Wciśnięcie przysciku 'OK' rozpocznie ten etap kalibracji. Wciśnięcie przycisku 'Anuluj' spowoduje przerwanie całej kalibracji",
									"Kalibracja pompy", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) ==
                                    MessageBoxResult.OK)
                                {
                                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.czyKalibracja = true;
                                    czyMogekolejnyEtap = true;
                                }
                                else                                                                        //wciśnięto anuluj
                                {
                                    buttonZakoncz_Click(this, null);
                                }
                            }
                        }
                        else
                        {
                            imagePrzegazowanieAuta.Source = new System.Windows.Media.Imaging.BitmapImage(new
								Uri(@"images/cross.png", UriKind.Relative));
                        }

                        break;
                    case ETAPY_KALIBRACJI.ETAP3:
                        progressKalibracjaPompy.Value = postepEtapu;
                        labelKalibracjaPompy.Content = Resources["pumpCalibration"] + ": " + postepEtapu.ToString() + "%";
                        // Completing the pump stage only clears the flag; the driving-stage prompt
                        // comes from the first ETAP4 report.
                        if (postepEtapu == 100)
                        {
                            imageKalibracjaPompy.Source = new System.Windows.Media.Imaging.BitmapImage(new
								Uri(@"images/tick.png", UriKind.Relative));
                            czyMogekolejnyEtap = false;
                        }
                        else
                        {
                            imageKalibracjaPompy.Source = new System.Windows.Media.Imaging.BitmapImage(new
								Uri(@"images/cross.png", UriKind.Relative));
                        }
                        break;
                    case ETAPY_KALIBRACJI.ETAP4:
                        // The driving stage reports no percentage; after the prompt it is only
                        // ended through buttonZakoncz_Click.
                        if (!czyMogekolejnyEtap)
                        {
                            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.czyKalibracja = false;
							if (MessageBox.Show("Ten etap polega na kalibracji emulatora podczas jazdy. Obserwuj oscyloskop z ciśnieniem emulowanym oraz ciśnieniem listwy. Jeśli uznasz że wynik emulacji jest poprawny wciśnij przycisk 'Zakończ kalibrację'. Ustawienia zostaną zapisane w emulatorze. Wciśnięcie przysciku 'OK' rozpocznie ten etap kalibracji. Wciśnięcie przycisku 'Anuluj' spowoduje przerwanie całej kalibracji",
								"Kalibracja pompy", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) ==
                                MessageBoxResult.OK)
                            {
                                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.czyKalibracja = true;
                                czyMogekolejnyEtap = true;
                            }
                            else                                                                        //wciśnięto anuluj
                            {
                                buttonZakoncz_Click(this, null);
                            }
                        }
                            // The bar animates only while the user has accepted this stage;
                            // cancelling has already stopped it through buttonZakoncz_Click.
                            progressKalibracjaWTrasie.IsIndeterminate = czyMogekolejnyEtap;
						
                        break;
                    // Stages not listed leave the window unchanged.
                    default:
                        break;
                }
            });
        }

        private void Urzadzenie_emulatorCisnieniaPaliwa_NaOdbiorParametrowBiezacych(__EmulatoraCisnieniaPaliwa_ParametryBiezaceRamka parametryBiezace)
        {

        }

        /// <summary>
        /// Fills every setting control from the device's current configuration on the UI thread and
        /// keeps that configuration in konfiguracja.
        /// </summary>
        private void Urzadzenie_emulatorCisnieniaPaliwa_NaOdbiorKonfiguracji()
        {
            Dispatcher.Invoke(() =>
            {
                konfiguracja = urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja;

                // Setting Value raises the sliders' ValueChanged handlers, which only refresh
                // labels; sending happens only on mouse release, so loading a configuration does
                // not send it back to the device.
                scrollBarMap.Value = konfiguracja.mMap;
                scrollBarDzielnikRPM.Value = konfiguracja.dzielnikRpm;
                scrollBarMnoznikPompy.Value = konfiguracja.mPompy;
                scrollBarOdswiezaniePWM.Value = konfiguracja.odswiezaniePwm;
                scrollBarCzuloscPompy.Value = konfiguracja.czuloscPompy;
                scrollBarOffsetPompy.Value = konfiguracja.offsetPompy;
                scrollBarProgRPM.Value = konfiguracja.progRpm;
                scrollBarPWMMax.Value = konfiguracja.pwmMax;
                scrollBarPWMMin.Value = konfiguracja.pwmMin;
                scrollBarPWMWyjsciowe.Value = konfiguracja.stalePwm;
                scrollBarRpm.Value = konfiguracja.mRpm;
                scrollBarRpmMap.Value = konfiguracja.mRpmMap;
                scrollBarRpmWtr.Value = konfiguracja.mRpmWtr;
                scrollBarWtr.Value = konfiguracja.mWtr;
                scrollBarZrodlaSygnalow.Value = konfiguracja.zrodla;
                scrollBarZwlokaWylaczenia.Value = konfiguracja.zwlokaWylaczenie;
                scrollBarCisnienieZadane.Value = konfiguracja.cisnienieZadane;
                scrollBardMapdWtr.Value = konfiguracja.mdMapdWtr;

                // For each flag only the value 1 counts as on, and any other value unchecks the
                // box.
                if (konfiguracja.emuZal == 1)
                    checkBoxEmulatorWlaczony.IsChecked = true;
                else checkBoxEmulatorWlaczony.IsChecked = false;

                if (konfiguracja.trybMoc == 1)
                    checkBoxTrybMoc.IsChecked = true;
                else checkBoxTrybMoc.IsChecked = false;

                // negacjaPwm 1 selects the ground-switched option and any other value selects the
                // plus option, the same mapping the two radio handlers write.
                if (konfiguracja.negacjaPwm == 1)
                {
                    radioSterowanieMasa.IsChecked = true;
                    radioSterowaniePlus.IsChecked = false;
                }
                else
                {
                    radioSterowanieMasa.IsChecked = false;
                    radioSterowaniePlus.IsChecked = true;
                }

                if (konfiguracja.emuObciaz == 1)
                    checkBoxEmulacjaObciazenia.IsChecked = true;
                else checkBoxEmulacjaObciazenia.IsChecked = false;

                if (konfiguracja.pominCutOff == 1)
                    checkBoxPominCutOff.IsChecked = true;
                else checkBoxPominCutOff.IsChecked = false;

            });
        }

        private void labelDzielnikRPM_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Label label = (Label)sender;
            label.Content = (int)(label.Content);

        }

        #endregion

        private void scrollBarPWMMax_Scroll(object sender, ScrollEventArgs e)
        {

        }

        private void buttonLoop_Click(object sender, RoutedEventArgs e)
        {
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.TestLoop();
        }

        /// <summary>
        /// Locks the start button and stage choices for the run; with the idle stages chosen, the
        /// emulator is first switched off in the configuration, sent, and the configuration
        /// requested again before calibration starts.
        /// </summary>
        private void buttonRozpocznij_Click(object sender, RoutedEventArgs e)
        {
            buttonZakoncz.IsEnabled = true;
            buttonRozpocznij.IsEnabled = false;
            checkBoxWolne.IsEnabled = false;
            checkBoxJazda.IsEnabled = false;
            if (checkBoxWolne.IsChecked == true)
            {
                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja.emuZal = 0;
                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawNowaKonfiguracje();
                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.PytanieOKonfiguracje();
            }
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.RozpocznijKalibracje();
        }

        /// <summary>
        /// Stops calibration on the device and restores every calibration control; the stage
        /// prompts also call it on Cancel, with null arguments.
        /// </summary>
        private void buttonZakoncz_Click(object sender, RoutedEventArgs e)
        {
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.ZakonczKalibracje();
            buttonZakoncz.IsEnabled = false;
            buttonRozpocznij.IsEnabled = true;
            gridKalibracja1.IsEnabled = true;
            czyMogekolejnyEtap = false;
            checkBoxWolne.IsEnabled = true;
            checkBoxJazda.IsEnabled = true;
            progressKalibracjaWTrasie.IsIndeterminate = false;
        }

        /// <summary>
        /// Follows UstawieniaDomyslne with PytanieOKonfiguracje, the same pairing
        /// buttonRozpocznij_Click uses after changing the configuration.
        /// </summary>
        private void buttonDomyslne_Click(object sender, RoutedEventArgs e)
        {
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawieniaDomyslne();
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.PytanieOKonfiguracje();
        }

        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate state matches neither branch and sends
        /// nothing.
        /// </summary>
        private void checkBoxEmulatorWlaczony_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxEmulatorWlaczony.IsChecked == true)
            {
                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja.emuZal = 1;
                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawNowaKonfiguracje();
            }
            else if (checkBoxEmulatorWlaczony.IsChecked == false)
            {
                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja.emuZal = 0;
                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawNowaKonfiguracje();
            }
        }

        private void radioSterowaniePlus_Click(object sender, RoutedEventArgs e)
        {
            // The clicked option is forced checked and negacjaPwm 0 is sent at once, without
            // waiting for a configuration read-back.
            radioSterowaniePlus.IsChecked = true;
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja.negacjaPwm = 0;
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawNowaKonfiguracje();
        }

        private void radioSterowanieMasa_Click(object sender, RoutedEventArgs e)
        {
            radioSterowanieMasa.IsChecked = true;
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja.negacjaPwm = 1;
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawNowaKonfiguracje();
        }

        private void zakonczMenuProgram_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DragMove works only while the left button is held, so dragging is started from the
        /// button-down event of the title bar.
        /// </summary>
        private void pasekTytulowy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void menuPolaczenie_MouseEnter(object sender, MouseEventArgs e)
        {//menu jest przebudowywane po każdym wejściu na nie
         //dodatkowo ostatnio używany port jest zaznaczony
            while (menuPolaczenie.Items.Count > 2)
            {
                menuPolaczenie.Items.RemoveAt(menuPolaczenie.Items.Count - 1);
            }
            // The first two menu entries are fixed and survive the rebuild; each port found
            // becomes a radio button whose click goes to Radio_Click.
            foreach (string portName in urzadzenia.komunikacja.ListaPortow())
            {
                RadioButton radio = new RadioButton();
                radio.Name = "radio" + portName;
                radio.Content = portName;
                radio.Click += new RoutedEventHandler(Radio_Click);
                // Hovering also preselects the port already chosen, or else the last saved port, so
                // Połącz works without an explicit choice if that port is still present.
                if ((wybranySerialPort ?? Settings.Default.OstatniCOM) == portName)
                {
                    radio.IsChecked = true;
                    wybranySerialPort = portName;
                }
                menuPolaczenie.Items.Add(radio);
            }
        }

        /// <summary>
        /// Only remembers the chosen port; it reaches the settings after menuPolacz_Click has
        /// opened it.
        /// </summary>
        private void Radio_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radio = (RadioButton)sender;
            wybranySerialPort = radio.Content.ToString();
        }

        private void menuPolacz_Click(object sender, RoutedEventArgs e)
        {
            // Disconnecting returns early and skips the chart start; the menu text flips when the
            // status event arrives.
            if (czyPolaczony)
            {
                urzadzenia.komunikacja.Rozlacz(urzadzenia.komunikacja.serialPort);
                return;
            }
            else
            {
                // With no port chosen, only a warning is shown.
                if (wybranySerialPort == null)
                {
                    MessageBox.Show("Wybierz port komunikacyjny (COM)", "Nie wybrano portu", MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    try
                    {
                        // Uses the same 19200 baud, odd-parity settings as the auto-connect path
                        // in the constructor; if opening throws, polling is not started and the
                        // port is not saved.
                        urzadzenia.komunikacja.Polacz(wybranySerialPort, 19200, Parity.Odd);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Nie można otworzyć portu", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.CiaglePytanieOBiezaceStart(45);
                    // The port is saved only once it has opened, so auto-connect at the next start
                    // uses it.
                    Settings.Default.OstatniCOM = wybranySerialPort;
                    Settings.Default.Save();
                }

            }

            // Reached only after a successful open, never after a disconnect or a failed attempt.
            wykresy.wykresStart();  //po połączeniu uruchom wykresy

        }

        private void pasekTytulowy_MouseDown(object sender, MouseButtonEventArgs e)     //reakcja na dwukrotne wciśnięcie paska belki tytułowej -
        {                                                                               //-zrobienie z niego oraz z powrotem bloku okna
            // Only a left-button double click toggles between normal and maximized; single clicks
            // are left to the drag handler.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                if (glowneOkno.WindowState == WindowState.Normal)
                    glowneOkno.WindowState = WindowState.Maximized;
                else
                    glowneOkno.WindowState = WindowState.Normal;
            }
        }

        private void checkAutomatyczneLaczenie_Click(object sender, RoutedEventArgs e) //przycisk ustawiający ustawienia automatycznego łączenia
        {
            // The check state is toggled by hand and saved at once; only the constructor reads
            // autoLaczenie, so the change takes effect at the next start.
            if (checkAutomatyczneLaczenie.IsChecked)
            {
                checkAutomatyczneLaczenie.IsChecked = false;
                Settings.Default.autoLaczenie = false;
            }
            else
            {
                checkAutomatyczneLaczenie.IsChecked = true;
                Settings.Default.autoLaczenie = true;
            }
            Settings.Default.Save();                                                    //zapisanie zachodzi gdy kliknięta zostanie pozycja

        }

        private void menuUrzadzenie_Click(object sender, RoutedEventArgs e)
        {
            // The device dialog is modal and works on the same urzadzenia, and so on the same open
            // connection.
            InfoOUrzadzeniu info = new InfoOUrzadzeniu(urzadzenia);
            info.ShowDialog();
        }

        private void buttonBootloader_Click(object sender, RoutedEventArgs e)
        {
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.PrzejdzWBootloader();
        }

        private void buttonProgram_Click(object sender, RoutedEventArgs e)
        {
            urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.PrzejdzWProgram();
        }
        /// <summary>
        /// Each click sends the next firmware block in nowyFirmware, counted by numerPaczkiFirmware.
        /// The click after the last block clears flash and tells the device to switch to the
        /// program.
        /// </summary>
        private void buttonPaczkaFirmware_Click(object sender, RoutedEventArgs e)
        {
            //jeżeli wysłalismy całość pliku zmień stan flagi oraz przejdź do programu.
            if (numerPaczkiFirmware < urzadzenia.komunikacja.nowyFirmware.Count)
            {
                byte[] paczkaFirmware = urzadzenia.komunikacja.nowyFirmware[numerPaczkiFirmware];
                // The block goes to the serial port as one write of its full length.
                urzadzenia.komunikacja.serialPort.Write(paczkaFirmware, 0, paczkaFirmware.Length);
            }
            // With three blocks, clicks one to three send blocks 0, 1 and 2; the fourth finds the
            // counter equal to 3, clears flash and calls PrzejdzWProgram; later clicks match
            // neither test and only advance the counter.
            if (numerPaczkiFirmware == urzadzenia.komunikacja.nowyFirmware.Count)
            {
                urzadzenia.komunikacja.flash = false;
                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.PrzejdzWProgram();
            }
            numerPaczkiFirmware++;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The item's Tag carries the culture name, for example "en-US", which ApplyLanguage
            // sets on the UI thread before reloading the dictionary.
            MenuItem menuItem = (MenuItem)sender;
            ApplyLanguage(menuItem.Tag.ToString());
        }

        private void scrollBarDzielnikRPM_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
        }

        /// <summary>
        /// Sends only when a press was recorded first, so the value goes out once per drag or click
        /// rather than on every step; the whole configuration is sent, not just this field.
        /// </summary>
        private void scrollBarDzielnikRPM_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            if (mouseDown)
            {
                mouseDown = false;
                if (urzadzenia != null)
                {
                    // The slider range 1–100 fits a byte; the double is truncated toward zero.
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja.dzielnikRpm = (byte)sb.Value;
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawNowaKonfiguracje();
                }
            }
        }

        private void scrollBarDzielnikRPM_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            // Scroll fires only for user interaction, while ValueChanged below also covers values
            // set in code, such as a configuration load.
            labelDzielnikRPM.Content = (int)(sb.Value);
        }

        private void scrollBarDzielnikRPM_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent applies XAML values, before
            // urzadzenia exists, so the label is skipped until then.
            if (urzadzenia != null)
            {
                ScrollBar sb = (ScrollBar)sender;
                labelDzielnikRPM.Content = (int)(sb.Value);
            }
        }

        private void scrollBarProgRPM_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
        }

        private void scrollBarProgRPM_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            if (mouseDown)
            {
                mouseDown = false;
                if (urzadzenia != null)
                {
                    // The double is truncated to a byte, for example 37.9 is stored as 37.
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja.progRpm = (byte)sb.Value;
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawNowaKonfiguracje();
                }
            }
        }

        private void scrollBarProgRPM_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            // The label shows value times multiplier with two decimals in the current culture, for
            // example 50 with a multiplier of 0.02 shows "1.00 [V]" under en-US and "1,00 [V]"
            // under pl-PL.
            labelProgRPM.Content = (sb.Value * parametry.UstawieniaEmuCisPaliwa.progRPM.mnoznik).ToString("0.00") + " [V]";
        }

        private void scrollBarProgRPM_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (urzadzenia != null)
            {
                ScrollBar sb = (ScrollBar)sender;
                labelProgRPM.Content = (sb.Value * parametry.UstawieniaEmuCisPaliwa.progRPM.mnoznik).ToString("0.00") + " [V]";
            }
        }

        private void scrollBarZwlokaWylaczenia_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
        }

        private void scrollBarZwlokaWylaczenia_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            if (mouseDown)
            {
                mouseDown = false;
                if (urzadzenia != null)
                {
                    // The double is truncated to a byte, for example 12.7 is stored as 12.
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja.zwlokaWylaczenie = (byte)sb.Value;
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawNowaKonfiguracje();
                }
            }
        }

        private void scrollBarZwlokaWylaczenia_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            // The delay label follows the same formula, for example 40 with a multiplier of 0.1
            // shows "4.00 [s]" under en-US.
            labelZwlokaWylaczenia.Content = (sb.Value * parametry.UstawieniaEmuCisPaliwa.zwlokaWylaczenia.mnoznik).ToString("0.00") + " [s]";
        }

        private void scrollBarZwlokaWylaczenia_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (urzadzenia != null)
            {
                ScrollBar sb = (ScrollBar)sender;
                labelZwlokaWylaczenia.Content = (sb.Value * parametry.UstawieniaEmuCisPaliwa.zwlokaWylaczenia.mnoznik).ToString("0.00") + " [s]";
            }
        }

        private void scrollBarCisnienieZadane_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
        }

        private void scrollBarCisnienieZadane_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            if (mouseDown)
            {
                mouseDown = false;
                if (urzadzenia != null)
                {
                    // This setting is stored as a ushort, so the slider can carry values above a
                    // byte; the double is truncated, for example 300.6 becomes 300.
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja.cisnienieZadane = (ushort)sb.Value;
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawNowaKonfiguracje();
                }
            }
        }

        private void scrollBarCisnienieZadane_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            labelCisnienieZadane.Content = (sb.Value * parametry.UstawieniaEmuCisPaliwa.cisnienieZadane.mnoznik).ToString("0.00") + " [V]";
        }

        private void scrollBarCisnienieZadane_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (urzadzenia != null)
            {
                ScrollBar sb = (ScrollBar)sender;
                labelCisnienieZadane.Content = (sb.Value * parametry.UstawieniaEmuCisPaliwa.cisnienieZadane.mnoznik).ToString("0.00") + " [V]";
            }
        }

        private void scrollBarOdswiezaniePWM_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
        }

        private void scrollBarOdswiezaniePWM_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            if (mouseDown)
            {
                mouseDown = false;
                if (urzadzenia != null)
                {
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja.odswiezaniePwm = (byte)sb.Value;
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawNowaKonfiguracje();
                }
            }
        }

        private void scrollBarOdswiezaniePWM_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            // The value is truncated to an int before scaling and printed with default formatting,
            // for example 7.8 with a multiplier of 10 shows "70 [ms]".
            labelOdswiezaniePWM.Content = ((int)sb.Value * parametry.UstawieniaEmuCisPaliwa.odswiezaniePWM.mnoznik).ToString() + " [ms]";
        }

        private void scrollBarOdswiezaniePWM_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (urzadzenia != null)
            {
                ScrollBar sb = (ScrollBar)sender;
                labelOdswiezaniePWM.Content = ((int)sb.Value * parametry.UstawieniaEmuCisPaliwa.odswiezaniePWM.mnoznik).ToString() + " [ms]";
            }
        }

        private void scrollBarCzuloscPompy_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mouseDown = true;
        }

        private void scrollBarCzuloscPompy_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            if (mouseDown)
            {
                mouseDown = false;
                if (urzadzenia != null)
                {
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.konfiguracja.czuloscPompy = (byte)sb.Value;
                    urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.UstawNowaKonfiguracje();
                }
            }
        }

        private void scrollBarCzuloscPompy_Scroll(object sender, ScrollEventArgs e)
        {
            ScrollBar sb = (ScrollBar)sender;
            // The product itself is stored as the label content, with no format or unit, unlike
            // the other slider labels.
            labelCzuloscPompy.Content = ((int)sb.Value * parametry.UstawieniaEmuCisPaliwa.czuloscPompy.mnoznik);
        }

        private void scrollBarCzuloscPompy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (urzadzenia != null)
            {
                ScrollBar sb = (ScrollBar)sender;
                labelCzuloscPompy.Content = ((int)sb.Value * parametry.UstawieniaEmuCisPaliwa.czuloscPompy.mnoznik);
            }
        }

        /// <summary>
        /// Checking enables the idle-stage labels and images; unchecking dims them and sets the
        /// device's etapKalibracji to 4, and checking again does not change that value back.
        /// </summary>
        private void checkBoxWolne_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxWolne.IsChecked == true)
            {
                labelWolne.IsEnabled = true;
                labelPrzegazuj.IsEnabled = true;
                labelKalibracjaPompy.IsEnabled = true;
                imageKalibracjaPompy.IsEnabled = true;
                imagePrzegazowanieAuta.IsEnabled = true;
                imageWolneObroty.IsEnabled = true;
            }
            else
            {
                labelWolne.IsEnabled = false;
                labelPrzegazuj.IsEnabled = false;
                labelKalibracjaPompy.IsEnabled = false;
                imageKalibracjaPompy.IsEnabled = false;
                imagePrzegazowanieAuta.IsEnabled = false;
                imageWolneObroty.IsEnabled = false;
                urzadzenia.Urzadzenie_emulatorCisnieniaPaliwa.etapKalibracji = 4;
            }
                
        }

        private void wykresy_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
