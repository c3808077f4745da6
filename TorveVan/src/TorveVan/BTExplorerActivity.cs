/*
 * Lets the user browse Bluetooth devices, pair or unpair them, and choose one whose address is
 * saved as the default printer. OnCreate fills the list with already bonded devices. It also
 * registers one Receiver for the device-found, bond-state-changed and discovery-finished
 * broadcasts. The Scan button starts discovery, and the Receiver adds newly found devices to the
 * shared BTDevAdapter. Tapping a row sets CurrentDevice and CurrentView, and SetState then enables
 * the buttons that fit that device's bond state. Bond changes arrive later through the Receiver,
 * which redraws the list and calls SetState again when the changed device is the selected one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang.Reflect;
using Java.Util;
using Newtonsoft.Json;
using Org.Json;
using Xamarin.Essentials;
using com.torvevan.inkstone;
using com.torvevan.inkstone.CommonClasses;

namespace Torvevan
{
	[Activity(Label = "BTExplorerActivity", MainLauncher = false, Theme = "@style/MyTheme.Splash")]
	public class BTExplorerActivity : Activity
	{
        /// <summary>
        /// Backing list for the rows. LvwDevs_ItemClick maps a tapped position straight into this
        /// list, so its order has to match the rows the adapter shows.
        /// </summary>
        List<BluetoothDevice> Devs = new List<BluetoothDevice>();
        BTDevAdapter DevAdapter = null;
        BluetoothAdapter adapter = null;
        /// <summary>
        /// Device of the selected row, and null until the first tap. It is internal so Receiver can
        /// compare its address when a bond changes.
        /// </summary>
        internal BluetoothDevice CurrentDevice = null;
        Button btnCancelBound = null;
        Button btnBound = null;
        Button btnSetDefault = null;
        ListView lvwDevs = null;
        string DefaultDevice = "";
        /// <summary>
        /// Row view that was last highlighted, kept so the next tap can clear its background.
        /// </summary>
        Android.Views.View CurrentView = null;
        Receiver receiver = null;
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.BTExplorerPage);
            
            DevAdapter = new BTDevAdapter(this.BaseContext, Devs);
            DefaultDevice = InkstoneConfig.GetConfiguration("DefaultBluetoothDevice", "");
            DevAdapter.DefaultDevice = DefaultDevice;
            //btnBack
            var btnBack = (ImageView)FindViewById(Resource.Id.btnBsk);
            btnBack.Click += BtnBack_Click;

            var btnScan = this.FindViewById<Button>(Resource.Id.btnScan);
            btnScan.Click += BtnScan_Click;

            btnBound = this.FindViewById<Button>(Resource.Id.btnBound);
            btnBound.Click += BtnBound_Click;

            btnCancelBound = this.FindViewById<Button>(Resource.Id.btnCancelBound);
            btnCancelBound.Click += BtnCancelBound_Click;

            btnSetDefault = this.FindViewById<Button>(Resource.Id.BntSetDetault);
            btnSetDefault.Click += BtnSetDefault_Click;

            //蓝牙部分开始
            var bluetoothManager = (BluetoothManager)this.GetSystemService(Context.BluetoothService);
            // The adapter is kept in a field so item clicks and Scan can use it. BondedDevices
            // seeds the list before any scan runs.
            adapter = bluetoothManager.Adapter;
            foreach (var item in bluetoothManager.Adapter.BondedDevices)
            {
                Devs.Add(item);
            }
            adapter.CancelDiscovery();
            lvwDevs = this.FindViewById<ListView>(Resource.Id.lvwDevs);
            lvwDevs.ItemClick += LvwDevs_ItemClick;
            lvwDevs.Adapter = DevAdapter;
            DevAdapter.lvwDevs = lvwDevs;
            // One receiver instance serves all three filters, so the single UnregisterReceiver
            // call in OnDestroy removes every registration.
            receiver = new Receiver(DevAdapter);
            IntentFilter filter = new IntentFilter(BluetoothDevice.ActionFound);
            this.RegisterReceiver(receiver, filter);
            filter = new IntentFilter(BluetoothDevice.ActionBondStateChanged);
            this.RegisterReceiver(receiver, filter);
            filter = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);
            this.RegisterReceiver(receiver, filter);
            // Nothing is selected yet, so all three action buttons stay disabled until SetState
            // runs.
            btnCancelBound.Enabled = false;
            btnSetDefault.Enabled = false;
            btnBound.Enabled = false;
        }
        protected override void OnDestroy()
        {
            UnregisterReceiver(receiver);
            base.OnDestroy();
        }
        private void BtnBack_Click(object sender, System.EventArgs e)
        {
            Finish();
        }
        private void LvwDevs_ItemClick(object sender, ListView.ItemClickEventArgs e)
        {
            // Discovery is stopped as soon as a device is picked, so scanning does not continue
            // while the user pairs or sets a default.
            adapter.CancelDiscovery();
            // Only one row is highlighted at a time: the previous row goes back to transparent
            // before the tapped one turns light grey.
            if (CurrentView != null)
            {
                CurrentView.FindViewById<LinearLayout>(Resource.Id.lneMain).
                    Background = new ColorDrawable(Android.Graphics.Color.Transparent);
            }
            CurrentView = e.View;
            CurrentDevice = Devs[e.Position];

            CurrentView.FindViewById<LinearLayout>(Resource.Id.lneMain).
                Background = new ColorDrawable(Android.Graphics.Color.LightGray);
            
            SetState();

        }
        //设置"取消配对","设为默认","绑定配对"按钮的可用性
        internal void SetState()
        {
            
                // Requires CurrentDevice to be set. Bonded enables unbind and set-default; None
                // enables bind; any other state, such as pairing in progress, disables all three
                // buttons.
                if (CurrentDevice.BondState == Bond.Bonded)
                {
                    btnCancelBound.Enabled = true;
                    btnSetDefault.Enabled = true;
                    btnBound.Enabled = false;
                }
                else if (CurrentDevice.BondState == Bond.None)
                {
                    btnCancelBound.Enabled = false;
                    btnSetDefault.Enabled = false;

                    btnBound.Enabled = true;
                }
                else
                {
                    btnCancelBound.Enabled = false;
                    btnSetDefault.Enabled = false;

                    btnBound.Enabled = false;
                }
           
        }
        //设置为默认打印机
        private void BtnSetDefault_Click(object sender, EventArgs e)
        {
            // Stores the address that TorvevanDeviceBlueTooth.getDefaultDevice reads later.
            // Reassigning Adapter makes the list redraw with the new default.
            InkstoneConfig.SetConfiguration("DefaultBluetoothDevice", CurrentDevice.Address);
            DefaultDevice = CurrentDevice.Address;
            DevAdapter.DefaultDevice = DefaultDevice;
            lvwDevs.Adapter = DevAdapter;
            
        }
        //清除配对，即解绑
        private void BtnCancelBound_Click(object sender, EventArgs e)
        {

            // removeBond is not part of the public Android Bluetooth API, so it is looked up and
            // invoked by reflection with no arguments. A true result clears the state label of the
            // selected row.
            Java.Lang.Reflect.Method cancelBoundMethod = CurrentDevice.Class
              .GetMethod("removeBond", new Java.Lang.Class[0]);
            var cancelBoundResult = (bool)cancelBoundMethod.Invoke(CurrentDevice);

            if (cancelBoundResult)
                CurrentView.FindViewById<TextView>(Resource.Id.lblState).Text = "";
            SetState();

        }
        //建立配对
        private void BtnBound_Click(object sender, EventArgs e)
        {
            // CreateBond returns before pairing completes. The final bond state reaches SetState
            // later, through the Receiver's bond-state branch.
            CurrentDevice.CreateBond();
            lvwDevs.Adapter = DevAdapter;


            SetState();

        }
        private void BtnScan_Click(object sender, EventArgs e)
        {
            // Gets the adapter again and starts discovery; found devices reach the list through
            // Receiver. Any exception here is discarded without feedback to the user.
            try
            {
                var bluetoothManager = (BluetoothManager)this.GetSystemService(Context.BluetoothService);
                adapter = bluetoothManager.Adapter;
                adapter.StartDiscovery();
            } catch (Exception)
            {
            }
           


        }
    }
    /// <summary>
    /// Turns Bluetooth broadcasts into list updates for the explorer screen.
    /// </summary>
    public class Receiver : BroadcastReceiver
    {
        BTDevAdapter devAdapter = null;
        public Receiver(BTDevAdapter adapter)
        {
            devAdapter = adapter;
        }
        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;

            if (action == BluetoothDevice.ActionFound)
            {
                // Only devices that are not yet bonded are added, because bonded ones were loaded
                // in OnCreate. Reassigning Adapter redraws the list.
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                    if (device.BondState != Bond.Bonded)
                    {
                    //增加查找到的设备的信息显示列表
                    devAdapter.Add(device);
                    devAdapter.lvwDevs.Adapter = devAdapter;
                }

            }

            else if (action == BluetoothAdapter.ActionDiscoveryFinished)
            {
            }
            else if (action == BluetoothDevice.ActionBondStateChanged)
            {
                // Every bond change redraws the list. SetState runs only when the receiving
                // context is the explorer activity and the changed device has the selected
                // device's address, for example when pairing started from BtnBound_Click finishes.
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                devAdapter.lvwDevs.Adapter = devAdapter;
                if (context is BTExplorerActivity activity && activity.CurrentDevice?.Address == device.Address)
                    activity.SetState();
            }

        }
    }
    public class TorvevanNetworkUDPConnection
    {

    }
}
