/*
 * Draws a live, growing plot of emulated pressure and rail pressure, and shows the readings of
 * each received parameter frame in labels. The owner must assign emulatorCisnieniaPaliwa and
 * komunikacja and then call wykresStart. After that, each OdbiorParametrowBiezacych frame updates
 * the labels and appends one point per trace on the UI thread. Each trace is split into short
 * Polyline segments so that its colour can change along the way. Connection changes recolour a
 * status label. The plot area widens as the trace nears its right edge, siatkaWykresu redraws the
 * dashed vertical grid, and a slider scales both canvases vertically.
 */
using EmulatorCisnieniaPaliwa.JALROVIK.Wykres;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace EmulatorCisnieniaPaliwa.JALROVIK.Wykres
{
    /// <summary>
    /// Logika interakcji dla klasy Wykres.xaml
    /// </summary>
    public partial class Wykres : UserControl
    {
        Polyline polyline;
        Polyline polyline2;
        Polyline polyline3;
        Polyline polyline4;
        Polyline polyline5;
        Polyline polyline6;
        PointCollection pointCollection;
        PointCollection pointCollection2;
        PointCollection pointCollection3;
        PointCollection pointCollection4;
        PointCollection pointCollection5;
        PointCollection pointCollection6;
        /// <summary>
        /// The last entry is always the collection currently being filled for the CanvasWykres1
        /// trace, and pointCollections2 plays the same role for CanvasWykres2.
        /// </summary>
        List<PointCollection> pointCollections = new List<PointCollection>();
        List<PointCollection> pointCollections2 = new List<PointCollection>();
        List<PointCollection> pointCollections3 = new List<PointCollection>();
        SolidColorBrush kolorJALROVIK;
        SolidColorBrush kolorSzary;
        SolidColorBrush kolorCzerwony;
        SolidColorBrush kolorZielony;

        DoubleAnimation animacja = new DoubleAnimation();

        BackgroundWorker bg = new BackgroundWorker();

        ParametryWartosci parametry;
        public EmulatorCisnieniaPaliwa emulatorCisnieniaPaliwa;

        public Komunikacja komunikacja;

        List<Polyline> linia = new List<Polyline>();


        /// <summary>
        /// These two are the first segments of the traces. They are re-added to the canvases after
        /// a reset.
        /// </summary>
        Polyline linia1 = new Polyline();
        PointCollection pc = new PointCollection();

        Polyline linia2 = new Polyline();
        PointCollection pc2 = new PointCollection();

        Line myLine;
        Line myLine2;
        Line myLine3;
        Line myLine4;

        Path path;
        public Wykres()
        {
            InitializeComponent();
            path = new Path();
            polyline = new Polyline();
            SolidColorBrush mySolidColorBrush = new SolidColorBrush(Colors.Black);
            polyline.Stroke = mySolidColorBrush;
            polyline.StrokeThickness = 1;
            pointCollection = new PointCollection();
            polyline.Points = pointCollection;
            
            
            // The handler casts the last child of each canvas to Polyline, so each canvas needs
            // this child before the first sample arrives.
            CanvasWykres1.Children.Add(linia1);
            
            CanvasWykres2.Children.Add(linia2);

        

            rnd = new Random();

            // Seeds each list with an empty collection, so that the handler's "last entry" lookup
            // has something to fill.
            pointCollections.Add(new PointCollection());
            pointCollections2.Add(new PointCollection());

            parametry=new ParametryWartosci();

            kolorJALROVIK = new SolidColorBrush(Color.FromArgb(255, 45, 150, 227));
            kolorSzary = new SolidColorBrush(Color.FromArgb(255, 216, 216, 216));
            kolorCzerwony = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
            kolorZielony = new SolidColorBrush(Color.FromArgb(255, 10, 158, 17));

        }

        private void scrollWykres_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {

        }

        private void scrollWykres_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Both event handlers are detached first so no sample is drawn while the canvases are
        /// rebuilt. Both fields must already be assigned.
        /// </summary>
        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            emulatorCisnieniaPaliwa.OdbiorParametrowBiezacych -= EmulatorCisnieniaPaliwa_NaOdbiorParametrowBiezacych;
            komunikacja.ZmianaStatusuPolaczenia -= Komunikacja_ZmianaStatusuPolaczenia;



            CanvasWykres1.Children.Clear();
            CanvasWykres2.Children.Clear();

            // Restarts the trace at the left edge.
            x = 0;
            ilosc = 0;

            gridWykres.Width = ScrollWykres.ActualWidth;


            path = new Path();
            polyline = new Polyline();
            SolidColorBrush mySolidColorBrush = new SolidColorBrush(Colors.Black);
            polyline.Stroke = mySolidColorBrush;
            polyline.StrokeThickness = 1;
            pointCollection = new PointCollection();
            polyline.Points = pointCollection;


            CanvasWykres1.Children.Add(linia1);

            CanvasWykres2.Children.Add(linia2);



            rnd = new Random();

            // The lists are not cleared. Appending a fresh collection is enough, because the
            // handler only ever uses the last entry, and it hands that collection to linia1 and
            // linia2 on the next sample.
            pointCollections.Add(new PointCollection());
            pointCollections2.Add(new PointCollection());

            parametry = new ParametryWartosci();

            kolorJALROVIK = new SolidColorBrush(Color.FromArgb(255, 45, 150, 227));
            kolorSzary = new SolidColorBrush(Color.FromArgb(255, 216, 216, 216));
            kolorCzerwony = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
            kolorZielony = new SolidColorBrush(Color.FromArgb(255, 10, 158, 17));


            emulatorCisnieniaPaliwa.OdbiorParametrowBiezacych += EmulatorCisnieniaPaliwa_NaOdbiorParametrowBiezacych;
            komunikacja.ZmianaStatusuPolaczenia += Komunikacja_ZmianaStatusuPolaczenia;

        }

        /// <summary>
        /// Counts received frames since the control was created. A reset does not zero it.
        /// </summary>
        int coktorys = 0;

        private void EmulatorCisnieniaPaliwa_NaOdbiorParametrowBiezacych(StrukturyDanych.__EmulatoraCisnieniaPaliwa_ParametryBiezaceRamka parametryBiezace)
        {
            coktorys++;
            // The divisor sets how many frames are skipped between drawn samples. With 1, every
            // frame is drawn.
            if (coktorys % 1 != 0)
                return;

            double mnoznik=100;


            //WYLICZ DANE

            double cisEmul;
            double cisListwy;
            

            // Scales the value by 100 pixels per unit and flips it around a baseline at y = 400,
            // because canvas Y grows downward. For example, a product cisEmul times mnoznik of 1.5
            // gives y = 400 - 150 = 250.
            cisEmul = -(parametryBiezace.cisEmul * mnoznik * parametry.BiezaceEmuCisPaliwa.cisnienieEmulowane.mnoznik) +400;
            cisListwy = -(parametryBiezace.cisListwy * mnoznik * parametry.BiezaceEmuCisPaliwa.cisnienieListwy.mnoznik) +400;
            

            // Invoke runs the drawing on the UI thread and blocks the raising thread until it
            // finishes.
            this.Dispatcher.Invoke(() =>
            {
                labelCisListwy.Content = (parametryBiezace.cisListwy * parametry.BiezaceEmuCisPaliwa.cisnienieListwy.mnoznik).ToString("0.00") + " [V]";
                labelCisEmulowane.Content = (parametryBiezace.cisEmul * parametry.BiezaceEmuCisPaliwa.cisnienieEmulowane.mnoznik).ToString("0.00") + " [V]";
                labelObroty.Content = (parametryBiezace.rpm * parametry.BiezaceEmuCisPaliwa.rpm.mnoznik).ToString() + " [rpm]";
                labelObciazenie.Content = (parametryBiezace.map * parametry.BiezaceEmuCisPaliwa.map.mnoznik).ToString("0.00") + " [Bar]";
                labelPWMWejsciowy.Content = (parametryBiezace.pwmWej * parametry.BiezaceEmuCisPaliwa.pwmWejsciowy.mnoznik).ToString("0.0") + " [%]";
                labelPWMWyjsciowy.Content = (parametryBiezace.pwmWyj * parametry.BiezaceEmuCisPaliwa.pwmWyjsciowy.mnoznik).ToString("0.0") + " [%]";
                labelCzasWtrysku.Content = (parametryBiezace.wtr * parametry.BiezaceEmuCisPaliwa.wtr.mnoznik).ToString("0.0") + " [ms]";



                


                  if(parametryBiezace.zawor == 1)
                {
                    labelZawor.Background = kolorJALROVIK;
                }
                else
                {
                    labelZawor.Background = kolorSzary;
                }

                if (parametryBiezace.emulacja == 1)
                {
                    labelEmulacja.Background = kolorJALROVIK;
                }
                else
                {
                    labelEmulacja.Background = kolorSzary;
                }


                if (parametryBiezace.kalibracja == 1)
                {
                    labelKalibracja.Background = kolorJALROVIK;
                }
                else
                {
                    labelKalibracja.Background = kolorSzary;
                }


                if (parametryBiezace.test == 1)
                {
                    labelTest.Background = kolorJALROVIK;
                }
                else
                {
                    labelTest.Background = kolorSzary;
                }


                SolidColorBrush brush = new SolidColorBrush();
                SolidColorBrush brush2 = new SolidColorBrush();
           

            // The comparison is in pixels, so a gap under 2 pixels means under 0.02 of the scaled
            // value. For example, products of 1.50 and 1.51 give y values of 250 and 249, and both
            // traces turn blue. Otherwise the emulated trace is green and the rail trace is red.
            if (cisEmul - cisListwy < 2 && cisEmul - cisListwy > -2)
            {
                brush.Color = Colors.Blue;
                brush2.Color = Colors.Blue;
            }
            else
                {
                    brush2 = kolorCzerwony;
                    brush = kolorZielony;
                }

                Point point2 = new Point(x, cisEmul);
                Point point3 = new Point(x, cisListwy);

                // The first segments follow the colour only while they are the active ones.
                if (CanvasWykres1.Children.Count == 1)
                    linia1.Stroke = brush;
                linia1.StrokeThickness = 1;

                if (CanvasWykres2.Children.Count == 1)
                    linia2.Stroke = brush2;
                linia2.StrokeThickness = 1;

                // Each sample moves the plot 2 pixels to the right.
                x += 2;

                //Rysowanie kriwgo

                pointCollections[pointCollections.Count - 1].Add(point2);
                pointCollections2[pointCollections2.Count - 1].Add(point3);
                ilosc++;


                ((Polyline)CanvasWykres1.Children[CanvasWykres1.Children.Count - 1]).Points = pointCollections[pointCollections.Count - 1];
                ((Polyline)CanvasWykres2.Children[CanvasWykres2.Children.Count - 1]).Points = pointCollections2[pointCollections2.Count - 1];


                // A segment ends once it holds 6 points. The next segment is seeded with the last
                // point and then takes 5 new samples, so each segment covers 10 pixels. A segment
                // keeps the colour that was current when it was created.
                if (pointCollections[pointCollections.Count - 1].Count > 5)
                {

                    // For one sample, the new polyline shares the finished collection. The next
                    // sample rebinds it to the freshly seeded collection.
                    CanvasWykres1.Children.Add(new Polyline());

                    Polyline tempPolyline = (Polyline)CanvasWykres1.Children[CanvasWykres1.Children.Count - 1];

                    tempPolyline.Stroke = brush;
                    tempPolyline.StrokeThickness = 1;
                    tempPolyline.Points = pointCollections[pointCollections.Count - 1];

                    pointCollections.Add(new PointCollection());

                    PointCollection tempPC = pointCollections[pointCollections.Count - 1];
                    // Starting the new collection at the previous end point keeps the trace
                    // continuous across segments.
                    tempPC.Add(tempPolyline.Points[tempPolyline.Points.Count - 1]);

                    pointCollections[0] = tempPC;



                    CanvasWykres2.Children.Add(new Polyline());

                    Polyline tempPolyline2 = (Polyline)CanvasWykres2.Children[CanvasWykres2.Children.Count - 1];

                    tempPolyline2.Stroke = brush2;
                    tempPolyline2.StrokeThickness = 1;
                    tempPolyline2.Points = pointCollections2[pointCollections2.Count - 1];

                    pointCollections2.Add(new PointCollection());

                    PointCollection tempPC2 = pointCollections2[pointCollections2.Count - 1];
                    tempPC2.Add(tempPolyline2.Points[tempPolyline2.Points.Count - 1]);

                    pointCollections2[0] = tempPC2;



                    // This is checked only when a segment splits. For example, with an ActualWidth
                    // of 800 the grid grows by 300 once x reaches 750, and the view then scrolls
                    // to the newest data.
                    if (x >= gridWykres.ActualWidth - 50)
                    {
                        gridWykres.Width += 300;
                        ScrollWykres.ScrollToRightEnd();
                        siatkaWykresu();
                    }

                }
            });

            
        }


        /// <summary>
        /// Detaching before attaching keeps repeated calls from subscribing the handlers twice.
        /// </summary>
        public void wykresStart()
        {
            emulatorCisnieniaPaliwa.OdbiorParametrowBiezacych -= EmulatorCisnieniaPaliwa_NaOdbiorParametrowBiezacych;
            komunikacja.ZmianaStatusuPolaczenia -= Komunikacja_ZmianaStatusuPolaczenia;
          


            emulatorCisnieniaPaliwa.OdbiorParametrowBiezacych += EmulatorCisnieniaPaliwa_NaOdbiorParametrowBiezacych;
            komunikacja.ZmianaStatusuPolaczenia += Komunikacja_ZmianaStatusuPolaczenia;
        }

        private void Komunikacja_ZmianaStatusuPolaczenia(bool czyPolaczony)
        {
            // Not waiting for the UI thread, as the send tick raises this while it holds the
            // command queue.
            this.Dispatcher.InvokeAsync(() =>
            {
                if (czyPolaczony)
                {
                    labelPolaczenie.Background = kolorZielony;
                    // A resource reference lets the label text follow the current resource
                    // dictionary instead of holding a fixed string.
                    labelPolaczenie.SetResourceReference(ContentControl.ContentProperty, "connectionOk");

                }

                else
                {
                    labelPolaczenie.Background = kolorCzerwony;
                    labelPolaczenie.SetResourceReference(ContentControl.ContentProperty, "connectionError");


                }
            });
        }
        


        System.Random rnd;

        /// <summary>
        /// Horizontal pixel position of the next sample. A reset returns it to 0.
        /// </summary>
        int x;

        /// <summary>
        /// Number of samples drawn since the last reset.
        /// </summary>
        int ilosc;

        public void wykresStop()
        {


        }

        private void siatkaWykresu(double coIlePodzialka = 20)
        {
            gridWykres.Children.Clear();



        

            // The grid is at least as wide as the visible scroll area. Once the trace passes that
            // width, the grid is x plus 300 pixels.
            if (x < ScrollWykres.ActualWidth)
            {
                gridWykres.Width = ScrollWykres.ActualWidth;

            }
            else
            {
                gridWykres.Width = x + 300;
            }



       
            // The -0.6 of a 20-pixel step keeps a line off the last 12 pixels. A line is drawn at
            // position p only if p < Width - 12. For example, a width of 800 gives ile = 39.4, so
            // there are 40 lines, from 0 to 780.
            double ile = (gridWykres.Width / coIlePodzialka) - 0.6;

            for (int i = 0; i < ile; i++)
            {
                double polozenieX = i * coIlePodzialka;



                Path path1 = new Path();

                path1.Stretch = Stretch.Fill;


                // Stretch.Fill stretches this tiny vertical segment to the full height of the
                // grid. The left margin then places it at polozenieX.
                path1.Data = Geometry.Parse("M 1,1 L 1,2");
                path1.Stroke = Brushes.Gray;
                path1.Width = 2;
                path1.Opacity = 0.4;
                path1.StrokeDashArray = DoubleCollection.Parse("8,4");
                path1.HorizontalAlignment = HorizontalAlignment.Left;
                path1.Margin = new Thickness(polozenieX, 0, 0, 0);
                gridWykres.Children.Add(path1);
            }



        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider slider = (Slider)sender;



            ScaleTransform scaleTransformY = new ScaleTransform();


            // During InitializeComponent the slider can raise ValueChanged before the named
            // elements exist, so the code guards for null.
            if (CanvasWykres1 != null)
            {
                labelPowiekszenie.SetResourceReference(ContentControl.ContentProperty, "oscZoom");
                // The label shows the resource text followed by the factor, for example "1.5x".
                labelPowiekszenie.Content += " " + slider.Value.ToString("0.0") + "x";
                // Only the Y scale is applied to the canvases.
                scaleTransformY.ScaleY = slider.Value;

                // Pins the grid to its current rendered width.
                gridWykres.Width = gridWykres.RenderSize.Width;
            }

            if (gridWykres != null)
            {
                // One ScaleTransform is shared by both canvases. It has no centre set, so scaling
                // works from the top edge: a point at y = 250 is drawn at 500 with a zoom of 2.
                CanvasWykres1.RenderTransform = scaleTransformY;
                CanvasWykres2.RenderTransform = scaleTransformY;
            }



        }

        private void buttonResetPowiekszenia_Click(object sender, RoutedEventArgs e)
        {
            // Setting the value raises ValueChanged, which puts the scale back to 1.
            slider.Value = 1;
        }

        private void gridWykres_Initialized(object sender, EventArgs e)
        {

        }

        private void gridWykres_Loaded(object sender, RoutedEventArgs e)
        {

            // Draws the first grid lines once the grid has a size. The size-change handlers below
            // redraw them.
            siatkaWykresu();
        }

        private void gridWykres_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            siatkaWykresu();
        }

        private void UserControl_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {

        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            siatkaWykresu();
        }
    }


}
