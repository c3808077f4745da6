/*
 * Binds a list of Bluetooth devices to the Listitem_Device row layout. Each row shows the device
 * name, its address, its bond state in Chinese, and a check mark when the address equals
 * DefaultDevice. Devs is the caller's own list, so devices added through Add or from outside
 * appear once the list view is refreshed.
 */
using Android.Bluetooth;
using Android.Content;
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Android.Runtime;
using com.torvevan.inkstone;

namespace Torvevan
{
    public class BTDevAdapter : BaseAdapter
    {
        Context context;

        public List<BluetoothDevice> Devs = new List<BluetoothDevice>();

        public ListView lvwDevs = null;

        public string DefaultDevice = "";

        public BTDevAdapter(Context context, List<BluetoothDevice> devs)
        {

            this.context = context;
            // The reference is stored rather than copied, so the caller and the adapter share one
            // list.
            this.Devs = devs;

        }


        public void Add(BluetoothDevice dev)
        {

            Devs.Add(dev);

        }

        public override Java.Lang.Object GetItem(int position)
        {

            // Returns the position itself rather than the device; callers read the device from
            // Devs.
            return position;


        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            var view = convertView; // re-use an existing view, if one is available
            BTDevAdapterViewHolder holder = null;
            if (view != null)
                holder = view.Tag as BTDevAdapterViewHolder;

            // The holder is an empty marker, and a view whose Tag holds one is known to have been
            // inflated here and can be reused.
            if (holder == null)
            {
                

                 
                holder = new BTDevAdapterViewHolder();
                var inflater = context.GetSystemService("layout_inflater").JavaCast<LayoutInflater>();

          
                view = inflater.Inflate(Resource.Layout.Listitem_Device, parent, false);
                view.Tag = holder;
            }

            // Child views are looked up on every call, since the holder stores none of them.
            TextView txvName = view.FindViewById<TextView>(Resource.Id.txvname);
            TextView txvAddress = view.FindViewById<TextView>(Resource.Id.txvaddress);
            TextView txvState = view.FindViewById<TextView>(Resource.Id.txvstate);
            TextView txvDef = view.FindViewById<TextView>(Resource.Id.txvdef);
             
            var b = Devs[position];



            txvName.Text = b.Name;
            txvAddress.Text = b.Address;

            // The three Bond values cover every state, so a reused row's old state text is always
            // overwritten.
            if(b.BondState== Bond.Bonded)txvState.Text = "已配对";
            if (b.BondState == Bond.Bonding) txvState.Text = "配对中";
            if (b.BondState == Bond.None) txvState.Text = "未配对";

            // The comparison is exact and case-sensitive on the address string.
            if (DefaultDevice == b.Address) txvDef.Text = "✔"; else txvDef.Text = "";


            return view;
        }


        public override int Count
        {
            get { return Devs.Count; }
        }
    }

    /// <summary>
    /// Empty marker stored in a row's Tag to flag views this adapter created.
    /// </summary>
    class BTDevAdapterViewHolder : Java.Lang.Object
    {
    }


}
