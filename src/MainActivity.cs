/*
 * Builds the main screen: one graph view per channel, each bound to that channel's data object in
 * the shared BLE library, plus buttons for search, capture start and capture stop. The library
 * only asks for redraws, and the views read the data themselves. Pinch zoom on either graph comes
 * back through SetDrawRange, which keeps both graphs on one range.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Bluetooth;

using Ixnovel.Resources.layout;

namespace Ixnovel
{
	[Activity (Label = "ixnovel for Android", MainLauncher = true, Icon = "@drawable/icon")]
	public class MainActivity : Activity
	{
        GrpView grpView1;
        GrpView grpView2;

        protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.Main);

            IMBLElib imble = IMBLElib.GetInstance(Application.Context);

            grpView1 = FindViewById<GrpView>(Resource.Id.grpView1ch);
            grpView2 = FindViewById<GrpView>(Resource.Id.grpView2ch);

            // The views hold the library's data objects themselves, so each later notification
            // changes what the next draw shows.
            grpView1.SetFFTData(imble.GetFFTData(0));
            grpView2.SetFFTData(imble.GetFFTData(1));

            grpView1.SetDrawRange(100);
            grpView2.SetDrawRange(100);

            // This must be set before any pinch, because the scale listener reaches this activity
            // through GetParent.
            grpView1.SetParent(this);
            grpView2.SetParent(this);

            // The library posts this action to the decor view, so both invalidations run on the UI
            // thread.
            imble.SetCallback(() =>
            {
                grpView1.Invalidate();
                grpView2.Invalidate();
            }, this.Window.DecorView);

            Button buttonBLESearch = FindViewById<Button>(Resource.Id.buttonBLESearch);
            buttonBLESearch.Click += (e, v) =>
            {
                imble.BLESearch();
            };

            Button buttonStart = FindViewById<Button>(Resource.Id.buttonCaptureStart);
            buttonStart.Click += (e, v) =>
            {
                // Clearing first drops the previous run's values and peak counts.
                imble.DataClear();
                imble.CaptureStart();
            };

            Button buttonStop = FindViewById<Button>(Resource.Id.buttonCaptureStop);
            buttonStop.Click += (e, v) =>
            {
                imble.CaptureStop();
            };
        }

        //========================================================
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) 
        {
            base.OnConfigurationChanged(newConfig);
        }

        //========================================================
        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

        }

        //========================================================
        // ピンチインアウト時に表示範囲を変更する
        public void SetDrawRange(int maxVolt)
        {
            // Either view's scale listener calls this, and setting both views keeps the graphs on
            // one scale.
            grpView1.SetDrawRange(maxVolt);
            grpView2.SetDrawRange(maxVolt);
        }
    }
}
