/*
 * These tests drive the Launcher with a text script of commands (advertise, tap, notify,
 * doubletap, pinch, bluetooth off) and check the log it prints. Run feeds one script through
 * Launcher.Run and captures everything written. Drawings, GridOf and Count slice that log into the
 * draw calls of one view, the grid labels of one drawing and exact line counts. Two tests read the
 * band counts through IMBLElib.GetInstance once Run has returned, so they depend on the app's
 * static state outliving the run.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Ixnovel.Resources.layout;
using Xunit;

// The launcher and the app keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixnovel.Tests
{
    public class LauncherTests
    {
        const string Read = "ada99a7f-888b-4e9f-8081-07ddc240f3ce";
        const string Write = "ada99a7f-888b-4e9f-8082-07ddc240f3ce";
        const string Service = "ada99a7f-888b-4e9f-8080-07ddc240f3ce";
        /// <summary>
        /// Advertises a device named IMBLE-01 with the service and both characteristics, then taps
        /// search, which is enough to connect.
        /// </summary>
        const string Connect = "advertise IMBLE-01 " + Service + " " + Read + " " + Write + "\ntap buttonBLESearch\n";
        /// <summary>
        /// Count compares whole lines, so Start and Stop must match the log line exactly; the
        /// doubled backslashes keep \r\n\0 as escaped text, as the log prints it.
        /// </summary>
        const string Start = "IMBLE-01 received " + Write + " \"0000C:5\\r\\n\\0\"";
        const string Stop = "IMBLE-01 received " + Write + " \"0000C:0\\r\\n\\0\"";
        // Two-channel: channel 0 multiplier byte 3, band 1 byte 20 (80, drawn as 8.0); channel 1 multiplier byte 0, band 3 byte 10.
        const string Frame2 = "notify " + Read + " 30303030 413A 03 0014000000 00 00 0000000A00 0D0A\n";

        static string Run(string input)
        {
            // A new writer for each call keeps each script's log separate.
            StringWriter output = new StringWriter();
            Launcher.Run(new StringReader(input), output);
            return output.ToString();
        }

        /// <summary>
        /// Each drawing of the view, its calls joined by new lines.
        /// </summary>
        static List<string> Drawings(string output, string id)
        {
            List<string> drawings = new List<string>();
            string[] lines = output.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i] == "draw " + id)
                {
                    // Takes the lines after a "draw id" line for as long as they are indented by
                    // two spaces, so the next unindented line ends the drawing. Index 0 is the
                    // drawing made at start and index 1 the redraw after the first frame.
                    drawings.Add(string.Join("\n", lines.Skip(i + 1).TakeWhile(l => l.StartsWith("  ")).Select(l => l.Trim())));
                }
            }
            return drawings;
        }

        static string GridOf(string drawing)
        {
            // Grid labels are the DrawText calls at x 34, and the text between the first pair of
            // quotes is kept, giving for example "0 20 40 60 80".
            return string.Join(" ", drawing.Split('\n').Where(l => l.StartsWith("DrawText 34 ")).Select(l => l.Split('"')[1]));
        }

        static int Count(string output, string line)
        {
            // Only exact matches count, so a line that merely contains the text is not counted.
            return output.Split('\n').Count(l => l == line);
        }

        [Fact]
        public void StartShowsButtonsAndBarGraphs()
        {
            // Tapping stop before any connection sends nothing, which the final assertion checks.
            string output = Run("tap buttonCaptureStop\n");

            Assert.StartsWith("LinearLayout linearLayout1\nButton buttonBLESearch \"BLE Search\"\nButton buttonCaptureStart \"Capture Start\"\nButton buttonCaptureStop \"Capture Stop\"\n", output);
            foreach (string id in new[] { "grpView1ch", "grpView2ch" })
            {
                string drawing = Assert.Single(Drawings(output, id));
                // With no frame yet, each graph is drawn once, with every bar at zero.
                Assert.Equal("0 20 40 60 80", GridOf(drawing));
                Assert.Contains("DrawRect 77 270 127 270 Blue\nDrawText 102 290 Black \"0.0\"\nDrawText 102 20 Black \"θ\"", drawing);
                Assert.Contains("DrawText 445 290 Black \"0.0\"\nDrawText 445 20 Black \"7.8Hz\"", drawing);
            }
            Assert.DoesNotContain("received", output);
        }

        [Fact]
        public void SearchConnectsToTheSensor()
        {
            string output = Run(Connect + Frame2);

            Assert.Contains("toast: Connecting to the IMBLE device.\n", output);
            // The read characteristic's notifications are on once the first descriptor write is answered.
            Assert.Equal(2, Drawings(output, "grpView1ch").Count);
        }

        [Fact]
        public void SearchPassesOverAdvertisersWithoutImbleInTheirName()
        {
            // The advertisers named "-" and "Other" are passed over; IMBLE-02, which advertises
            // after the tap, is the one that connects and receives the capture start.
            string output = Run("advertise - " + Service + " " + Read + " " + Write + "\nadvertise Other " + Service + " " + Read + " " + Write + "\n"
                + "tap buttonBLESearch\nadvertise IMBLE-02 " + Service + " " + Read + " " + Write + "\ntap buttonCaptureStart\n");

            Assert.Equal(1, Count(output, "toast: Connecting to the IMBLE device."));
            Assert.Contains("IMBLE-02 received " + Write, output);
            Assert.DoesNotContain("Other received", output);
        }

        [Fact]
        public void SearchWithBluetoothOffShowsTheErrorAndDoesNotScan()
        {
            // Bluetooth is off before the search tap, so the tap shows the error toast instead of
            // connecting.
            string output = Run("bluetooth off\n" + Connect);

            Assert.Contains("toast: Bluetooth LE is not available. Turn Bluetooth on.\n", output);
            Assert.DoesNotContain("Connecting", output);
        }

        [Fact]
        public void CaptureStartSendsTheRequestAndResendsItAtEveryHundredthNotification()
        {
            // The tap sends one request, and 99 notifications are not enough for a resend; the
            // 100th adds a second.
            string output = Run(Connect + "tap buttonCaptureStart\n" + string.Concat(Enumerable.Repeat(Frame2, 99)));
            Assert.Equal(1, Count(output, Start));

            output = Run(Connect + "tap buttonCaptureStart\n" + string.Concat(Enumerable.Repeat(Frame2, 100)));
            Assert.Equal(2, Count(output, Start));
        }

        [Fact]
        public void CaptureStopSendsTheStopAndEndsTheResends()
        {
            // Stop comes before any frame, so no resend occurs during the 100 notifications, and
            // Start is seen only once, from the tap.
            string output = Run(Connect + "tap buttonCaptureStart\ntap buttonCaptureStop\n" + string.Concat(Enumerable.Repeat(Frame2, 100)));

            Assert.Equal(1, Count(output, Stop));
            Assert.Equal(1, Count(output, Start));
        }

        [Fact]
        public void TwoChannelFrameRedrawsBothGraphs()
        {
            string output = Run(Connect + Frame2);

            // Frame2 gives 8.0 on channel 0's band 1 and 1.0 on channel 1's band 3, each drawn as
            // a bar and a label.
            Assert.Contains("DrawRect 77 249 127 270 Blue\nDrawText 102 290 Black \"8.0\"", Drawings(output, "grpView1ch")[1]);
            Assert.Contains("DrawRect 214 268 264 270 Green\nDrawText 239 290 Black \"1.0\"", Drawings(output, "grpView2ch")[1]);
        }

        [Fact]
        public void OneChannelFrameChangesOnlyItsChannel()
        {
            // A2: multiplier 2, seven bands 0 to 6.
            string output = Run(Connect + "notify " + Read + " 30303030 4132 3A 02 00010203040506\n");

            // The 4132 header makes this frame reach only the second graph, so grpView1ch's redraw
            // must equal its first drawing.
            Assert.DoesNotContain("DrawText 445 290 Black \"0.0\"", Drawings(output, "grpView2ch")[1]);
            Assert.Contains("DrawText 445 290 Black \"1.2\"", Drawings(output, "grpView2ch")[1]);
            Assert.Equal(Drawings(output, "grpView1ch")[0], Drawings(output, "grpView1ch")[1]);
        }

        [Fact]
        public void NotificationOfTheWriteCharacteristicChangesNothing()
        {
            // With the same bytes sent from the write characteristic, no frame is parsed and each
            // graph keeps its single start drawing.
            string output = Run(Connect + Frame2.Replace(Read, Write));

            Assert.Single(Drawings(output, "grpView1ch"));
            Assert.Single(Drawings(output, "grpView2ch"));
        }

        [Fact]
        public void CountsHowOftenEachBandWasTheLargestSinceCaptureStart()
        {
            // One frame comes before the capture tap and two after it. The counts reach only 2,
            // with channel 0's band 1 and channel 1's band 3 each the largest twice.
            Run(Connect + Frame2 + "tap buttonCaptureStart\n" + Frame2 + Frame2);
            IMBLElib imble = IMBLElib.GetInstance(Application.Context);

            Assert.Equal(2, imble.GetFFTAvgs(0).GetValue(1));
            Assert.Equal(2, imble.GetFFTAvgs(1).GetValue(3));
            Assert.Equal(2, Enumerable.Range(0, 10).Sum(i => imble.GetFFTAvgs(0).GetValue(i)));
        }

        [Fact]
        public void CountsGiveATieToTheLowerBandAndSkipAnAllZeroFrame()
        {
            // Channel 0 ties bands 2 and 4; channel 1 is all zero.
            Run(Connect + "notify " + Read + " 30303030 413A 00 0000050005 00 00 0000000000 0D0A\n");
            IMBLElib imble = IMBLElib.GetInstance(Application.Context);

            // The tie between bands 2 and 4 counts for band 2, and the all-zero channel 1 adds no
            // count anywhere.
            Assert.Equal(new[] { 0, 0, 1, 0, 0 }, Enumerable.Range(0, 5).Select(i => imble.GetFFTAvgs(0).GetValue(i)));
            Assert.All(Enumerable.Range(0, 10), i => Assert.Equal(0, imble.GetFFTAvgs(1).GetValue(i)));
        }

        [Fact]
        public void DoubleTapSwapsBarsAndPieAtTheNextRedraw()
        {
            // A double tap does not redraw by itself, so there are three drawings: the start
            // drawing and one per frame. The first tap turns the second drawing into a pie, and
            // the second tap brings the bars and grid back in the third.
            string output = Run(Connect + "doubletap grpView1ch\n" + Frame2 + "doubletap grpView1ch\n" + Frame2);
            List<string> drawings = Drawings(output, "grpView1ch");

            Assert.Equal(3, drawings.Count);
            Assert.Contains("DrawRect 3 58 50 92 Blue\nDrawText 162 83 Black \"8.0\"\nDrawText 90 83 Black \"θ\"", drawings[1]);
            Assert.Contains("DrawText 90 283 Black \"β\"\nDrawArc 180 0 480 300 270 364.5 Blue", drawings[1]);
            Assert.DoesNotContain("DrawLine", drawings[1]);
            Assert.Equal("0 20 40 60 80", GridOf(drawings[2]));
        }

        [Fact]
        public void PieIsAGreyDiscUntilTheTotalIsAboveTen()
        {
            // A single band of 0A gives a total of ten, drawn as the full grey disc; 0B makes
            // eleven, and coloured arcs from 270 are drawn instead.
            string output = Run(Connect + "doubletap grpView1ch\n"
                + "notify " + Read + " 30303030 413A 00 000A000000 00 00 0000000000 0D0A\n"
                + "notify " + Read + " 30303030 413A 00 000B000000 00 00 0000000000 0D0A\n");
            List<string> drawings = Drawings(output, "grpView1ch");

            Assert.EndsWith("DrawArc 180 0 480 300 0 360 Gray", drawings[1]);
            Assert.Contains("DrawArc 180 0 480 300 270", drawings[2]);
            Assert.DoesNotContain("0 360 Gray", drawings[2]);
        }

        [Fact]
        public void PinchChangesTheRangeOfBothGraphs()
        {
            // A pinch factor of 2 halves the range from 100 to 50, so the grid steps by 10 on both
            // graphs. The bar for 8.0 grows to about 8 × 270 / 50 = 43 pixels, with its top near
            // 227.
            string output = Run(Connect + "pinch grpView1ch 2\n" + Frame2);

            Assert.Equal("0 10 20 30 40", GridOf(Drawings(output, "grpView1ch")[1]));
            Assert.Equal("0 10 20 30 40", GridOf(Drawings(output, "grpView2ch")[1]));
            Assert.Contains("DrawRect 77 227 127 270 Blue", Drawings(output, "grpView1ch")[1]);

            // A slow pinch-out at range 25: 25 / 0.98 gives 25.5, which widens the range to 26.
            output = Run(Connect + "pinch grpView1ch 4\npinch grpView1ch 0.98\n" + Frame2);
            Assert.Equal("0 5 10 15 20 25", GridOf(Drawings(output, "grpView1ch")[1]));
        }

        [Fact]
        public void RangeStepComesFromTheUnclampedValueAndTheRangeIsClamped()
        {
            // 100 / 2.7 gives 37, step 5; 37 / 0.0074 gives 5000, clamped to 1000 with no step
            // that fits; 1000 / 1000 gives 1, clamped to 10 with step 1.
            string output = Run(Connect + "pinch grpView1ch 2.7\n" + Frame2 + "pinch grpView1ch 0.0074\n" + Frame2 + "pinch grpView1ch 1000\n" + Frame2);
            List<string> drawings = Drawings(output, "grpView2ch");

            // At range 37 the grid line for 35 sits at about 270 − 35 × 270 / 37 ≈ 15.
            Assert.Equal("0 5 10 15 20 25 30 35", GridOf(drawings[1]));
            Assert.Contains("DrawLine 0 15 480 15 Black", drawings[1]);
            // At range 1000 no step fits, so only the 0 label remains, and the bar for 8.0 shrinks
            // to about 2 pixels, with its top at 268.
            Assert.Equal("0", GridOf(drawings[2]));
            Assert.Contains("DrawRect 77 268 127 270 Blue", Drawings(output, "grpView1ch")[2]);
            // At range 10 with step 1, the labels run from 0 to 9, and the line for 1 sits at 270
            // − 27 = 243.
            Assert.Equal("0 1 2 3 4 5 6 7 8 9", GridOf(drawings[3]));
            Assert.Contains("DrawLine 0 243 480 243 Black", drawings[3]);
        }
    }
}
