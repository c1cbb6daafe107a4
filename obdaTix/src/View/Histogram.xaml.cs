/*
 * Draws per-channel brightness histograms of camera frames as polygons on a grid. The constructor
 * adds a red polygon filled with a random placeholder curve, and Init4ColorCam adds green and blue
 * ones the same way. Update then clears and refills the point collections those polygons are bound
 * to, from the histogram of a grey or color image. Update draws only while the on/off checkbox is
 * checked, which its two event handlers track.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Stan._Image;

namespace obdaTix.View
{
    /// <summary>
    /// Логика взаимодействия для Histogram.xaml
    /// </summary>
    public partial class Histogram : UserControl
    {
        /// <summary>
        /// Slots 1..256 keep the X positions 0..255 set in the constructor; Update reads them back
        /// and changes Y only on a copy, since Point is a struct.
        /// </summary>
        private Point[] pointsR = new Point[260];
        private Point[] pointsG;
        private Point[] pointsB;
        /// <summary>
        /// The red polygon keeps this collection as its Points, so clearing and refilling it
        /// redraws the curve without reassigning anything.
        /// </summary>
        public PointCollection myPointCollectionR = new PointCollection(260);
        public PointCollection myPointCollectionG;
        public PointCollection myPointCollectionB;
        public Polygon myPolygonR = new Polygon();
        public Polygon myPolygonG;
        public Polygon myPolygonB;
        private bool _isColor = false;
        /// <summary>
        /// Mirrors the chbOnOff checkbox; while false, Update returns without touching the
        /// polygons.
        /// </summary>
        private bool _updatePermit;

        public Histogram()
        {
            InitializeComponent();
            // Starts from the checkbox's current state; after this, the two handlers keep the flag
            // in step.
            _updatePermit = chbOnOff.IsChecked == true;
            
            myPolygonR.Stroke = Brushes.Red;
            myPolygonR.Fill = Brushes.Transparent;
            myPolygonR.StrokeThickness = 1;

            myPolygonR.HorizontalAlignment = HorizontalAlignment.Left;
            myPolygonR.VerticalAlignment = VerticalAlignment.Top;

            Random r = new Random();

            pointsR[0].X = 0;
            pointsR[0].Y = 0;
            myPointCollectionR.Add(pointsR[0]);

            // Placeholder curve: with m = 200, r.Next(180, 220) yields 180..219, so each height is
            // 36..75 and the clamps to 0..255 never trigger.
            int m = 200;
            for (int i = 1; i <= 256; i++)
            {
                int nRandomHeight = 255 - r.Next(m - 20, m + 20);
                nRandomHeight = nRandomHeight < 0 ? 0 : nRandomHeight;
                nRandomHeight = nRandomHeight > 255 ? 255 : nRandomHeight;

                // Bin i-1 is drawn at X = i-1, so the 256 bins span X 0..255 and slot 0 is the
                // polygon's starting corner.
                pointsR[i].X = i - 1;
                pointsR[i].Y = nRandomHeight;
                myPointCollectionR.Add(pointsR[i]);
            }

            // The closing corners at (256, 0) and back to (0, 0) make the outline return along the
            // top edge; Point is a struct, so only the copy in newPoint is changed and added.
            Point newPoint = pointsR[257];
            newPoint.X = 256;
            newPoint.Y = 0;
            myPointCollectionR.Add(newPoint);
            newPoint = pointsR[258];
            newPoint.X = 0;
            newPoint.Y = 0;
            myPointCollectionR.Add(newPoint);

            myPolygonR.Points = myPointCollectionR;
            histGrid.Children.Add(myPolygonR);
        }

        /// <summary>
        /// Must run before Update receives a color image, because the color branch fills the green
        /// and blue collections created here. It repeats the constructor's setup with green and
        /// blue strokes, each starting from a random placeholder curve.
        /// </summary>
        public void Init4ColorCam()
        {
            pointsG = new Point[260];
            pointsB = new Point[260];
            myPointCollectionG = new PointCollection(260);
            myPointCollectionB = new PointCollection(260);
            myPolygonB = new Polygon();
            myPolygonG = new Polygon();
            _isColor = true;

            myPolygonG.Stroke = Brushes.Green;
            myPolygonG.Fill = Brushes.Transparent;
            myPolygonG.StrokeThickness = 1;
            myPolygonG.HorizontalAlignment = HorizontalAlignment.Left;
            myPolygonG.VerticalAlignment = VerticalAlignment.Top;

            myPolygonB.Stroke = Brushes.Blue;
            myPolygonB.Fill = Brushes.Transparent;
            myPolygonB.StrokeThickness = 1;
            myPolygonB.HorizontalAlignment = HorizontalAlignment.Left;
            myPolygonB.VerticalAlignment = VerticalAlignment.Top;


            Point newPoint;
            Random r = new Random();

            pointsG[0].X = 0;
            pointsG[0].Y = 0;
            myPointCollectionG.Add(pointsG[0]);

            int m = 200;
            for (int i = 1; i <= 256; i++)
            {
                int nRandomHeight = 255 - r.Next(m - 20, m + 20);
                nRandomHeight = nRandomHeight < 0 ? 0 : nRandomHeight;
                nRandomHeight = nRandomHeight > 255 ? 255 : nRandomHeight;
                pointsG[i].X = i - 1;
                pointsG[i].Y = nRandomHeight;
                myPointCollectionG.Add(pointsG[i]);
            }

            newPoint = pointsG[257];
            newPoint.X = 256;
            newPoint.Y = 0;
            myPointCollectionG.Add(newPoint);
            newPoint = pointsG[258];
            newPoint.X = 0;
            newPoint.Y = 0;
            myPointCollectionG.Add(newPoint);

            myPolygonG.Points = myPointCollectionG;
            histGrid.Children.Add(myPolygonG);

            r = new Random();

            pointsB[0].X = 0;
            pointsB[0].Y = 0;
            myPointCollectionB.Add(pointsB[0]);

            m = 200;
            for (int i = 1; i <= 256; i++)
            {
                int nRandomHeight = 255 - r.Next(m - 20, m + 20);
                nRandomHeight = nRandomHeight < 0 ? 0 : nRandomHeight;
                nRandomHeight = nRandomHeight > 255 ? 255 : nRandomHeight;
                pointsB[i].X = i - 1;
                pointsB[i].Y = nRandomHeight;
                myPointCollectionB.Add(pointsB[i]);
            }

            newPoint = pointsB[257];
            newPoint.X = 256;
            newPoint.Y = 0;
            myPointCollectionB.Add(newPoint);
            newPoint = pointsB[258];
            newPoint.X = 0;
            newPoint.Y = 0;
            myPointCollectionB.Add(newPoint);

            myPolygonB.Points = myPointCollectionB;
            histGrid.Children.Add(myPolygonB);
        }



        /// <summary>
        /// Rebuilds the curves from the histogram of im when drawing is enabled. A grey image is
        /// cast to _Image16G and redraws red only; a color image is cast to _Image16C and redraws
        /// all three, so it needs Init4ColorCam first.
        /// </summary>
        public void Update(IImage im)
        {
            if (_updatePermit)
            {
                // fieldHeight is the Y of the closing edge and distToGraph the Y reached by the
                // tallest bin, both in pixels from the top.
                int fieldHeight = 3;
                int distToGraph = 4;
                Stan._Image.Histogram h = null;
                HistogramC hC = null;

                if (!im.isColorImage())
                {
                    h = ((_Image16G)im).GetHistogram(8);
                    myPointCollectionR.Clear();
                    long maxVal = h.maxValue;
                    double hgt = this.Height - fieldHeight - distToGraph;
                    // Scale in counts per pixel over the drawing height hgt. Example: a Height of
                    // 263 gives hgt 256; with maxVal 1024, defP is 4.
                    double defP = maxVal / hgt;
                    Point tmpPnt;

                    pointsR[0].X = 0;
                    pointsR[0].Y = fieldHeight;

                    myPointCollectionR.Add(pointsR[0]);

                    for (int i = 1; i <= 256; i++)
                    {
                        tmpPnt = pointsR[i];
                        // Larger counts give smaller Y, which is higher on screen. With the
                        // numbers above, a count of 1024 lands at Y 4, a count of 512 at 4 + 512/4
                        // = 132, and an empty bin at 4 + 256 = 260.
                        tmpPnt.Y = distToGraph + (maxVal - h[i - 1]) / defP;
                        myPointCollectionR.Add(tmpPnt);
                    }

                    // The last two points close the polygon along the line Y = fieldHeight back to
                    // X 0.
                    tmpPnt = pointsR[257];
                    tmpPnt.X = 256;
                    tmpPnt.Y = fieldHeight;
                    myPointCollectionR.Add(tmpPnt);
                    tmpPnt = pointsR[258];
                    tmpPnt.X = 0;
                    tmpPnt.Y = fieldHeight;
                    myPointCollectionR.Add(tmpPnt);
                }
                else
                {
                    hC = ((_Image16C)im).GetHistogram(8);
                    myPointCollectionR.Clear();
                    // Each channel is scaled by its own maximum, so all three curves reach the top
                    // even when one channel has far more counts.
                    long maxVal = hC.maxValueR;
                    double hgt = this.Height - fieldHeight - distToGraph;
                    double defP = maxVal / hgt;
                    Point tmpPnt;

                    pointsR[0].X = 0;
                    pointsR[0].Y = fieldHeight;

                    myPointCollectionR.Add(pointsR[0]);

                    for (int i = 1; i <= 256; i++)
                    {
                        tmpPnt = pointsR[i];
                        tmpPnt.Y = distToGraph + (maxVal - hC.dataR[i - 1]) / defP;
                        myPointCollectionR.Add(tmpPnt);
                    }

                    tmpPnt = pointsR[257];
                    tmpPnt.X = 256;
                    tmpPnt.Y = fieldHeight;
                    myPointCollectionR.Add(tmpPnt);
                    tmpPnt = pointsR[258];
                    tmpPnt.X = 0;
                    tmpPnt.Y = fieldHeight;
                    myPointCollectionR.Add(tmpPnt);

                    myPointCollectionG.Clear();
                    maxVal = hC.maxValueG;
                    hgt = this.Height - fieldHeight - distToGraph;
                    defP = maxVal / hgt;

                    pointsG[0].X = 0;
                    pointsG[0].Y = fieldHeight;

                    myPointCollectionG.Add(pointsG[0]);

                    for (int i = 1; i <= 256; i++)
                    {
                        tmpPnt = pointsG[i];
                        tmpPnt.Y = distToGraph + (maxVal - hC.dataG[i - 1]) / defP;
                        myPointCollectionG.Add(tmpPnt);
                    }

                    tmpPnt = pointsG[257];
                    tmpPnt.X = 256;
                    tmpPnt.Y = fieldHeight;
                    myPointCollectionG.Add(tmpPnt);
                    tmpPnt = pointsG[258];
                    tmpPnt.X = 0;
                    tmpPnt.Y = fieldHeight;
                    myPointCollectionG.Add(tmpPnt);

                    myPointCollectionB.Clear();
                    maxVal = hC.maxValueB;
                    hgt = this.Height - fieldHeight - distToGraph;
                    defP = maxVal / hgt;

                    pointsB[0].X = 0;
                    pointsB[0].Y = fieldHeight;

                    myPointCollectionB.Add(pointsB[0]);

                    for (int i = 1; i <= 256; i++)
                    {
                        tmpPnt = pointsB[i];
                        tmpPnt.Y = distToGraph + (maxVal - hC.dataB[i - 1]) / defP;
                        myPointCollectionB.Add(tmpPnt);
                    }

                    tmpPnt = pointsB[257];
                    tmpPnt.X = 256;
                    tmpPnt.Y = fieldHeight;
                    myPointCollectionB.Add(tmpPnt);
                    tmpPnt = pointsB[258];
                    tmpPnt.X = 0;
                    tmpPnt.Y = fieldHeight;
                    myPointCollectionB.Add(tmpPnt);
                }
            }
        }

        /// <summary>
        /// Checking the box lets the next Update redraw; unchecking freezes the curves as last
        /// drawn.
        /// </summary>
        private void chbOnOff_Checked(object sender, RoutedEventArgs e)
        {
            _updatePermit = true;
        }

        private void chbOnOff_Unchecked(object sender, RoutedEventArgs e)
        {
            _updatePermit = false;
        }
    }
}
